/*
 * Shows the "POWER" explanation with a CONTINUE button and the HUD's power tooltip, then finishes
 * when the button is clicked. The context is kept in a field so the click handler can detach
 * itself and hide the tooltip.
 */
using System;
using Tanks2WP8.GameUI;

namespace Tanks2WP8.Tutorial
{
    public class PowerAction : ScriptAction
    {
        private IScriptContext _context;

        public override void StartAction(IScriptContext context)
        {
            _context = context;
            context.Dialog.Title = "POWER";
            context.Dialog.Text =
                "Your active perk is Heal, but you don't have enough power to activate it. You normally earn power by defeating enemy units or destroying walls.";
            context.Dialog.PrimaryButtonText = "CONTINUE";
            context.Dialog.SecondaryButtonText = string.Empty;
            context.Dialog.UpdateLayout();

            context.Dialog.PrimaryButtonClicked += DialogOnPrimaryButtonClicked;
            context.HudControl.ShowPowerTooltip();
        }

        private void DialogOnPrimaryButtonClicked(object sender, EventArgs eventArgs)
        {
            // Later steps reuse the same dialog, so the handler detaches itself first; otherwise
            // their button clicks would also reach it.
            _context.Dialog.PrimaryButtonClicked -= DialogOnPrimaryButtonClicked;
            _context.HudControl.HidePowerTooltip();
            IsDone = true;
        }
    }
}
