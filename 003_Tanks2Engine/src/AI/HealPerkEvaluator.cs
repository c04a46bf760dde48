/*
 * Uses the Heal perk whenever any of the current player's units has less HP than the configured
 * initial value, and returns null otherwise.
 */
using System.Linq;
using Tanks2Engine.Actions;
using Tanks2Engine.Config;
using Tanks2Engine.Units;

namespace Tanks2Engine.AI
{
    public class HealPerkEvaluator : PerkEvaluator
    {
        public HealPerkEvaluator(AiEngine engine) : base(engine)
        {
        }

        public override GameAction GetAction()
        {
            if (TurnBuilder.Game.Units.Any(u => u.Owner == TurnBuilder.CurrentPlayer && u.Hp < GameConfig.Instance.InitialUnitHp))
            {
                return new HealPerkAction();
            }

            return null;
        }
    }
}
