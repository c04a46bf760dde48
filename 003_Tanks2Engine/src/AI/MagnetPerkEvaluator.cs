/*
 * Uses the Magnet perk whenever the other player has at least one unit in the game's unit list,
 * without scoring any target.
 */
using System.Linq;
using Tanks2Engine.Actions;
using Tanks2Engine.Units;

namespace Tanks2Engine.AI
{
    public class MagnetPerkEvaluator : PerkEvaluator
    {
        public MagnetPerkEvaluator(AiEngine engine) : base(engine)
        {
        }

        public override GameAction GetAction()
        {
            var currentlyOwned = TurnBuilder.Game.Units.Where(u => u.Owner == TurnBuilder.OtherPlayer).ToList();
            if (currentlyOwned.Count > 0)
            {
                return new MagnetPerkAction();
            }
            return null;
        }
    }
}
