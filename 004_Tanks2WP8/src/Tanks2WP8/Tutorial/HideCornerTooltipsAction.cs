/*
 * A tutorial step that hides the HUD's corner tooltips and finishes at once, without waiting for
 * input.
 */
#region Using Statements
using MelneLor.Controls;
#endregion

namespace Tanks2WP8.Tutorial
{
    public class HideCornerTooltipsAction : ScriptAction
    {
        public override void StartAction(IScriptContext context)
        {
            context.HudControl.HideCornerTooltips();

            IsDone = true;
        }
    }
}
