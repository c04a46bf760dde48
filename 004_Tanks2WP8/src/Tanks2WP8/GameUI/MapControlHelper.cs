/*
 * Builds and finds the interactive controls that sit on the map view. CreateMapControls clears the
 * map control, then adds a control for each barracks or city cell of the turn builder's game map
 * and one for each unit, each on a single cell. Unit controls are made through CreateUnitControl,
 * which copies the moved state from the turn builder. FindUnitControl searches the resulting
 * children by unit id.
 */
using System.Linq;
using Tanks2Engine.Game;

namespace Tanks2WP8.GameUI
{
    public static class MapControlHelper
    {
        public static void CreateMapControls(MapControl mapControl, TurnBuilder turnBuilder, int playerIndex, GameData game)
        {
            // Takes a snapshot with ToList so the removals cannot change the collection being
            // looped over.
            foreach (var control in mapControl.Children.ToList())
            {
                control.RemoveFromVisualTree();
            }

            // Terrain and units come from turnBuilder.Game. The game argument is passed on only to
            // the unit controls.
            var map = turnBuilder.Game.Map;
            foreach (var position in map.Positions())
            {
                if (map[position] == Tanks2Engine.Maps.TerrainType.Barracks)
                {
                    var barracksControl = new BarracksControl(mapControl, turnBuilder.Game, position, playerIndex);
                    mapControl.PositionControl(barracksControl, position, 1, 1);
                }
                else if (map[position] == Tanks2Engine.Maps.TerrainType.City)
                {
                    var cityControl = new CityControl(mapControl, turnBuilder.Game, position, playerIndex);
                    mapControl.PositionControl(cityControl, position, 1, 1);
                }
            }
            foreach (var unit in turnBuilder.Game.Units)
            {
                CreateUnitControl(mapControl, turnBuilder, playerIndex, game, unit);
            }
        }

        public static UnitControl CreateUnitControl(this MapControl mapControl, TurnBuilder turnBuilder,
            int playerIndex, GameData game, Tanks2Engine.Units.Unit unit)
        {
            // HasMoved is read from the turn builder, so after a rebuild, units that already acted
            // this turn stay marked as moved.
            var unitControl = new UnitControl(mapControl, game, unit, playerIndex)
            {
                HasMoved = turnBuilder.HasMovedUnit(unit.Id)
            };
            mapControl.PositionControl(unitControl, unit.Position, 1, 1);
            return unitControl;
        }

        public static UnitControl FindUnitControl(this MapControl mapControl, System.Guid id)
        {
            // Returns null when no unit control has that id. If several match, the first child
            // wins.
            return mapControl.Children.OfType<UnitControl>().FirstOrDefault(u => u.Unit.Id == id);
        }
    }
}
