/*
 * Proposes the weapons-free perk only when more than three quarters of the current player's units
 * can still move. With 4 units, all 4 must be movable, since 3·4 = 12 is not greater than 4·3 =
 * 12. In every other case, including when none can move, it returns null.
 */
using System;
using System.Linq;
using Tanks2Engine.Actions;
using Tanks2Engine.Game;
using Tanks2Engine.Maps;
using Tanks2Engine.Units;

namespace Tanks2Engine.AI
{
    public class WeaponsFreePerkEvaluator : PerkEvaluator
    {
        public WeaponsFreePerkEvaluator(AiEngine engine)
            : base(engine)
        {
        }

        public override GameAction GetAction()
        {
            int movesAvailable = TurnBuilder.GetUnitsThatCanMove().Count;
            if (movesAvailable > 0)
            {
                int unitCount = TurnBuilder.Game.Units.Count(u => u.Owner == TurnBuilder.CurrentPlayer);
                if (movesAvailable*4 > unitCount*3)
                {
                    return new WeaponsFreePerkAction();
                }
            }

            return null;
        }
    }

}
