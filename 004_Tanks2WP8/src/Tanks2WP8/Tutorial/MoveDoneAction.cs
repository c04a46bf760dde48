/*
 * A tutorial step that shows the result of the move with a CONTINUE button and finishes on the
 * first click. It detaches its handler from the dialog so that later steps using the same dialog
 * do not trigger it.
 */
#region Using Statements
using System;
using MelneLor.Controls;
#endregion

namespace Tanks2WP8.Tutorial
{
    public class MoveDoneAction : ScriptAction
    {
        private GameUI.ModalDialog _dialog;

        public override void StartAction(IScriptContext context)
        {
            context.Dialog.Title = "MOVE AND ATTACK";
            context.Dialog.Text = "You destroyed the enemy unit. Your Scout is now locked until your next turn.";
            context.Dialog.PrimaryButtonText = "CONTINUE";
            context.Dialog.SecondaryButtonText = string.Empty;

            context.Dialog.UpdateLayout(false);

            context.Dialog.PrimaryButtonClicked += DialogOnPrimaryButtonClicked;
            _dialog = context.Dialog;
        }

        private void DialogOnPrimaryButtonClicked(object sender, EventArgs eventArgs)
        {
            _dialog.PrimaryButtonClicked -= DialogOnPrimaryButtonClicked;
            IsDone = true;
        }
    }
}
