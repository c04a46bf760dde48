/*
 * Uses the Charge perk when more than three quarters of the current player's units can still move.
 */
using System.Linq;
using Tanks2Engine.Actions;
using Tanks2Engine.Units;

namespace Tanks2Engine.AI
{
    public class ChargePerkEvaluator : PerkEvaluator
    {
        public ChargePerkEvaluator(AiEngine engine) : base(engine)
        {
        }

        public override GameAction GetAction()
        {
            int movableUnitCount = TurnBuilder.GetUnitsThatCanMove().Count;
            if (movableUnitCount > 0)
            {
                // Integer form of movable/owned > 3/4: with 4 units owned, 3 movable gives 12 >
                // 12, false, while 4 movable gives 16 > 12, true.
                if (movableUnitCount * 4 > TurnBuilder.Game.Units.Count(u => u.Owner == TurnBuilder.CurrentPlayer) * 3)
                {
                    return new ChargePerkAction();
                }
            }

            return null;
        }
    }
}
