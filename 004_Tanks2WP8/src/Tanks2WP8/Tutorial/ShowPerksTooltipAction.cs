/*
 * Shows the HUD perks tooltip and finishes immediately, without waiting for input.
 */
namespace Tanks2WP8.Tutorial
{
    public class ShowPerksTooltipAction : ScriptAction
    {
        public override void StartAction(IScriptContext context)
        {
            context.HudControl.ShowPerksTooltip();
            IsDone = true;
        }
    }
}
