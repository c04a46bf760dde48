/*
 * A tutorial step that highlights the player's scout at (9, 1) with the still sprite from the unit
 * UI and finishes as soon as the highlight is clicked. The dialog is set and repositioned for the
 * move step.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using MelneLor.Controls;
using Tanks2Engine.Actions;
using Tanks2Engine.Maps;
using Tanks2Engine.Units;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.GameUI;
#endregion

namespace Tanks2WP8.Tutorial
{
    public class MoveAndAttackAction : ScriptAction
    {
        public override void StartAction(IScriptContext context)
        {
            context.Dialog.Title = "MOVE AND ATTACK";
            context.Dialog.Text = "Tap the Scout to move and attack.";
            context.Dialog.PrimaryButtonText = string.Empty;
            context.Dialog.SecondaryButtonText = string.Empty;

            context.Dialog.UpdateLayout(false);
            context.Dialog.SetRelativePosition(1100);

            var spriteSheet = UnitUI.GetUI(UnitType.Scout, UnitUIMode.Still, true).Sprite;
            var highlightScout = new MapPositionHighlighter(context.MapControl, spriteSheet, "SCOUT"); 
            // This is the same cell the buy step used for its BuyAction.
            var scoutPosition = new MapPosition(9, 1);
    
            context.MapControl.PositionControl(highlightScout, scoutPosition, 1, 1);

            highlightScout.Clicked += (sender, args) =>
                {
                    // The highlight is removed before finishing, so it does not stay on the map.
                    highlightScout.RemoveFromVisualTree();

                    IsDone = true;
                };
        }

    }
}
