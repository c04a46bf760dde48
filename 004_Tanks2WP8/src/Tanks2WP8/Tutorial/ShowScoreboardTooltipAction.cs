/*
 * Shows the HUD scoreboard tooltip and finishes immediately, without waiting for input.
 */
namespace Tanks2WP8.Tutorial
{
    public class ShowScoreboardTooltipAction : ScriptAction
    {
        public override void StartAction(IScriptContext context)
        {
            context.HudControl.ShowScoreboardTooltip();
            IsDone = true;
        }
    }
}
