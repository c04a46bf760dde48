/*
 * Chooses which unit gets Hover by comparing, for each hover target, the move utility of a
 * hover-flagged clone against the utility of the unit as it is, using a Normal-skill evaluator.
 */
using System;
using Tanks2Engine.Actions;
using Tanks2Engine.Maps;
using Tanks2Engine.Units;

namespace Tanks2Engine.AI
{
    public class HoverPerkEvaluator : PerkEvaluator
    {
        public HoverPerkEvaluator(AiEngine engine) : base(engine)
        {

        }

        public override GameAction GetAction()
        {
            var needHover = TurnBuilder.GetHoverTargets();
            if (needHover.Count > 0)
            {
                var evaluator = new MoveUnitEvaluator(Engine, AiSkillLevel.Normal);
                var utilityHelper = new UtilityHelper<Guid>(UtilityPolicy.Top1);

                //calculate the utility difference for each unit
                foreach (var pos in needHover.Positions())
                {
                    var unit = TurnBuilder.GetUnitByPosition(pos);
                    double noHoverUtility;
                    evaluator.GetAction(unit, out noHoverUtility);
                    unit = unit.Clone();
                    unit.Flags |= UnitFlags.Hover;
                    double withHoverUtility;
                    evaluator.GetAction(unit, out withHoverUtility);
                    // The recorded gain is the utility with hover minus the utility without it,
                    // stored under the clone's id.
                    utilityHelper.AddItem(withHoverUtility - noHoverUtility, unit.Id);
                }

                // Hover is used only when the best gain is positive; if no target gains anything,
                // null is returned.
                if (utilityHelper.BestUtility > 0)
                {
                    var action = new HoverPerkAction();
                    action.UnitId = utilityHelper.BestItem;
                    return action;
                }
            }

            return null;
        }
    }
}
