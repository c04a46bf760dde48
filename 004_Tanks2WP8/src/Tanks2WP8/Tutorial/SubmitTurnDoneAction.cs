using System;
using Tanks2WP8.GameUI;

namespace Tanks2WP8.Tutorial
{
    /// <summary>
    /// Tells the player about the damage and keeps submit disabled until CONTINUE is pressed.
    /// </summary>
    public class SubmitTurnDoneAction : ScriptAction
    {
        private ModalDialog _dialog;

        public override void StartAction(IScriptContext context)
        {
            context.Dialog.Title = "YOUR TURN";
            context.Dialog.Text = "Your Scout was damaged during the enemy's turn. Let's heal it using power.";
            context.Dialog.PrimaryButtonText = "CONTINUE";
            context.Dialog.SecondaryButtonText = string.Empty;
            context.Dialog.UpdateLayout();

            context.Dialog.PrimaryButtonClicked += DialogOnPrimaryButtonClicked;
            _dialog = context.Dialog;

            context.HudControl.CanSubmitTurn = false;
        }

        private void DialogOnPrimaryButtonClicked(object sender, EventArgs eventArgs)
        {
            // Detach so later steps sharing this dialog do not finish this action again.
            _dialog.PrimaryButtonClicked -= DialogOnPrimaryButtonClicked;
            IsDone = true;
        }
    }
}
