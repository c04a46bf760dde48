/*
 * Shows the HUD money tooltip and finishes immediately, without waiting for input.
 */
namespace Tanks2WP8.Tutorial
{
    public class ShowMoneyTooltipAction : ScriptAction
    {
        public override void StartAction(IScriptContext context)
        {
            context.HudControl.ShowMoneyTooltip();
            IsDone = true;
        }
    }
}
