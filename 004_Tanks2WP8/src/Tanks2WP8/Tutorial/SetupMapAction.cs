/*
 * Adds two enemy scouts to the game's unit list: one with 2 HP at (7,5), the target of the later
 * attack step, and one with 10 HP at (11,5). It then rebuilds the map controls so they appear, and
 * finishes at once.
 */
using System.Collections.Generic;
using Tanks2Engine.Game;
using Tanks2Engine.Maps;
using Tanks2Engine.Units;
using Tanks2WP8.GameUI;

namespace Tanks2WP8.Tutorial
{
    public class SetupMapAction : ScriptAction
    {
        public override void StartAction(IScriptContext context)
        {
            // Setup enemy stuff
            List<Unit> lst = context.TurnBuilder.Game.Units;
            lst.Add(new Unit(UnitType.Scout, 1) { Hp = 2, Position = new MapPosition(7, 5) });

            List<Unit> lst2 = context.TurnBuilder.Game.Units;
            lst2.Add(new Unit(UnitType.Scout, 1) { Hp = 10, Position = new MapPosition(11, 5) });

            MapControlHelper.CreateMapControls(context.MapControl, context.TurnBuilder, 0, context.TurnBuilder.Game);
            IsDone = true;
        }
    }
}
