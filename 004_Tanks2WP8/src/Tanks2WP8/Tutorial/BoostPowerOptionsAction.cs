/*
 * A tutorial step that opens the game options panel in tutorial mode and waits for the player to
 * boost power. When the panel raises BoostPower, the engine's boost action is animated and then
 * applied to the turn builder. The map controls are then rebuilt and the step finishes.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using MelneLor.Animations;
using MelneLor.Controls;
using Tanks2Engine.Actions;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.GameUI;
#endregion

namespace Tanks2WP8.Tutorial
{
    public class BoostPowerOptionsAction : ScriptAction
    {
        private IScriptContext _context;


        public override void StartAction(IScriptContext context)
        {
            _context = context;

            context.Dialog.Title = "BOOST POWER";
            context.Dialog.Text = "For training purposes, we've awarded you 50 coins. Tap BOOST POWER to charge your active perk.";
            context.Dialog.PrimaryButtonText = string.Empty;
            context.Dialog.SecondaryButtonText = string.Empty;
            context.Dialog.UpdateLayout(false);
            context.Dialog.SetRelativePosition(120);

            // Built with fixed tutorial arguments and sized to match the map control.
            var gameControl = new GameOptionsControl(context.Screen,
                                context.TurnBuilder,
                                1,
                                Constants.UIConstants.AiUserName,
                                0, 0, 0,
                                true,
                                true,
                                true)
            {
                WidthInVixels = context.MapControl.WidthInVixels,
                HeightInVixels = context.MapControl.HeightInVixels
            };

            gameControl.EnterTutorialMode();

            gameControl.BoostPower += (sender, args) =>
            {

                // Fully qualified because, inside this namespace, the short name resolves to this
                // tutorial class rather than the engine action.
                GameAction boostPowerAction = new Tanks2Engine.Actions.BoostPowerAction();

                // Animated for player index 0. The action is played on the turn builder only in
                // the completion handler, once the group with its 1.5-second delay is done.
                var boostPowerSimulation = SimulationFactory.GetSimulation(boostPowerAction, context.MapControl, context.TurnBuilder, 0/*playerIndex*/, context.HudControl);

                var boostPowerDelay = new Animation(context.Screen, System.TimeSpan.FromSeconds(1.5));

                var anims2 = new AnimationGroup(boostPowerSimulation, boostPowerDelay);
                anims2.Complete += (s2, a2) =>
                {
                    context.TurnBuilder.PlayAction(boostPowerAction);

                    MapControlHelper.CreateMapControls(context.MapControl, context.TurnBuilder, 0, context.TurnBuilder.Game);
                    IsDone = true;
                };

                anims2.Start();
            };

        }
    }
}
