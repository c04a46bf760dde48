/*
 * Hosts a flat list of top-level controls on a game screen, routes keyboard, scroll-wheel,
 * gesture, touch and mouse-hover input to them, draws them in one device-scaled sprite batch, and
 * updates queued animations and particle effects each frame. Controls join and leave through
 * InternalAddChild and InternalRemoveChild. Input positions arrive in device pixels and are
 * divided by DeviceScale into asset pixels, the same space VixelToPixel produces, before
 * hit-testing against control bounds. A control that calls CaptureDrag receives every free-drag
 * sample until the next DragComplete, which notifies it and releases it.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using MelneLor.Animations;
using MelneLor.GameStateManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Tanks2Engine.Utilities;

namespace MelneLor.Controls
{
	public class ControlBasedScreen : GameScreen 
	{
		/// <summary>
		/// Top-level controls in insertion order; Update and Draw walk it through
		/// GetSafeEnumerator, while input handling iterates ToList snapshots before calling any
		/// handler.
		/// </summary>
		readonly ModifiableList<Control> _controls;
		/// <summary>
		/// While non-null, FreeDrag samples go to this control with no hit test, and the next
		/// DragComplete goes to it and then clears it.
		/// </summary>
		Control _captureControl;

		public ControlBasedScreen()
		{
			// OR-ing keeps any gestures the base screen already enabled and adds Tap and
			// DragComplete.
			EnabledGestures |= GestureType.Tap | GestureType.DragComplete;
			_controls = new ModifiableList<Control>();
		}

		public IReadOnlyCollection<Control> Controls { get { return _controls; } }

		public void InternalAddChild(Control control)
		{
			_controls.Add(control);
		}

		public void InternalRemoveChild(Control control)
		{
			_controls.Remove(control);
		}

        public override void Unload()
        {
            base.Unload();
            // Iterates a copy, so the loop is unaffected if removing a control changes the live
            // list.
            foreach (var control in Controls.ToList()) control.RemoveFromVisualTree();
        }

		/// <summary>
		/// Passing null drops the capture, and drags fall back to hit-testing every control.
		/// </summary>
		public void CaptureDrag(Control captureControl)
		{
			_captureControl = captureControl;
		}

	    readonly ModifiableList<ParticleEffectAnimation> _effects = new ModifiableList<ParticleEffectAnimation>();
	    readonly ModifiableList<Animation> _animations = new ModifiableList<Animation>();
        /// <summary>
        /// Shared empty list handed to controls on frames with no touches, so those frames allocate
        /// no list.
        /// </summary>
        readonly List<Vector2> _emptyList = new List<Vector2>(); 
		public override void HandleInput(GameTime gameTime, InputState input) {
			base.HandleInput(gameTime, input);
			// A key counts once, on the frame it appears in the current pressed set but not in the
			// last one.
			foreach (Keys key in input.CurrentKeyboardState.GetPressedKeys()) {
				if (!input.LastKeyboardState.GetPressedKeys().Contains(key)) {
					foreach (Control control in Controls.ToList()) {
					    // Escape returns from the whole method, so later keys, scroll, gestures
					    // and touches are skipped this frame and no control gets HandleKeyDown for
					    // Escape.
					    if (key == Keys.Escape)
					    {
					        // Back not taken by any screen (the root menu) ends the game, as the
					        // Android back key does.
					        if (!HandleBack(false))
					        {
					            ScreenManager.Game.Exit();
					        }
					        return;
					    }
						control.HandleKeyDown(key, gameTime);
					}
				}
			}

			// The wheel value is cumulative, so the frame's movement is the difference: 240 last
			// frame and 360 now gives 120, passed unchanged to every control.
			int scroll = input.CurrentMouseState.ScrollWheelValue -
			             input.LastMouseState.ScrollWheelValue;
			if (scroll != 0) {
				foreach (Control control in Controls.ToList()) {
					control.HandleScrollWheel(scroll, gameTime);
				}
			}

		    // A flick is only recorded here and forwarded after the gesture loop; with several
		    // flicks in one frame the last one's delta wins.
		    Vector2 delta = new Vector2();
            bool isFlick = false;
		    foreach (var sample in input.Gestures)
		    {
		        // Converts device pixels to asset pixels: with DeviceScale 0.5, a touch at (100,
		        // 50) becomes (200, 100).
		        Vector2 touchPos = sample.Position / ResolutionProvider.DeviceScale;
		        Vector2 touchDelta = sample.Delta / ResolutionProvider.DeviceScale;
		        if (sample.GestureType == GestureType.Tap || (int) sample.GestureType == 256 /*Right Click*/)
		        {
		            // Every visible, enabled control whose rectangle contains the point gets the
		            // tap, not only the topmost; edges are inclusive.
		            foreach (Control control in Controls.Where(c => c.IsVisible && c.IsEnabled).ToList())
		            {
		                Vector2 vixelPos = ResolutionProvider.VixelToPixel(control.RelativePositionInVixels);

		                if (touchPos.X >= vixelPos.X && touchPos.X <= vixelPos.X + ResolutionProvider.VixelToPixel(control.WidthInVixels) &&
		                    touchPos.Y >= vixelPos.Y && touchPos.Y <= vixelPos.Y + ResolutionProvider.VixelToPixel(control.HeightInVixels))
                        {
                            // The position passed is relative to the control's top-left and
                            // shifted by its scroll offset: control at (100, 200), no scroll,
                            // touch at (130, 250) gives (30, 50).
                            control.HandleTap(gameTime, touchPos - vixelPos - control.ResolutionProvider.VixelToPixel(control.ScrollOffsetInVixels),
                                (int)sample.GestureType == 256);
		                }
		            }
		        } else if (sample.GestureType == GestureType.FreeDrag)
		        {
                    if (_captureControl != null)
                    {
                        // The captured control gets the position relative to its absolute
                        // position, even when the finger is outside it.
                        _captureControl.HandleFreeDrag(gameTime, touchPos - _captureControl.AbsolutePositionInPixels, touchDelta);
                    }
                    else
                    {
                        foreach (Control control in Controls.Where(c => c.IsVisible && c.IsEnabled).ToList())
                        {
                            Vector2 vixelPos = ResolutionProvider.VixelToPixel(control.RelativePositionInVixels);

                            if (touchPos.X >= vixelPos.X && touchPos.X <= vixelPos.X + ResolutionProvider.VixelToPixel(control.WidthInVixels) &&
                                touchPos.Y >= vixelPos.Y && touchPos.Y <= vixelPos.Y + ResolutionProvider.VixelToPixel(control.HeightInVixels))
                            {
                                // Unlike taps, drag positions are not adjusted for scroll offset.
                                control.HandleFreeDrag(gameTime, touchPos - vixelPos, touchDelta);
                            }
                        }
                    }
		        } else if (sample.GestureType == GestureType.DragComplete)
		        {
		            if (_captureControl != null)
		            {
		                _captureControl.HandleDragComplete(gameTime);
		                _captureControl = null;
		            }
		            else
		            {
		                // With no capture, every visible, enabled control is told the drag ended,
		                // without a hit test.
		                foreach (Control control in Controls.Where(c => c.IsVisible && c.IsEnabled).ToList())
		                {
		                    control.HandleDragComplete(gameTime);
		                }
		            }
		        }
                else if (sample.GestureType == GestureType.Flick)
                {
		            isFlick = true;
                    delta = ResolutionProvider.PixelToVixel(touchDelta);
                }
		    }

		    IList<Vector2> touches = _emptyList;
		    if (input.TouchState.Count > 0)
		    {
		        // Touch points in asset pixels; each control later receives them converted to
		        // vixels relative to its own origin and scroll offset.
		        touches = input.TouchState.Select(t => t.Position / ResolutionProvider.DeviceScale).ToList();
		    }
			foreach (Control control in _controls.GetSafeEnumerator()) {
				if (control.IsVisible && control.IsEnabled) {
					var touchedControl = control;
					var translatedTouches = touches.Select(p => ResolutionProvider.PixelToVixel(p) - touchedControl.RelativePositionInVixels - touchedControl.ScrollOffsetInVixels).ToList();
					// Called every frame for each visible, enabled control, with an empty list
					// when nothing touches the screen.
					control.HandleTouch(gameTime, translatedTouches);
                    // A flick is forwarded only with exactly one touch point, passing that point
                    // in asset pixels and the flick delta in vixels.
                    if (translatedTouches.Count == 1)
                    {
                        if (isFlick)
                        {
                            control.HandleFlick(gameTime, touches[0], delta);
                        }
                    }
					// Hover tracking for button descendants compares the current and previous
					// mouse positions against the child's current bounds.
					IEnumerable<Control> children = Control.GetChildrenRecursively(control);
				    foreach (var child in children)
				    {
				        if (!child.IsButton) continue;
				        var currentTouch = input.CurrentMouseState.Position.ToVector2() / ResolutionProvider.DeviceScale;
				        var lastTouch = input.LastMouseState.Position.ToVector2() / ResolutionProvider.DeviceScale;
				        var childPos = child.AbsolutePositionInPixels;
				        bool isTouching = currentTouch.X >= childPos.X && currentTouch.X <= childPos.X + ResolutionProvider.VixelToPixel(child.WidthInVixels) &&
                                      currentTouch.Y >= childPos.Y && currentTouch.Y <= childPos.Y + ResolutionProvider.VixelToPixel(child.HeightInVixels);
				        bool lastTouched = lastTouch.X >= childPos.X && lastTouch.X <= childPos.X + ResolutionProvider.VixelToPixel(child.WidthInVixels) &&
                                     lastTouch.Y >= childPos.Y && lastTouch.Y <= childPos.Y + ResolutionProvider.VixelToPixel(child.HeightInVixels);
				        // Was inside and now outside raises exit; was outside and now inside
				        // raises enter; staying inside or outside raises nothing.
				        if (lastTouched && !isTouching)
				        {
				            child.HandleMouseExit();
				        } else if(!lastTouched)
				        {
				            if (isTouching)
				            {
				                child.HandleMouseEnter();
				            }
				        }
				    }
				}
			}

		}

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            SpriteBatch batch = ScreenManager.SpriteBatch;
            // Sets the scissor to the whole device before drawing, so a clip rectangle set by
            // earlier drawing does not apply here.
            batch.GraphicsDevice.ScissorRectangle = ResolutionProvider.DeviceRectangle;
            // One deferred batch draws in call order, so later controls cover earlier ones and
            // effects cover all controls; the matrix scales asset-pixel coordinates to the device.
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, ScreenManager.Instance.RasterizerState, null, ResolutionProvider.DeviceScaleMatrix);
            // The finally block ends the batch even if a draw throws, so it is not left begun for
            // the next frame.
            try
            {
                foreach (var control in _controls.GetSafeEnumerator())
                {
                    if (control.IsVisible)
                        control.DrawSelf(gameTime);
                }

                // Effects are enumerated directly rather than through GetSafeEnumerator.
                foreach (var effect in _effects)
                {
                    effect.Draw(batch);
                }
            }
            finally
            {
                batch.End();
            }
        }

	    /// <summary>
	    /// Added effects update only while the screen is not hidden and are removed once their
	    /// Update returns true.
	    /// </summary>
	    public void AddParticleEffect(ParticleEffectAnimation effect)
	    {
            _effects.Add(effect);
	    }

	    /// <summary>
	    /// Runs a started animation every frame until it completes.
	    /// </summary>
	    public void AddAnimation(Animation animation)
	    {
	        _animations.Add(animation);
	    }

		public override void Update (GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update (gameTime, otherScreenHasFocus, coveredByOtherScreen);
			// Animations run even while the screen is hidden, so chains waiting on them finish;
			// one started by a Complete handler joins the list and runs from the next frame.
			foreach (var animation in _animations.GetSafeEnumerator())
			{
			    // A true result means the animation finished; it is dropped from the list.
			    if (animation.Update(gameTime))
			        _animations.Remove(animation);
			}
			// Particle effects and controls are frozen while the screen is hidden.
			if (ScreenState != ScreenState.Hidden) {	
                if (_effects.Count > 0)
                {
                    foreach (var animation in _effects.GetSafeEnumerator())
                    {
                        bool done;
                        // Effects get a zero offset; removal follows the return value and the done
                        // flag is ignored.
                        if (animation.Update(gameTime, new Vector2(), out done))
                            _effects.Remove(animation);
                    }
                }
				foreach (Control control in _controls.GetSafeEnumerator())
				{
					if (control.IsVisible)
						control.Update(gameTime);
				}

			}
		}
	}
}
