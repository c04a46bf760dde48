/*
 * A tutorial step that awards the player a first city point and shows it. It sets player 0's city
 * points to 1, runs the end-of-turn animation and rebuilds the map controls once that group
 * completes. The step finishes when CONTINUE is pressed, which does not wait for the animation.
 */
#region Using Statements
using System;
using MelneLor.Animations;
using MelneLor.Controls;
#endregion

namespace Tanks2WP8.Tutorial
{
    public class CityPointsMessageAction : ScriptAction
    {
        private GameUI.ModalDialog _dialog;

        public override void StartAction(IScriptContext context)
        {
            context.Dialog.Title = "HOW TO WIN";
            context.Dialog.Text = "You earned your first city point! To win the game, be the first player to earn 20 city points.";
            context.Dialog.PrimaryButtonText = "CONTINUE";
            context.Dialog.SecondaryButtonText = string.Empty;


            context.Dialog.UpdateLayout(false);

            context.Dialog.PrimaryButtonClicked += DialogOnPrimaryButtonClicked;
            _dialog = context.Dialog;

            // Set before ComputeEndTurnData, so the data computed next already includes the point.
            context.TurnBuilder.Game.PlayerStats[0].CityPoints = 1;
            var simulation = new GameUI.EndOfTurnSimulation(context.TurnBuilder.Game.ComputeEndTurnData(), context.Screen, context.MapControl, context.TurnBuilder.CurrentPlayer, 0, context.HudControl);
            var delay = new Animation(context.Screen, System.TimeSpan.FromSeconds(3));

            var anims = new AnimationGroup(simulation, delay);
            anims.Complete += (s2, a2) =>
            {
                GameUI.MapControlHelper.CreateMapControls(context.MapControl, context.TurnBuilder, 0, context.TurnBuilder.Game);
            };

            anims.Start();
        }

        private void DialogOnPrimaryButtonClicked(object sender, EventArgs eventArgs)
        {
            _dialog.PrimaryButtonClicked -= DialogOnPrimaryButtonClicked;
            IsDone = true;
        }
    }
}
