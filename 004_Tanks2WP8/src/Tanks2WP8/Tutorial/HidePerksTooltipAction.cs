/*
 * A tutorial step that hides the perks tooltip and finishes immediately.
 */
namespace Tanks2WP8.Tutorial
{
    public class HidePerksTooltipAction : ScriptAction
    {
        public override void StartAction(IScriptContext context)
        {
            context.HudControl.HidePerksTooltip();

            IsDone = true;
        }
    }
}
