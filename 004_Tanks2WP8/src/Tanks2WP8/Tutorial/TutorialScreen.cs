/*
 * Hosts the tutorial. It builds a "Tutorial" game with fixed local-player stats, the map and HUD
 * controls and a hidden dialog, and serves as the IScriptContext handed to each step. Update runs
 * the script one step at a time. When there is no current step or it is done, it pulls the next
 * action from the TutorialScript enumerator and starts it. When the sequence ends or a step asks
 * to skip, it calls HandleBack. AdvanceToNextTurn swaps in a new TurnBuilder over a clone of the
 * game, so steps must read TurnBuilder from the context each time instead of keeping it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using MelneLor.Controls;
using Tanks2Engine.Game;
using Tanks2Engine.Maps;
using Tanks2Engine.Players;
using Tanks2Engine.Units;
using Tanks2WP8.GameUI;
using Tanks2WP8.Maps;

namespace Tanks2WP8.Tutorial
{
    public class TutorialScreen : ControlBasedScreen, IScriptContext
    {
        /// <summary>
        /// Null until the first Update pulls a step from the enumerator.
        /// </summary>
        private ScriptAction _currentAction;

        /// <summary>
        /// This will be initialized in the constructor
        /// </summary>
        private readonly IEnumerator<ScriptAction> _scripts;

        public TutorialScreen()
        {
            EnabledGestures =
                GestureType.Tap | GestureType.Hold | GestureType.HorizontalDrag;

            // Generate the game
            var gameData = GameGenerator.GenerateGame("Tutorial");
            // The Heal active perk and the 75 money are what the later power, heal and buy steps
            // rely on.
            gameData.PlayerStats[(int)PlayerType.Local].ActivePerk = Tanks2Engine.Perks.ActivePerk.Heal;
            gameData.PlayerStats[(int)PlayerType.Local].PassivePerk = Tanks2Engine.Perks.PassivePerk.Berserk;
            gameData.PlayerStats[(int)PlayerType.Local].HeroUnit = UnitType.Commando;
            gameData.PlayerStats[(int)PlayerType.Local].Money = 75;

            TurnBuilder = new TurnBuilder(gameData);

            MapControl = new MapControl(this, null, MapUIManager.Instance.GetMapUI(MapManager.Instance.GetMapByCanonicalName("Tutorial")))
            {
                WidthInVixels = ResolutionProvider.SizeInVixels.X,
                HeightInVixels = ResolutionProvider.SizeInVixels.Y,
                IsHorizontalScrollEnabled = false
            };

            // Centres an oversized map: with a scrollable width of 1000 and a control width of
            // 800, the offset becomes (-100, 0).
            if (MapControl.ScrollableSizeInVixels.X > MapControl.WidthInVixels)
            {
                MapControl.ScrollOffsetInVixels = new Vector2(-(MapControl.ScrollableSizeInVixels.X - MapControl.WidthInVixels) / 2, 0);
            }

            MapControlHelper.CreateMapControls(MapControl, TurnBuilder, 0, gameData);

            // The HUD covers the same area as the map and shares its turn builder.
            HudControl = new HudControl(this, "AI", false, true, 0, Guid.NewGuid(), null)
            {
                WidthInVixels = MapControl.WidthInVixels,
                HeightInVixels = MapControl.HeightInVixels,
                TurnBuilder = TurnBuilder
            };
            HudControl.Back += (sender, args) => HandleBack();

            // The dialog starts hidden.
            Dialog = new ModalDialog(this) {IsVisible = false};


            Script script = new TutorialScript();
            // TutorialScript is an iterator, so no step is created and none of its logging runs
            // until the first MoveNext in Update.
            _scripts = script.GetActions().GetEnumerator();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Skip is checked before IsDone, so a step that sets both leaves the tutorial instead
            // of advancing.
            if (_currentAction != null && _currentAction.ShouldSkip)
            {
                HandleBack();
            }
            else if (_currentAction == null || _currentAction.IsDone)
            {
                // Check if the script has moreactions
                if (_scripts.MoveNext())
                {
                    _currentAction = _scripts.Current;
                    // Each step is started exactly once, right after it is pulled from the
                    // enumerator.
                    _currentAction.StartAction(this);
                }
                else
                {
                    // We've reached the end of the tutorial
                    if (_scripts != null)
                    {
                        _scripts.Dispose();
                    }

                    // Reaching the end of the script leaves the tutorial the same way the back
                    // button does.
                    HandleBack();
                }
            }
        }

        /// <summary>
        /// Cleared first, as PlayGameScreen is: the map's faded border tiles do not cover the last frame.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            ScreenManager.GraphicsDevice.Clear(Color.Black);
            base.Draw(gameTime);
        }

        #region IScriptContext Members

        public void AdvanceToNextTurn()
        {
            // The old builder advances first, so the clone carries the next turn's state. The HUD
            // is then pointed at the new builder and the map controls are rebuilt from it.
            TurnBuilder.AdvanceToNextTurn();
            TurnBuilder = new TurnBuilder(TurnBuilder.Game.Clone());
            HudControl.TurnBuilder = TurnBuilder;

            MapControlHelper.CreateMapControls(MapControl, TurnBuilder, 0, TurnBuilder.Game);
        }

        public ControlBasedScreen Screen
        {
            get { return this; }
        }

        public HudControl HudControl { get; private set; }

        public MapControl MapControl { get; private set; }

        public Tanks2Engine.Game.TurnBuilder TurnBuilder { get; private set; }

        public ModalDialog Dialog { get; private set; }

        #endregion
    }
}
