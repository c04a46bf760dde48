/*
 * Builds a new game for a map looked up by its canonical name. Each player starts owning their map
 * start position, and each Wall tile becomes a Wall unit with owner -1. Because the unit belongs
 * to neither player, the "opponent has no units" win check ignores it.
 */
using Tanks2Engine.Maps;
using Tanks2Engine.Units;

namespace Tanks2Engine.Game
{
    public static class GameGenerator
    {
        public static GameData GenerateGame(string mapCanonicalName)
        {
            GameData game = new GameData
            {
                Map = MapManager.Instance.GetMapByCanonicalName(mapCanonicalName)
            };

            game.CapturedPositions[0].Add(game.Map.StartPositions[0]);
            game.CapturedPositions[1].Add(game.Map.StartPositions[1]);
          
            for (int i = 0; i < game.Map.Width; i++)
            {
                for (int j = 0; j < game.Map.Height; j++)
                {
                    if (game.Map[i, j] == TerrainType.Wall)
                    {
                        game.Units.Add(new Unit(UnitType.Wall, -1)
                        {
                            Position = new MapPosition(i, j)
                        });
                    }
                }
            }

            return game;
        }
    }
}
