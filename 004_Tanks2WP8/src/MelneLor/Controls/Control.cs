/*
 * Implements a node of a UI tree that draws itself, updates itself and routes input, then repeats
 * each step for its visible children. Each control is registered at construction with its parent
 * control or, when it has none, with its screen through InternalAddChild. Positions are kept in
 * vixels relative to the parent, shifted by a scroll offset, and turned into pixels through the
 * shared ResolutionProvider. Touch, tap, flick and drag coordinates are translated into each
 * child's local space before being passed down. Scrolling comes from drags, flicks and the mouse
 * wheel, with friction-based drifting applied in Update. Optional clipping uses the graphics
 * device's scissor rectangle, and particle effects can be drawn below or above the control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MelneLor.Animations;
using MelneLor.GameStateManagement;
using MelneLor.Misc;
using MelneLor.Sounds;
using Tanks2Engine.Utilities;
using Tanks2WP8.Constants;
using Tanks2WP8.GameUI;

namespace MelneLor.Controls
{
    /// <summary>
    /// Base class for every element in the tree; subclasses override Draw and the input handlers,
    /// and call OnClick or OnDoubleClick to raise the click events.
    /// </summary>
    public class Control
    {
        /// <summary>
        /// None means no inertial motion is being applied; Drifting means Update is moving the
        /// scroll offset by the decaying velocity each frame.
        /// </summary>
        private enum ScrollMode
        {
            None,
            Drifting
        }

        public event EventHandler<TimedEventArgs> Clicked;
        public event EventHandler<TimedEventArgs> DoubleClicked;
        public event EventHandler<GameTime> Updated;
        public event EventHandler Scrolled;

        /// <summary>
        /// Owned children in draw order, so later entries are drawn on top; HandleTap walks this
        /// list in reverse to hit the topmost child first.
        /// </summary>
        private readonly ModifiableList<Control> _children;
        public ControlBasedScreen GameScreen;

        private ModifiableList<ParticleEffectAnimation> _aboveEffects;
        private ModifiableList<ParticleEffectAnimation> _belowEffects;

        private ScrollMode _scrollMode = ScrollMode.None;
        /// <summary>
        /// Scroll speed in vixels per millisecond, which is why flick velocities are divided by
        /// 1000 and drag deltas by elapsed milliseconds.
        /// </summary>
        private Vector2 _scrollVelocityInVixels;

        /// <summary>
        /// True while the last HandleTouch call for this control held at least one point inside it;
        /// it stops drifting and selects the pressed tint in DrawSelf.
        /// </summary>
        private bool _touchInProcess;
        private bool _isMouseHover;
        /// <summary>
        /// Lets HandleTouch pass an empty touch list down only once per release instead of on every
        /// call.
        /// </summary>
        private bool _lastTouchWasNoPoints;

        /// <summary>
        /// Fraction of scroll velocity kept per 100 ms of drifting.
        /// </summary>
        private const double ScrollFriction = 0.9;
        private bool _isHighlighted;

        public Control(ControlBasedScreen parentScreen)
            : this(parentScreen, null)
        {
        }

        /// <summary>
        /// Registering with the parent's list or the screen here means a control is part of the
        /// tree as soon as it is constructed; the screen's ResolutionProvider is shared by every
        /// control on it.
        /// </summary>
        public Control(ControlBasedScreen parentScreen, Control parentControl)
        {
            GameScreen = parentScreen;
            _children = new ModifiableList<Control>();
            ResolutionProvider = GameScreen.ResolutionProvider;
            Parent = parentControl;

            if (parentControl != null)
            {
                parentControl._children.Add(this);
            }
            else
            {
                parentScreen.InternalAddChild(this);
            }

            IsVisible = true;
            IsEnabled = true;
            Opacity = 1.0f;
        }

        /// <summary>
        /// Children are removed depth first, before this control detaches from its parent or
        /// screen, so every descendant also gets its OnRemovedFromVisualTree call.
        /// </summary>
        public void RemoveFromVisualTree()
        {
            foreach (Control child in _children.GetSafeEnumerator())
            {
                child.RemoveFromVisualTree();
            }

            if (Parent != null)
            {
                Parent._children.Remove(this);
            }
            else
            {
                GameScreen.InternalRemoveChild(this);
            }

            // Attached particle effects are passed to the screen through AddParticleEffect,
            // because this control no longer updates or draws them once it is detached.
            if (_aboveEffects != null)
            {
                foreach (ParticleEffectAnimation effect in _aboveEffects)
                {
                    GameScreen.AddParticleEffect(effect);
                }
            }

            if (_belowEffects != null)
            {
                foreach (ParticleEffectAnimation effect in _belowEffects)
                {
                    GameScreen.AddParticleEffect(effect);
                }
            }
            OnRemovedFromVisualTree();
        }

        /// <summary>
        /// Hook for subclasses, called last in RemoveFromVisualTree after detaching and after the
        /// effects have been handed over.
        /// </summary>
        protected virtual void OnRemovedFromVisualTree()
        {
            
        }

        public virtual bool IsVisible { get; set; }
        public virtual bool IsEnabled { get; set; }

        public virtual bool IsHighlighted
        {
            get { return _isHighlighted; }
            // Clearing the highlight undoes the pulsing that Update applies: color goes back to
            // white, and opacity to 1 if enabled or 0.5 if disabled. Setting it to true changes
            // nothing until the next Update.
            set
            {
                _isHighlighted = value;
                if (!_isHighlighted)
                {
                    Color = Color.White;
                    Opacity = IsEnabled ? 1.0f : 0.5f;
                }
            }
        }

        public float Opacity { get; set; }

        public Color Color { get; set; }

        public bool IsButton { get; set; }

        public object Tag { get; set; }

        public string Tooltip
        {
            get {return _tooltip != null ? _tooltip.Text : null; }
            // Every assignment removes any existing tooltip from the tree; a null or empty value
            // leaves the control with no tooltip, and the getter then returns null.
            set
            {
                if (_tooltip != null)
                {
                    _tooltip.RemoveFromVisualTree();
                    _tooltip = null;
                }
                if (!string.IsNullOrEmpty(value))
                {
                    _tooltip = new Tooltip(this, FontManager.NormalizeString(value));
                }
            }
        }

        public ResolutionProvider ResolutionProvider { get; private set; }

        /// <summary>
        /// Returns true only when a handler is subscribed, which HandleTap uses to decide whether
        /// the tap was consumed. The button sound plays only in that case.
        /// </summary>
        protected bool OnClick(object sender, TimedEventArgs e)
        {
            if (Clicked != null)
            {
                if (IsButton)
                {
                    SoundManager.Instance.PlayEffect("ButtonPress");
                }
                Clicked(sender, e);
                return true;
            }
            return false;
        }

        protected bool OnDoubleClick(object sender, TimedEventArgs e)
        {
            if (DoubleClicked != null)
            {
                DoubleClicked(sender, e);
                return true;
            }

            return false;
        }

        public ControlBasedScreen Screen { get { return GameScreen; } }

        public Vector2 ScrollOffsetInVixels
        {
            get { return _scrollOffsetInVixels; }
            // Only a real change marks the cached absolute position dirty and raises Scrolled,
            // whose args are always null.
            set
            {
                if (value != _scrollOffsetInVixels)
                {
                    _scrollOffsetInVixels = value;
                    _positionDirty = true;

                    if (Scrolled != null)
                    {
                        Scrolled(this, null);
                    }
                }
            }
        }

        public Vector2 ScrollableSizeInVixels { get; set; }

        public bool IsHorizontalScrollEnabled { get; set; }

        public bool IsVerticalScrollEnabled { get; set; }

        public bool ClipChildren { get; set; }

        public Vector2 RelativePositionInVixels
        {
            get { return _relativePositionInVixels; }
            // Only a real change marks the cached absolute position dirty.
            set
            {
                if (value != _relativePositionInVixels)
                {
                    _relativePositionInVixels = value;
                    _positionDirty = true;
                }
            }
        }

        private bool _positionDirty = true;

        /// <summary>
        /// Pixel position of this control's content origin, found by adding the parent's absolute
        /// position to the converted relative position plus scroll offset. For example, with parent
        /// at (100,50) pixels, relative (10,20), scroll (0,-5) and a converter that doubles, the
        /// result is (120,80).
        /// </summary>
        public Vector2 AbsolutePositionInPixels
        {
            get
            {
                if (_positionDirty)
                {
                    if (Parent == null)
                    {
                        _absolutePositionInPixels = ResolutionProvider.VixelToPixel(RelativePositionInVixels + ScrollOffsetInVixels);
                    }
                    else
                    {
                        _absolutePositionInPixels = Parent.AbsolutePositionInPixels + ResolutionProvider.VixelToPixel(RelativePositionInVixels + ScrollOffsetInVixels);
                    }
                }

                return _absolutePositionInPixels;
            }
        }

        public virtual float WidthInVixels { get; set; } //Gets or sets the width before applying the screen scale.

        public virtual float HeightInVixels { get; set; } //Gets or sets the height before applying the screen scale.

        /// <summary>
        /// X and Y are truncated while width and height are rounded up, so a 10.3-pixel width
        /// becomes 11. The rectangle includes the current scroll offset, which Draw removes before
        /// clipping.
        /// </summary>
        public Rectangle AbsoluteBoundsInPixels
        {
            get
            {
                Rectangle bounds = new Rectangle();
                Vector2 topLeft = AbsolutePositionInPixels;

                bounds.X = (int) topLeft.X;
                bounds.Y = (int) AbsolutePositionInPixels.Y;
                bounds.Width = (int)Math.Ceiling(ResolutionProvider.VixelToPixel(WidthInVixels));
                bounds.Height = (int)Math.Ceiling(ResolutionProvider.VixelToPixel(HeightInVixels));
           
                return bounds;
            }
        }

        public Control Parent { get; private set; }

        public IReadOnlyCollection<Control> Children
        {
            get { return _children; }
        }

        /// <summary>
        /// The control is drawn once normally. An enabled button is then drawn a second time tinted
        /// with the pressed color during a touch, or with the hover color while the mouse is over
        /// it. The original Color is restored afterwards, so the tint never persists.
        /// </summary>
        public void DrawSelf(GameTime gameTime)
        {
            DrawEffects(_belowEffects);
            Draw(gameTime);
            if (IsButton && IsEnabled)
            {
                if (_touchInProcess)
                {
                    var origColor = Color;
                    Color = UIConstants.ButtonPressedColor;
                    Draw(gameTime);
                    Color = origColor;
                }
                else if (_isMouseHover)
                {
                    var origColor = Color;
                    Color = UIConstants.ButtonHoverColor;
                    Draw(gameTime);
                    Color = origColor;
                }
            }
            DrawEffects(_aboveEffects);
        }

        private void DrawEffects(IEnumerable<ParticleEffectAnimation> effects)
        {
            if (effects != null)
            {
                foreach (ParticleEffectAnimation effect in effects)
                {
                    effect.Draw(GameScreen.ScreenManager.SpriteBatch);
                }
            }
        }

        /// <summary>
        /// The base drawing only draws children; subclasses that draw their own content override
        /// this. With ClipChildren set, the sprite batch in progress is ended so the scissor
        /// rectangle can change, and it is begun again at the end so the caller's batch stays
        /// usable.
        /// </summary>
        protected virtual void Draw(GameTime gameTime)
        {
            if (ClipChildren)
            {
                SpriteBatch _spriteBatch = GameScreen.ScreenManager.SpriteBatch;
                GraphicsDevice _graphicsDevice = GameScreen.ScreenManager.Game.GraphicsDevice;

                Rectangle oldScissor = _graphicsDevice.ScissorRectangle;

                _spriteBatch.End();

                // The offset is zeroed briefly so the clip window is the control's fixed frame
                // rather than its scrolled content. Each assignment goes through the setter, so a
                // nonzero offset raises Scrolled twice here.
                Vector2 oldScroll = ScrollOffsetInVixels;
                ScrollOffsetInVixels = new Vector2();
                Rectangle scissor = AbsoluteBoundsInPixels;
                ScrollOffsetInVixels = oldScroll;

                // Bounds are scaled by DeviceScale and intersected with the current scissor, so
                // nested clipping controls can only narrow the visible area, never widen it.
                scissor = Rectangle.Intersect(
                    _graphicsDevice.ScissorRectangle,
                    new Rectangle(
                        (int) (scissor.Left*ResolutionProvider.DeviceScale),
                        (int) (scissor.Top*ResolutionProvider.DeviceScale),
                        (int) (scissor.Width*ResolutionProvider.DeviceScale),
                        (int) (scissor.Height*ResolutionProvider.DeviceScale))
                    );
         
                _graphicsDevice.ScissorRectangle = scissor;

                // An empty intersection means nothing of the children can show, so neither the
                // begin nor the draw pass happens.
                if (!_graphicsDevice.ScissorRectangle.IsEmpty)
                {
                    _spriteBatch.Begin(
                        SpriteSortMode.Deferred,
                        BlendState.AlphaBlend,
                        SamplerState.LinearClamp,
                        DepthStencilState.None,
                        ScreenManager.Instance.RasterizerState,
                        null,
                        ResolutionProvider.DeviceScaleMatrix);

                    DrawChildren(gameTime);
                    _spriteBatch.End();
                }

                // The outer scissor is restored before the batch restarts, so siblings and later
                // draws are not clipped to this control.
                _graphicsDevice.ScissorRectangle = oldScissor;
                _spriteBatch.Begin(
                    SpriteSortMode.Deferred,
                    BlendState.AlphaBlend,
                    SamplerState.LinearClamp,
                    DepthStencilState.None,
                    ScreenManager.Instance.RasterizerState,
                    null,
                    ResolutionProvider.DeviceScaleMatrix);
            }
            else
            {
                DrawChildren(gameTime);
            }
        }

        private void DrawChildren(GameTime gameTime)
        {
            foreach (Control child in _children.GetSafeEnumerator())
            {
                if (child.IsVisible)
                {
                    child.DrawSelf(gameTime);
                }
            }
        }

        /// <summary>
        /// Each frame raises Updated, updates visible children and then particle effects, advances
        /// inertial scrolling and, while highlighted, pulses color and opacity.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            if (Updated != null)
            {
                Updated(this, gameTime);
            }

            foreach (Control child in _children.GetSafeEnumerator())
            {
                if (child.IsVisible)
                {
                    child.Update(gameTime);
                }
            }

            UpdateParticleEffects(_aboveEffects, gameTime);
            UpdateParticleEffects(_belowEffects, gameTime);

            if (_touchInProcess)
            {
                _scrollMode = ScrollMode.None;
            }
            else
            {
                // Drifting starts only after a touch ends, a drag is no longer in progress, and
                // velocity is above the 0.1 threshold.
                if (_scrollMode == ScrollMode.None && IsScrolling && !ScrollDragInProgress)
                {
                    _scrollMode = ScrollMode.Drifting;
                }

                if (_scrollMode == ScrollMode.Drifting)
                {
                    // Raising 0.9 to the power of elapsed milliseconds over 100 makes the decay
                    // independent of frame rate. At 16.67 ms per frame the factor is about 0.983,
                    // and after 100 ms the velocity has dropped to 90 percent.
                    double friction = Math.Pow(ScrollFriction, gameTime.ElapsedGameTime.TotalMilliseconds / 100.0);

                    _scrollVelocityInVixels *= (float)friction;

                    // Displacement is velocity in vixels per millisecond times elapsed
                    // milliseconds, clamped to the scrollable range by the apply methods.
                    ApplyHorizontalScroll((float)(_scrollVelocityInVixels.X * gameTime.ElapsedGameTime.TotalMilliseconds));
                    ApplyVerticalScroll((float)(_scrollVelocityInVixels.Y * gameTime.ElapsedGameTime.TotalMilliseconds));

                    // Once both components are at or below 0.1, the velocity is zeroed so later
                    // checks see it as stopped.
                    if (!IsNonZero(_scrollVelocityInVixels))
                    {
                        _scrollVelocityInVixels = new Vector2();
                        _scrollMode = ScrollMode.None;
                    }
                }
            }

            if (IsHighlighted)
            {
                // abs(sin(4t)) repeats about every 0.785 s, blending between white and a light
                // blue while opacity swings between 0.8 and 1.0.
                if (IsEnabled || Tooltip != null)
                {
                    Color = ColorHelper.SmoothStep(
                        new Color(255, 255, 255),
                        new Color(220,220,255),
                        (float) Math.Abs(Math.Sin(4 * gameTime.TotalGameTime.TotalSeconds)));
                    Opacity = 0.8f + (float) Math.Abs(0.2f*(float)Math.Sin(gameTime.TotalGameTime.TotalSeconds*4));
                }
            }
        }

        private bool IsScrolling
        {
            get { return IsNonZero(_scrollVelocityInVixels); }
        }

        private bool ScrollDragInProgress { get; set; }

        /// <summary>
        /// The threshold is 0.1 vixels per millisecond on either axis; smaller speeds count as
        /// stopped.
        /// </summary>
        private bool IsNonZero(Vector2 velocity)
        {
            return Math.Abs(velocity.X) > 0.1 || Math.Abs(velocity.Y) > 0.1;
        }

        private void UpdateParticleEffects(ModifiableList<ParticleEffectAnimation> effects, GameTime gameTime)
        {
            if (effects != null && effects.Count > 0)
            {
                // Effects are placed at the control's pixel center, plus their own Offset
                // converted from vixels when one is set.
                Vector2 center = AbsolutePositionInPixels + ResolutionProvider.VixelToPixel(new Vector2(WidthInVixels, HeightInVixels)) / 2;
                foreach (ParticleEffectAnimation effect in effects.GetSafeEnumerator())
                {
                    bool emitterIsSilentCompletely;
                    Vector2 offsetPos = center + 
                        (effect.Offset == null ? new Vector2() : ResolutionProvider.VixelToPixel(effect.Offset.Value));

                    // When Update reports true the effect is finished and is dropped from its
                    // list.
                    if (effect.Update(gameTime, offsetPos, out emitterIsSilentCompletely))
                    {
                        effects.Remove(effect);
                    }
                }
            }
        }

        /// <summary>
        /// Each axis is clamped to between minus the overflow and zero. For example, content 500
        /// tall in a 200 view allows offsets from -300 to 0, so -250 plus -100 becomes -300. When
        /// content fits, the range is only 0.
        /// </summary>
        public void ScrollBy(Vector2 scrollDeltaInVixels)
        {
            ScrollOffsetInVixels = new Vector2
            {
                X = MathHelper.Clamp(
                        ScrollOffsetInVixels.X + scrollDeltaInVixels.X,
                        -Math.Max(0, ScrollableSizeInVixels.X - WidthInVixels),
                        0),
                Y = MathHelper.Clamp(
                        ScrollOffsetInVixels.Y + scrollDeltaInVixels.Y,
                        -Math.Max(0, ScrollableSizeInVixels.Y - HeightInVixels),
                        0)
            };
        }

        /// <summary>
        /// Positions are in this control's local content coordinates. An empty list means the touch
        /// has ended and clears any drag flag.
        /// </summary>
        public virtual void HandleTouch(GameTime gameTime, List<Vector2> positionsInVixels)
        {
            if (positionsInVixels.Count == 0)
            {
                ScrollDragInProgress = false;
            }

            // While dragging, the touch is treated as released, so buttons under the finger do not
            // show as pressed during a scroll.
            if (ScrollDragInProgress)
            {
                positionsInVixels = new List<Vector2>();
            }

            if (positionsInVixels.Count == 0)
            {
                // Repeated empty calls after the first return early, so children are told of a
                // release only once.
                if (_lastTouchWasNoPoints) return;
                _lastTouchWasNoPoints = true;
            }
            else
            {
                _lastTouchWasNoPoints = false;
            }

            _touchInProcess = positionsInVixels.Count > 0;

            // On release, every visible child gets the empty list so its own pressed state and
            // drag flag are cleared.
            if (!_touchInProcess)
            {
                foreach (Control child in _children.GetSafeEnumerator())
                {
                    if (child.IsVisible)
                    {
                        child.HandleTouch(gameTime, positionsInVixels);
                    }
                }
                return;
            }

            foreach (Control child in _children.GetSafeEnumerator())
            {
                if (child.IsVisible)
                {
                    Control childControl = child;
                    // Each point is moved into the child's content coordinates by subtracting its
                    // position and scroll offset, then filtered by its bounds. A child outside
                    // every point still gets a call, with an empty list, which clears its pressed
                    // state.
                    child.HandleTouch(gameTime, positionsInVixels
                        .Select(p => p - childControl.RelativePositionInVixels - childControl.ScrollOffsetInVixels)
                        .Where(childControl.PointIsInBounds)
                        .ToList());
                }
            }
        }

        /// <summary>
        /// Only enabled axes take the flick velocity, converted from per second to per millisecond,
        /// so 800 becomes 0.8. The other axis keeps its current velocity.
        /// </summary>
        public void HandleFlick(GameTime gameTime, Vector2 posInVixels,
            Vector2 flickVelocityInVixelsPerSecond)
        {
            if (IsHorizontalScrollEnabled)
            {
                _scrollVelocityInVixels = new Vector2(flickVelocityInVixelsPerSecond.X / 1000.0f, _scrollVelocityInVixels.Y);
            }

            if (IsVerticalScrollEnabled)
            {
                _scrollVelocityInVixels = new Vector2(_scrollVelocityInVixels.X, flickVelocityInVixelsPerSecond.Y / 1000.0f);
            }

            // A control that starts drifting keeps the flick; otherwise the flick goes to each
            // visible child containing the point.
            if (!IsScrolling)
            {
                foreach (Control child in _children.GetSafeEnumerator())
                {
                    if (child.IsVisible)
                    {
                        Control childControl = child;
                        Vector2 childPositionInVixels = posInVixels - childControl.RelativePositionInVixels - childControl.ScrollOffsetInVixels;
                        if (childControl.PointIsInBounds(childPositionInVixels))
                        {
                            childControl.HandleFlick(gameTime, childPositionInVixels, flickVelocityInVixelsPerSecond);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The point is in this control's content coordinates. On a scrolling axis the limit is the
        /// scrollable size, and with ClipChildren also the visible window. For example, a Y offset
        /// of -100 and a height of 200 accept y from 100 to 300.
        /// </summary>
        public bool PointIsInBounds(Vector2 point)
        {
            if (point.X < 0 || point.Y < 0) return false;

            if (IsHorizontalScrollEnabled)
            {
                if (ClipChildren && point.X < -ScrollOffsetInVixels.X) return false;
                if (ClipChildren && point.X > -ScrollOffsetInVixels.X + WidthInVixels) return false;
                if (point.X > ScrollableSizeInVixels.X) return false;
            }
            else
            {
                if (point.X > WidthInVixels) return false;
            }

            if (IsVerticalScrollEnabled)
            {
                if (ClipChildren && point.Y < -ScrollOffsetInVixels.Y) return false;
                if (ClipChildren && point.Y > -ScrollOffsetInVixels.Y + HeightInVixels) return false;
                if (point.Y > ScrollableSizeInVixels.Y) return false;
            }
            else
            {
                if (point.Y > HeightInVixels) return false;
            }

            return true;
        }

        /// <summary>
        /// The position is in pixels relative to this control's content origin. Disabled controls
        /// and active scroll drags consume nothing, and their children are not asked either.
        /// </summary>
        public virtual bool HandleTap(GameTime gameTime, Vector2 posInPixels, bool isDoubleTap)
        {
            if (!IsEnabled || ScrollDragInProgress) return false;

            Vector2 posInVixels = ResolutionProvider.PixelToVixel(posInPixels);

            bool eventHandled = false;
            var innerChildren = Children.Where(c => c.IsVisible).ToList();

            // Reversing visits the last-drawn, topmost child first; the first child to return true
            // stops the search.
            innerChildren.Reverse();
            foreach (Control child in innerChildren)
            {
                Vector2 childScrolledPositionInVixels = 
                    child.RelativePositionInVixels + child.ScrollOffsetInVixels;

                if (child.PointIsInBounds(posInVixels - childScrolledPositionInVixels))
                {
                    eventHandled = child.HandleTap(gameTime, posInPixels - ResolutionProvider.VixelToPixel(childScrolledPositionInVixels), isDoubleTap);
                    if (eventHandled) break;
                }
            }
            // Only when no child handled the tap does this control raise its own double-click or
            // click event.
            if (!eventHandled)
            {
                eventHandled = isDoubleTap ? OnDoubleClick(this, new TimedEventArgs{GameTime = gameTime}) : OnClick(this, new TimedEventArgs{GameTime= gameTime});
            }
            return eventHandled;
        }

        /// <summary>
        /// Children are offered the drag only while this control is not moving under its own
        /// velocity. Every visible child whose rectangle holds the point receives it, not just the
        /// topmost, and the test uses this control's scroll offset.
        /// </summary>
        public virtual void HandleFreeDrag(GameTime gameTime, Vector2 posInPixels, Vector2 deltaInPixels)
        {
            if (!IsScrolling)
            {
                Vector2 posInVixels = ResolutionProvider.PixelToVixel(posInPixels);

                var innerChildren = Children.Where(c => c.IsVisible).ToList();
                foreach (Control child in innerChildren)
                {
                    var scrolledLocation = child.RelativePositionInVixels + ScrollOffsetInVixels;
                    if (posInVixels.X >= scrolledLocation.X && posInVixels.X <= scrolledLocation.X + child.WidthInVixels
                        && posInVixels.Y >= scrolledLocation.Y && posInVixels.Y <= scrolledLocation.Y + child.HeightInVixels)
                    {
                        child.HandleFreeDrag(gameTime, posInPixels - ResolutionProvider.VixelToPixel(scrolledLocation),
                            deltaInPixels);
                    }
                }
            }

            if (IsHorizontalScrollEnabled)
            {
                float deltaInVixels = ResolutionProvider.PixelToVixel(deltaInPixels.X);
                ApplyHorizontalScroll(deltaInVixels);
                // The velocity comes from this frame's delta divided by elapsed milliseconds, so
                // releasing mid-drag leaves a velocity for Update to drift with.
                _scrollVelocityInVixels = new Vector2((float)(deltaInVixels / gameTime.ElapsedGameTime.TotalMilliseconds), _scrollVelocityInVixels.Y);
                ScrollDragInProgress = true;
            }

            if (IsVerticalScrollEnabled)
            {
                float deltaInVixels = ResolutionProvider.PixelToVixel(deltaInPixels.Y);
                ApplyVerticalScroll(deltaInVixels);
                _scrollVelocityInVixels = new Vector2(_scrollVelocityInVixels.X, (float)(deltaInVixels / gameTime.ElapsedGameTime.TotalMilliseconds));
                ScrollDragInProgress = true;
            }
        }
        
        /// <summary>
        /// Yields the start control first and then its descendants depth first. Each level is
        /// copied with ToArray before recursing, so changes to a child list during enumeration do
        /// not affect that level's walk.
        /// </summary>
        public static IEnumerable<Control> GetChildrenRecursively(Control startingObject)
        {
            yield return startingObject;
            if (startingObject.Children != null)
            {
                foreach (Control innerObject in startingObject.Children.ToArray())
                {
                    foreach (Control recursiveInner in GetChildrenRecursively(innerObject))
                    {
                        yield return recursiveInner;
                    }
                }
            }
        }

        public virtual void HandleMouseEnter()
        {
            _isMouseHover = true;
        }

        public virtual void HandleMouseExit()
        {
            _isMouseHover = false;
        }

        /// <summary>
        /// While drifting, children are not told the drag ended; their flags are cleared later by
        /// an empty touch list in HandleTouch.
        /// </summary>
        public virtual void HandleDragComplete(GameTime gameTime)
        {
            ScrollDragInProgress = false;
            if (!IsScrolling)
            {
                var innerChildren = Children.Where(c => c.IsVisible).ToList();
                foreach (Control child in innerChildren)
                {
                    child.HandleDragComplete(gameTime);
                }
            }
        }

        /// <summary>
        /// Keys go to every child, visible or not, over a copied list.
        /// </summary>
        public virtual void HandleKeyDown(Keys keys, GameTime gameTime)
        {
            foreach (Control child in Children.ToList())
            {
                child.HandleKeyDown(keys, gameTime);
            }
        }

        /// <summary>
        /// A control that can scroll vertically and has overflow consumes the wheel value as a
        /// vixel delta, and its children get nothing. For example, content 800 in a 300 view at
        /// -100 with +120 gives 20, clamped to 0.
        /// </summary>
        public virtual void HandleScrollWheel(int scrollWheelValue, GameTime gameTime)
        {
            if (IsVerticalScrollEnabled &&
                ScrollableSizeInVixels.Y > HeightInVixels)
            {
                ScrollOffsetInVixels = new Vector2(
                    ScrollOffsetInVixels.X,
                    MathHelper.Clamp(
                        ScrollOffsetInVixels.Y + scrollWheelValue,
                        -(ScrollableSizeInVixels.Y - HeightInVixels),
                        0));
                return;
            }

            foreach (Control child in Children)
            {
                child.HandleScrollWheel(scrollWheelValue, gameTime);
            }
        }

        private Vector2 _scrollOffsetInVixels;

        /// <summary>
        /// Same clamp as ScrollBy, for one axis only; Math.Max keeps the lower bound at 0 when
        /// content is shorter than the view.
        /// </summary>
        private void ApplyVerticalScroll(float deltaInVixels)
        {
            float newOffset = MathHelper.Clamp(
                ScrollOffsetInVixels.Y + deltaInVixels,
                -Math.Max(0, ScrollableSizeInVixels.Y - HeightInVixels),
                0);
            ScrollOffsetInVixels = new Vector2(ScrollOffsetInVixels.X, newOffset);
        }

        private void ApplyHorizontalScroll(float deltaInVixels)
        {
            float newOffset = MathHelper.Clamp(
                ScrollOffsetInVixels.X + deltaInVixels,
                -Math.Max(0, ScrollableSizeInVixels.X - WidthInVixels),
                0);
            ScrollOffsetInVixels = new Vector2(newOffset, ScrollOffsetInVixels.Y);
        }

        /// <summary>
        /// The lists are created on first use, so controls without effects skip effect work in
        /// Update and DrawSelf.
        /// </summary>
        public void AttachParticleEffect(ParticleEffectAnimation particleEffectAnimation, bool isAboveControl)
        {
            if (isAboveControl)
            {
                if (_aboveEffects == null)
                {
                    _aboveEffects = new ModifiableList<ParticleEffectAnimation>();
                }
                _aboveEffects.Add(particleEffectAnimation);
            }
            else
            {
                if (_belowEffects == null)
                {
                    _belowEffects = new ModifiableList<ParticleEffectAnimation>();
                }
                _belowEffects.Add(particleEffectAnimation);
            }
        }

        private Vector2 _relativePositionInVixels;
        private Vector2 _absolutePositionInPixels;
        private Tooltip _tooltip;
    }
}
