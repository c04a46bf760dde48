/*
 * A tutorial step that plays a scripted enemy turn. It shows a wait message with no buttons and
 * animates the enemy scout moving and attacking. It then applies that move to the game state,
 * advances the turn and rebuilds the map controls. The step finishes only when the animation group
 * completes.
 */
using MelneLor.Animations;
using Tanks2Engine.Actions;
using Tanks2Engine.Maps;
using Tanks2Engine.Utilities;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.GameUI;

namespace Tanks2WP8.Tutorial
{
    public class AiTurnAction : ScriptAction
    {
        public override void StartAction(IScriptContext context)
        {
            context.Dialog.Title = "ENEMY'S TURN";
            context.Dialog.Text = "Wait for the enemy player to finish their turn.";
            context.Dialog.PrimaryButtonText = string.Empty;
            context.Dialog.SecondaryButtonText = string.Empty;
            context.Dialog.UpdateLayout(false);

            // Requires a unit at (11, 5) when this step runs. The action moves it to (9, 5) and
            // attacks (8, 5), and is seeded with a fresh random integer.
            var scout = context.TurnBuilder.GetUnitByPosition(new MapPosition(11, 5));
            var action = new MoveUnitAction(new FastRandom().NextInt())
            {
                UnitId = scout.Id,
                Destination = new MapPosition(9, 5),
                AttackTarget = new MapPosition(8, 5)
            };

            var sim = SimulationFactory.GetSimulation(action, context.MapControl, context.TurnBuilder, 0, context.HudControl);
            var delay = new Animation(context.Screen, System.TimeSpan.FromSeconds(4));
            var anims = new AnimationGroup(sim, delay);
            // The move reaches the turn builder only after the animation. The controls are rebuilt
            // after the turn advances, so they match the new state.
            anims.Complete += (s2, a2) =>
            {
                context.TurnBuilder.PlayAction(action);
                context.AdvanceToNextTurn();
                MapControlHelper.CreateMapControls(context.MapControl, context.TurnBuilder, 0, context.TurnBuilder.Game);
                context.HudControl.AnimateToMode(false);
                IsDone = true;
            };

            anims.Start();
        }
    }
}
