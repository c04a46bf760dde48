/*
 * Picks a deep-strike landing tile by scoring a temporary Scout of the current player at each
 * allowed position, using a Normal-skill move evaluator whatever the engine's own skill level.
 */
using Tanks2Engine.Actions;
using Tanks2Engine.Maps;
using Tanks2Engine.Units;

namespace Tanks2Engine.AI
{
    public class DeepStrikePerkEvaluator : PerkEvaluator
    {
        public DeepStrikePerkEvaluator(AiEngine engine) : base(engine)
        {
        }

        public override GameAction GetAction()
        {
            UtilityHelper<MapPosition> utilityHelper = new UtilityHelper<MapPosition>(UtilityPolicy.Top1);
            Unit tempScout = new Unit(UnitType.Scout, TurnBuilder.CurrentPlayer);
            var moveEvaluator = new MoveUnitEvaluator(Engine, AiSkillLevel.Normal);

            foreach (var pos in TurnBuilder.GetDeepStrikePositions().Positions())
            {
                double utility;
                var action = moveEvaluator.GetActionForPosition(tempScout, pos, false, out utility);
                // Only tiles where the evaluator returns a MoveUnitAction are kept; null or any
                // other action type leaves the tile out.
                if (action as MoveUnitAction != null)
                {
                    utilityHelper.AddItem(utility, pos);
                }
            }

            if (utilityHelper.Count > 0)
            {
                return new DeepStrikePerkAction() { Position = utilityHelper.BestItem };
            }

            return null;
        }
    }
}
