/*
 * Contract exposing a readable and writable float Angle and float Scale.
 */
namespace MelneLor.Controls
{
    public interface IScalable
    {
        float Angle { get; set; }
        float Scale { get; set; }
    }
}
