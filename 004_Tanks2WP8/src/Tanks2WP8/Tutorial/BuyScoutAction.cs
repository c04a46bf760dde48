/*
 * A tutorial step that walks the player through buying a unit in three event-driven stages. It
 * first highlights the friendly barracks at (9, 1). Clicking the barracks hides the highlight and
 * opens a buy panel in tutorial mode. Buying from that panel records a BuyAction on the turn
 * builder, removes the highlight, switches the dialog to the next step's text and plays the
 * purchase animation. The step finishes when that animation group completes.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using MelneLor.Animations;
using MelneLor.Controls;
using Tanks2Engine.Actions;
using Tanks2Engine.Maps;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.GameUI;
#endregion

namespace Tanks2WP8.Tutorial
{
    public class BuyScoutAction : ScriptAction
    {
        public override void StartAction(IScriptContext context)
        {
            context.Dialog.Title = "BUY A UNIT";
            context.Dialog.Text = "Tap the friendly barracks to open the buy menu.";
            context.Dialog.PrimaryButtonText = string.Empty;
            context.Dialog.SecondaryButtonText = string.Empty;
            context.Dialog.UpdateLayout(true);

            // Highlights the cell with the blue barracks sprite from the terrain sheet and a
            // tooltip label.
            var highlightBarracks = new MapPositionHighlighter(context.MapControl, SpriteSheet.GetSheet("Terrain").GetSprite("Barracks.Default_blue"), "BARRACKS");

            var barracksPosition = new MapPosition(9, 1);

            context.MapControl.PositionControl(highlightBarracks, barracksPosition, 1, 1);

            highlightBarracks.Clicked += delegate
            {
                // Only hidden here. The highlight is removed from the tree once a unit is bought.
                highlightBarracks.IsVisible = false;

                //buy dialog has been opened
                var buyDialog = new BuyControl(context.Screen, context.TurnBuilder)
                {
                    WidthInVixels = context.MapControl.WidthInVixels,
                    HeightInVixels = context.MapControl.HeightInVixels
                };
                buyDialog.EnterTutorialMode();

                context.Dialog.Text = "Tap the SCOUT button to buy a Scout.";
                context.Dialog.UpdateLayout(false);
                context.Dialog.SetRelativePosition(120);

                buyDialog.UnitBought += (s, e) =>
                    {
                        context.Dialog.Title = "MOVE AND ATTACK";
                        context.Dialog.Text = "Tap the Scout to move and attack.";
                        context.Dialog.UpdateLayout(false);
                        context.Dialog.SetRelativePosition(1100);

                        highlightBarracks.RemoveFromVisualTree();

                        // Uses the barracks cell and whatever unit type the panel reports. Unlike
                        // the enemy-turn, boost and heal steps, this action is played on the turn
                        // builder before its animation starts.
                        var action = new BuyAction
                                     {
                                         Position = barracksPosition,
                                         UnitType = e.UnitType
                                     };


                        context.TurnBuilder.PlayAction(action);

                        var sim = SimulationFactory.GetSimulation(action, context.MapControl, context.TurnBuilder, 0, context.HudControl);
                        var delay = new Animation(context.Screen, System.TimeSpan.FromSeconds(2));
                        var anims = new AnimationGroup(sim, delay);
                        // Only the animation's completion finishes the step. The dialog already
                        // shows the next step's text by this point.
                        anims.Complete += (s2, a2) =>
                        {
                            IsDone = true;
                        };

                        anims.Start();

                    };
            };
        }
    }
}
