/*
 * Base for AI perk evaluators: it captures the engine and its TurnBuilder once at construction,
 * and each subclass decides through GetAction whether to use its perk.
 */
using Tanks2Engine.Actions;
using Tanks2Engine.Game;
using Tanks2Engine.Maps;
using Tanks2Engine.Perks;
using Tanks2Engine.Units;

namespace Tanks2Engine.AI
{
    public abstract class PerkEvaluator
    {
        protected TurnBuilder TurnBuilder { get; private set; }
        protected AiEngine Engine { get; private set; }

        protected PerkEvaluator(AiEngine engine)
        {
            Engine = engine;
            TurnBuilder = engine.TurnBuilder;
        }

        /// <summary>
        /// Returns the perk action to take, or null when the perk should not be used now.
        /// </summary>
        public abstract GameAction GetAction();

    }
}
