/*
 * Shows the HUD corner tooltips and finishes immediately, without waiting for input.
 */
namespace Tanks2WP8.Tutorial
{
    public class ShowCornerTooltipsAction : ScriptAction
    {
        public override void StartAction(IScriptContext context)
        {
            context.HudControl.ShowCornerTooltips();
            IsDone = true;
        }
    }
}
