/*
 * Draws a map unit as a touchable control and keeps its health bar and damage particle effects in
 * step with the unit's HP. Update compares Unit.Hp with the last value it saw, and only on a
 * change rebuilds the bar and starts or stops smoke, spark and fireball effects by damage level.
 * Draw paints the selection ring, a hover shadow, the unit sprite and status icons from the unit's
 * flags, HasMoved and the terrain under Position. Touch input raises UnitTouched once for each
 * single-finger press. The two animation classes copy their current value into the control's
 * Rotation or Opacity on every step. UnitInfoControl lays out a small info card for a unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelneLor.Animations;
using MelneLor.Controls;
using MelneLor.Misc;
using Tanks2Engine.Game;
using Tanks2Engine.Units;
using Tanks2WP8.Constants;
using Tanks2WP8.Core.Misc;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.GameUI.Effects;
using Tanks2WP8.Perks;
using Microsoft.Xna.Framework.Input.Touch;
using MelneLor;
using Tanks2Engine.Config;
using Tanks2Engine.Maps;

namespace Tanks2WP8.GameUI
{
    public class UnitControl : Control
    {
        /// <summary>
        /// Used to look up the terrain under Position, so the defence icon can be shown.
        /// </summary>
        private readonly GameData _game;


        /// <summary>
        /// Starts at -1, so the first Update sees a change for any non-negative Hp and builds the
        /// initial bar and effects.
        /// </summary>
        private int _lastHp = -1;
        /// <summary>
        /// The current health bar child. It is null at full health and is replaced on every HP
        /// change.
        /// </summary>
        private FourGrid _hpIndicator;

        /// <summary>
        /// Set on the first single-finger touch and cleared only when no touch points remain. This
        /// keeps UnitTouched from firing on every frame while a finger is held down.
        /// </summary>
        private bool _touchInProgress;

        private readonly int _currentPlayer;

        private Sprite _selectionSprite;

        /// <summary>
        /// Damage effects are created lazily, started on entering a damage band and stopped and
        /// nulled on leaving it. A null field means the effect is not running.
        /// </summary>
        private SmokeParticleEffect _mediumDamageSmoke;
        private SmokeParticleEffect _heavyDamageSmoke;
        private SparkParticleEffect _mediumDamageSpark;
        private SparkParticleEffect _heavyDamageSpark;
        private FireballParticleEffect _heavyDamageFireball;

        /// <summary>
        /// Chosen once in the constructor. Draw always uses its Sprite, so later changes to
        /// IsMoving or ownership do not change the artwork.
        /// </summary>
        private readonly UnitUI _unitUI;

        public UnitControl(Control parentControl, GameData game, Unit unit, int currentPlayer)
            : base(parentControl.Screen, parentControl)
        {
            _currentPlayer = currentPlayer;
            _game = game;
            Unit = unit;
            Position = unit.Position;

            // 108 vixels square. The health bar, the icon offsets and the hover shadow are all
            // placed relative to this box.
            WidthInVixels = 108;
            HeightInVixels = 108;

            // The UI mode is chosen here from IsMoving, but IsMoving is still false at this point,
            // so the mode is always UnitUIMode.Still.
            _unitUI = UnitUI.GetUI(_game, Unit, IsMoving ? UnitUIMode.Still : UnitUIMode.Still, Unit.Owner == _currentPlayer);
            if (_unitUI.Overlay != null) _unitUI.Overlay(Screen, this);
        }

        public bool HasMoved { get; set; }

        public Unit Unit { get; private set; }

        public event EventHandler UnitTouched;

        public bool IsSelected { get; set; }
        public bool IsMoving { get; set; }
        public float Rotation { get; set; }
        public MapPosition Position { get; set; }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (Unit.Hp != _lastHp)
            {
                _lastHp = Unit.Hp;

                if (_hpIndicator != null)
                {
                    _hpIndicator.RemoveFromVisualTree();
                    _hpIndicator = null;
                }

                // Worked example with a max of 10: the red band is Hp 0–2, because (int)3.3 = 3.
                // The yellow band is 3–5, because (int)6.7 = 6. Hp 6–9 is green and Hp 10 shows no
                // bar.
                var max = GameConfig.Instance.InitialUnitHp;

                // At full health no bar is shown and any running effects are stopped.
                if (_lastHp < max)
                {
                    string healthColor = "green";

                    // The red band runs both the medium and the heavy effects together, so every
                    // effect is started here.
                    if (_lastHp < (int)(max * 0.33))
                    {
                        healthColor = "red";

                        if (_mediumDamageSmoke == null)
                            _mediumDamageSmoke = new SmokeParticleEffect(this, new Vector2(0, 14), true);
                        _mediumDamageSmoke.Start();
                        if (_heavyDamageSmoke == null)
                            _heavyDamageSmoke = new SmokeParticleEffect(this, new Vector2(0, 14), true);
                        _heavyDamageSmoke.Start();

                        if (_mediumDamageSpark == null)
                            _mediumDamageSpark = new SparkParticleEffect(this, true);
                        _mediumDamageSpark.Start();
                        if (_heavyDamageSpark == null)
                            _heavyDamageSpark = new SparkParticleEffect(this, true);
                        _heavyDamageSpark.Start();

                        if (_heavyDamageFireball == null)
                            _heavyDamageFireball = new FireballParticleEffect(this, true);
                        _heavyDamageFireball.Start();
                    }
                    else if (_lastHp < (int)(max * 0.67))
                    {
                        healthColor = "yellow";

                        if (_mediumDamageSmoke == null)
                            _mediumDamageSmoke = new SmokeParticleEffect(this, new Vector2(0, 14), true);
                        _mediumDamageSmoke.Start();

                        if (_mediumDamageSpark == null)
                            _mediumDamageSpark = new SparkParticleEffect(this, true);
                        _mediumDamageSpark.Start();

                        if (_heavyDamageSmoke != null)
                        {
                            _heavyDamageSmoke.Stop();
                            _heavyDamageSmoke = null;
                        }

                        if (_heavyDamageSpark != null)
                        {
                            _heavyDamageSpark.Stop();
                            _heavyDamageSpark = null;
                        }

                        if (_heavyDamageFireball != null)
                        {
                            _heavyDamageFireball.Stop();
                            _heavyDamageFireball = null;
                        }
                    }
                    else
                    {
                        StopDamageEffects();
                    }

                    // The bar is 80% of the control width and starts 10% in from the left, 10% of
                    // the height above the top edge. MiddleRatio is the fraction of HP left; for
                    // example, 4 of 10 gives 0.4.
                    _hpIndicator = new FourGrid(GameScreen, this, SpriteSheet.GetSheet("HUD"),
                        "HealthBar_" + healthColor)
                    {
                        MiddleRatio = (float)_lastHp / max,
                        WidthInVixels = WidthInVixels * 0.8f,
                        RelativePositionInVixels = new Vector2(WidthInVixels * 0.1f,
                            -HeightInVixels*0.1f)
                    };
                }
                else
                {
                    StopDamageEffects();
                }
            }
        }

        /// <summary>
        /// Stops and forgets every damage effect. It is called at full health, in the green band,
        /// and when the control leaves the visual tree.
        /// </summary>
        private void StopDamageEffects()
        {
            if (_mediumDamageSmoke != null)
            {
                _mediumDamageSmoke.Stop();
                _mediumDamageSmoke = null;
            }

            if (_heavyDamageSmoke != null)
            {
                _heavyDamageSmoke.Stop();
                _heavyDamageSmoke = null;
            }

            if (_mediumDamageSpark != null)
            {
                _mediumDamageSpark.Stop();
                _mediumDamageSpark = null;
            }

            if (_heavyDamageSpark != null)
            {
                _heavyDamageSpark.Stop();
                _heavyDamageSpark = null;
            }

            if (_heavyDamageFireball != null)
            {
                _heavyDamageFireball.Stop();
                _heavyDamageFireball = null;
            }
        }

        /// <summary>
        /// Layers are painted in order: selection ring, hover shadow, unit sprite, then the lock,
        /// defend, magnet and hover icons, and finally the base drawing.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            var sprite = _unitUI.Sprite;

            var abs = AbsoluteBoundsInPixels;

            // The selection sprite is fetched on the first selected draw and then kept for the
            // life of the control.
            if (IsSelected && _selectionSprite == null)
                _selectionSprite = SpriteSheet.GetSheet("HUD").GetSprite("UnitSelection");


            // Centres the sprite horizontally and rests its bottom edge on the bottom of the
            // control's bounds.
            var xx = (int)(abs.X + (abs.Width - sprite.WidthInPixels) / 2f);
            var yy = abs.Y + (abs.Height - sprite.HeightInPixels);
            var pos = new Vector2 { X = xx, Y = yy };

            var spriteColor = Microsoft.Xna.Framework.Color.White * Opacity;
            var spriteBatch = Screen.ScreenManager.SpriteBatch;

            if (IsSelected)
            {
                // Centres the selection sprite over the unit sprite. Its extra width and height
                // are split evenly on both sides.
                var selectionPos = new Vector2
                {
                    X = pos.X - (_selectionSprite.WidthInPixels - sprite.WidthInPixels) / 2f,
                    Y = pos.Y - (_selectionSprite.HeightInPixels - sprite.HeightInPixels) / 2f
                };
                _selectionSprite.Draw(spriteBatch, gameTime, selectionPos);
            }

            if (Unit.Flags.HasFlag(UnitFlags.Hover) && !HasMoved)
            {
                // Drawn before the unit so it sits beneath it. The shadow is 20% black, offset 10
                // vixels right and down, and its scale swings between 0.9 and 1.1 with the sine of
                // total game seconds.
                sprite.Draw(spriteBatch, gameTime, pos + ResolutionProvider.VixelToPixel(new Vector2(10, 10)), Rotation,
                    Microsoft.Xna.Framework.Color.Black*0.2f, 1 + 0.1f*(float) Math.Sin(gameTime.TotalGameTime.TotalSeconds));
            }

            sprite.Draw(spriteBatch, gameTime, pos, Rotation, spriteColor, 1);


            if (HasMoved)
            {
                // Bottom-right slot, 40 vixels in from the right edge and up from the bottom. The
                // magnet and hover icons use the same position. Lock and hover exclude each other
                // through HasMoved.
                SpriteSheet.GetSheet("HUD").GetSprite("Overlay_LockedIcon").Draw(spriteBatch, gameTime,
                    Utilities.Floor(new Vector2(abs.X + ResolutionProvider.VixelToPixel(WidthInVixels - 40),
                        abs.Y + abs.Height - ResolutionProvider.VixelToPixel(40))), spriteColor);
            }

            // Uses the control's Position, not Unit.Position, so the icon follows wherever the
            // control is currently placed.
            if (CombatLogic.GetTerrainDefense(Unit.Type, _game.Map[Position.X,Position.Y]) > 0)
            {
                // Bottom-left slot, 5 vixels from the left edge.
                SpriteSheet.GetSheet("HUD").GetSprite("Overlay_DefendIcon").Draw(spriteBatch, gameTime,
                Utilities.Floor(new Vector2(abs.X + ResolutionProvider.VixelToPixel(5),
                    abs.Y + abs.Height - ResolutionProvider.VixelToPixel(40))), spriteColor);
            }

            if (Unit.Flags.HasFlag(UnitFlags.Magnetized))
            {
                SpriteSheet.GetSheet("HUD").GetSprite("Overlay_MagnetIcon").Draw(spriteBatch, gameTime,
                Utilities.Floor(new Vector2(abs.X + ResolutionProvider.VixelToPixel(WidthInVixels - 40),
                    abs.Y + abs.Height - ResolutionProvider.VixelToPixel(40))), spriteColor);
            }

            if (Unit.Flags.HasFlag(UnitFlags.Hover) && !HasMoved)
            {
                SpriteSheet.GetSheet("HUD").GetSprite("Overlay_HoverIcon").Draw(spriteBatch, gameTime,
                Utilities.Floor(new Vector2(abs.X + ResolutionProvider.VixelToPixel(WidthInVixels - 40),
                    abs.Y + abs.Height - ResolutionProvider.VixelToPixel(40))), spriteColor);
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// Returns true whatever the base returns, so the tap counts as handled by this control.
        /// </summary>
        public override bool HandleTap(GameTime gameTime, Vector2 posInPixels, bool isDoubleTap)
        {
            base.HandleTap(gameTime, posInPixels, isDoubleTap);
            return true;
        }

        public override void HandleTouch(GameTime gameTime, List<Vector2> positionsInVixels)
        {
            base.HandleTouch(gameTime, positionsInVixels);
            // Fires only on the change to exactly one touch point. Two-finger contact neither
            // fires the event nor resets the flag.
            if (positionsInVixels.Count == 1 && !_touchInProgress)
            {
                _touchInProgress = true;

                if (UnitTouched != null) UnitTouched(this, new EventArgs());
            }

            if (positionsInVixels.Count == 0)
            {
                _touchInProgress = false;
            }
        }

        protected override void OnRemovedFromVisualTree()
        {
            // Stops running particle effects so they do not outlive the control.
            StopDamageEffects();

            base.OnRemovedFromVisualTree();
        }
    }

    /// <summary>
    /// Drives a UnitControl's Rotation from an AngleAnimation. The current angle is copied at Start
    /// and on every Animate step, so Draw always sees the animated value.
    /// </summary>
    class UnitControlRotationAnimation : AngleAnimation
    {
        private readonly UnitControl _control;

        public UnitControlRotationAnimation(UnitControl control, float from, float to, TimeSpan durationForFullRotation)
            : base(control.Screen, from, to, durationForFullRotation)
        {
            _control = control;
        }

        public override void Start()
        {
            base.Start();
            _control.Rotation = CurrentAngle;
        }

        protected override void Animate()
        {
            base.Animate();
            _control.Rotation = CurrentAngle;
        }
    }

    public class UnitInfoControl : Control
    {
        /// <summary>
        /// Builds a small card: a container sprite holding the unit's outline sprite, the
        /// upper-case unit name to its right, an HP line below the name and an info icon after it.
        /// </summary>
        public UnitInfoControl(ControlBasedScreen parentScreen, Control parentControl, Unit unit, bool isEnemy)
            : base(parentScreen, parentControl)
        {
            var sp = new SpriteControl(parentScreen, this, SpriteSheet.GetSheet("Popover").GetSprite("SmallItemContainer"));

            {
                var spr = new SpriteControl(parentScreen, sp,
                    UnitUI.GetUI(unit.Type, UnitUIMode.Outline, !isEnemy).Sprite);
                // Centres the outline sprite in the container before scaling it to 58%.
                spr.RelativePositionInVixels = new Vector2(sp.WidthInVixels/2 - spr.WidthInVixels/2, sp.HeightInVixels/2 - spr.HeightInVixels/2);
                spr.Scale = 0.58f;
            }

            var capt = new TextBlock(parentScreen, this, UnitInfo.GetUnitInfo(unit.Type).Name.ToUpper(),
                FontSize.Small, UIConstants.TextColor);
            {
                capt.RelativePositionInVixels = new Vector2(sp.WidthInVixels + 10, 1);
            }

            var pref = new TextBlock(parentScreen, this, unit.Hp.ToString() + "/10",
                FontSize.Small, UIConstants.TextColor);
            {
                // Sits just under the caption, overlapping it by 2 vixels.
                pref.RelativePositionInVixels = new Vector2(sp.WidthInVixels + 10, capt.HeightInVixels - 2);

                var ii = new SpriteControl(parentScreen, this, SpriteSheet.GetSheet("Popover").GetSprite("InfoIcon"));
                ii.IsButton = true;
                {
                    ii.RelativePositionInVixels = new Vector2(sp.WidthInVixels + pref.WidthInVixels,
                        pref.RelativePositionInVixels.Y - 5);
                }
                // The handler is attached to this whole control's Clicked event, not to the icon
                // alone. It builds a PerkItemPopup from the unit type's perk info.
                Clicked += (s, e) =>
                {
                    var popup = new PerkItemPopup(parentScreen, PerkUiInfo.GetPerkUiInfo(unit.Type), null);
                };
            }
            {
                // The card width is the container plus a 10 vixel gap plus the caption. The height
                // matches the container.
                WidthInVixels = capt.WidthInVixels + sp.WidthInVixels + 10;
                HeightInVixels = sp.HeightInVixels;
            }
        }
    }

    /// <summary>
    /// Same pattern as the rotation animation, but it copies FloatAnimation.CurrentValue into the
    /// control's Opacity. Draw multiplies that into the sprite and icon colours. The base
    /// constructor here takes the duration before from and to.
    /// </summary>
    class UnitControlOpacityAnimation : FloatAnimation
    {
        private readonly UnitControl _control;

        public UnitControlOpacityAnimation(UnitControl control, float from, float to, TimeSpan duration)
            : base(control.Screen, duration, from, to)
        {
            _control = control;
        }

        public override void Start()
        {
            base.Start();
            _control.Opacity = CurrentValue;
        }

        protected override void Animate()
        {
            base.Animate();
            _control.Opacity = CurrentValue;
        }
    }
}
