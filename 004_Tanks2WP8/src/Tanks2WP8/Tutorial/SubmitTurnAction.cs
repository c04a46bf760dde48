/*
 * Teaches ending a turn. It sets up the dialog and the Play tooltip, subscribes to the HUD's Play
 * event and enables turn submission. On Play it plays a sound, disables submission, detaches its
 * handler and hides the tooltip. It then runs an end-of-turn simulation grouped with a
 * three-second animation. When that group completes, the context advances to the next turn, the
 * HUD animates its mode, the map controls are rebuilt, and IsDone is set.
 */
using System;
using Tanks2WP8.GameUI;

namespace Tanks2WP8.Tutorial
{
    public class SubmitTurnAction : ScriptAction
    {
        private IScriptContext _context;

        public override void StartAction(IScriptContext context)
        {
            context.Dialog.Title = "SUBMIT TURN";
            context.Dialog.Text =
                "When you are done moving units and spending money, tap the SUBMIT TURN button to end your turn.";
            context.Dialog.PrimaryButtonText = string.Empty;
            context.Dialog.SecondaryButtonText = string.Empty;
            context.Dialog.UpdateLayout();

            context.HudControl.ShowPlayTooltip();
            context.HudControl.Play += HudControlOnPlay;
            // Submission is enabled only for the duration of this step and is turned off again in
            // the Play handler.
            context.HudControl.CanSubmitTurn = true;
            _context = context;
        }

        private void HudControlOnPlay(object sender, EventArgs eventArgs)
        {
            MelneLor.Sounds.SoundManager.Instance.PlayEffect("Play");

            // Detaching here means a second Play tap does not start another simulation.
            _context.HudControl.CanSubmitTurn = false;
            _context.HudControl.Play -= HudControlOnPlay;
            _context.HudControl.HidePlayTooltip();

            // End-turn data is computed from the current game before AdvanceToNextTurn replaces
            // the turn builder.
            var endOfTurnSimulation = new EndOfTurnSimulation(_context.TurnBuilder.Game.ComputeEndTurnData(),
                                                              _context.Screen,
                                                              _context.MapControl,
                                                              _context.TurnBuilder.CurrentPlayer,
                                                              0,
                                                              _context.HudControl);

            var groupAnimation = new MelneLor.Animations.AnimationGroup(
                endOfTurnSimulation, new MelneLor.Animations.Animation(_context.Screen, TimeSpan.FromSeconds(3)));
            groupAnimation.Complete += (s2, a2) =>
                                           {
                                               // This swaps in a new TurnBuilder, so the
                                               // TurnBuilder read on the next lines is the new one.
                                               _context.AdvanceToNextTurn();
                                               _context.HudControl.AnimateToMode(true);
                                               _context.HudControl.HidePlayTooltip();
                                               MapControlHelper.CreateMapControls(_context.MapControl, _context.TurnBuilder, 0, _context.TurnBuilder.Game);
                                               IsDone = true;
                                           };
            groupAnimation.Start();
        }
    }
}
