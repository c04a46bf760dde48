/*
 * Carries the terrain type involved in a capture and the power earned.
 */
namespace Tanks2Engine.Game
{
    using Tanks2Engine.Maps;

    public class CaptureResult
    {
        public TerrainType TerrainType { get; set; }
        public int PowerEarned { get; set; }
    }
}
