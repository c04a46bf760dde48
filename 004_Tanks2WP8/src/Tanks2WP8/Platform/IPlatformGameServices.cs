/*
 * Platform game-services contract: leaderboard support, win reporting, display name, and a
 * SignedIn event that Tanks2Game handles.
 */
using System;

namespace Tanks2WP8.Platform
{
	public interface IPlatformGameServices
	{
		bool SupportsLeaderboard { get; }

		void ReportWins(int wins);
		void ShowLeaderboard();
		string DisplayName { get; }
		event EventHandler SignedIn;
	}
}
