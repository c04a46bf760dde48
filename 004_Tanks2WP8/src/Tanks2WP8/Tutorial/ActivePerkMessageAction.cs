/*
 * A tutorial step that shows an informational dialog with a single CONTINUE button and finishes
 * when that button is pressed.
 */
#region Using Statements
using System;
using MelneLor.Controls;
#endregion

namespace Tanks2WP8.Tutorial
{
    public class ActivePerkMessageAction : ScriptAction
    {
        private GameUI.ModalDialog _dialog;

        public override void StartAction(IScriptContext context)
        {
            context.Dialog.Title = "ACTIVE PERK";
            context.Dialog.Text = "Boost Power is available against AI opponents, but cannot be used in multiplayer.";
            context.Dialog.PrimaryButtonText = "CONTINUE";
            context.Dialog.SecondaryButtonText = string.Empty;

            context.Dialog.UpdateLayout(false);

            // The handler removes itself on the first click, because the dialog comes from the
            // shared context and later steps fill and click it again.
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
