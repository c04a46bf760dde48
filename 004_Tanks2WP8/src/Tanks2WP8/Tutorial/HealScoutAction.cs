/*
 * A tutorial step that has the player use the active perk to heal. It shows the power tooltip and
 * listens for the HUD's ActivePerk event. The handler detaches itself, clears the HUD flags and
 * hides the tooltip. It then animates a HealPerkAction for player 0, applies it to the turn
 * builder, rebuilds the map controls and finishes.
 */
using System;
using Tanks2Engine.Actions;
using MelneLor.Animations;
using MelneLor.Controls;
using Tanks2WP8.GameUI;

namespace Tanks2WP8.Tutorial
{
    public class HealScoutAction : ScriptAction
    {
        /// <summary>
        /// Kept so the event handler, which only receives a sender and args, can reach the HUD and
        /// the turn builder.
        /// </summary>
        private IScriptContext _context;

        public override void StartAction(IScriptContext context)
        {
            _context = context;

            context.Dialog.Title = "ACTIVE PERK";
            context.Dialog.Text = "Now that your active perk is fully charged, tap it to heal your units.";
            context.Dialog.PrimaryButtonText = string.Empty;
            context.Dialog.SecondaryButtonText = string.Empty;
            context.Dialog.UpdateLayout(true);

            context.HudControl.ShowPowerTooltip();
            context.HudControl.ActivePerk += HudControlOnActivePerk;
            // Both flags are set together here, and the handler resets both to false together once
            // the perk is used.
            context.HudControl.CanSubmitTurn = true;
            context.HudControl.TutorialDisableSubmitTurn = true;
        }

        private void HudControlOnActivePerk(object sender, EventArgs args)
        {
            _context.HudControl.ActivePerk -= HudControlOnActivePerk;
            _context.HudControl.CanSubmitTurn = false;
            _context.HudControl.TutorialDisableSubmitTurn = false;
            _context.HudControl.HidePowerTooltip();

            GameAction healPerkAction = new HealPerkAction();

            var healPerkSimulation = SimulationFactory.GetSimulation(healPerkAction, _context.MapControl, _context.TurnBuilder, 0/*playerIndex*/, _context.HudControl);

            var healPerkDelay = new Animation(_context.Screen, System.TimeSpan.FromSeconds(2));

            var anims2 = new AnimationGroup(healPerkSimulation, healPerkDelay);
            anims2.Complete += (s2, a2) =>
            {
                _context.TurnBuilder.PlayAction(healPerkAction);

                MapControlHelper.CreateMapControls(_context.MapControl, _context.TurnBuilder, 0, _context.TurnBuilder.Game);
                IsDone = true;
            };

            anims2.Start();
        }
    }
}
