/*
 * Platform contract exposing a single read-only IsOnline flag.
 */
namespace Tanks2WP8.Platform
{
	public interface INetworking
	{
		bool IsOnline { get; }
	}
}
