/*
 * Scores an air strike on every map tile by the combat-result utility of its outcome, treated as a
 * ranged attack, and returns a strike aimed at the top tile.
 */
using Tanks2Engine.Actions;
using Tanks2Engine.Maps;
using Tanks2Engine.Units;

namespace Tanks2Engine.AI
{
    public class AirStrikeEvaluator : PerkEvaluator
    {
        public AirStrikeEvaluator(AiEngine engine) : base(engine)
        {
        }

        public override GameAction GetAction()
        {
            UtilityHelper<MapPosition> utilityHelper = new UtilityHelper<MapPosition>(UtilityPolicy.Top1);
            foreach (var pos in TurnBuilder.Game.Map.Positions())
            {
                var combatResults = CombatLogic.GetAirStrikeResults(TurnBuilder, pos);
                utilityHelper.AddItem(MoveUnitEvaluator.ComputeCombatResultsUtility(Engine, TurnBuilder.CurrentPlayer,
                     combatResults, AttackType.Ranged, TurnBuilder), pos);
            }

            // No minimum utility is required, so any map with at least one position yields a
            // strike action.
            if (utilityHelper.Count > 0)
            {
                var action = new AirStrikePerkAction();
                action.Target = utilityHelper.BestItem;
                return action;
            }

            return null;
        }
    }
}
