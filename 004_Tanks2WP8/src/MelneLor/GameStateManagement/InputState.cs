using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace MelneLor.GameStateManagement
{
    /// <summary>
    /// Keyboard, mouse, touch and gesture input of the current frame. Where the platform fills no
    /// touch panel (desktop), TouchPanel.EnableMouseTouchPoint and EnableMouseGestures make the
    /// mouse stand in for a finger: the held left button is one touch point, a release without
    /// movement is a Tap, a right click is DoubleTap (the "Right Click" of ControlBasedScreen), a
    /// drag gives FreeDrag and then DragComplete, and a fast release a Flick. Only gestures in
    /// TouchPanel.EnabledGestures are raised, as on a device. Positions are back-buffer pixels.
    /// </summary>
    public class InputState
    {
        private const int MouseTouchId = 1;
        /// <summary>
        /// Distance in pixels the pointer may move while pressed and still give a tap.
        /// </summary>
        private const float DragThreshold = 8;
        /// <summary>
        /// Release speed in pixels per second above which a drag ends in a flick.
        /// </summary>
        private const float FlickSpeed = 1000;

        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private TimeSpan _lastTime;
        private Vector2 _pressPosition;
        private Vector2 _dragFrom;
        private Vector2 _velocity;
        private bool _isDragging;

        public InputState()
        {
            Gestures = new List<GestureSample>();
        }

        public KeyboardState CurrentKeyboardState { get; private set; }
        public KeyboardState LastKeyboardState { get; private set; }

        public MouseState CurrentMouseState { get; private set; }
        public MouseState LastMouseState { get; private set; }

        public TouchCollection TouchState { get; private set; }

        public List<GestureSample> Gestures { get; private set; }

        public void Update()
        {
            Update(Keyboard.GetState(), ToBackBuffer(Mouse.GetState()), _clock.Elapsed);
        }

        internal void Update(KeyboardState keyboard, MouseState mouse, TimeSpan time)
        {
            LastKeyboardState = CurrentKeyboardState;
            LastMouseState = CurrentMouseState;
            CurrentKeyboardState = keyboard;
            CurrentMouseState = mouse;

            var touches = new List<TouchLocation>(TouchPanel.GetState());
            Gestures.Clear();
            while (TouchPanel.IsGestureAvailable)
            {
                Gestures.Add(TouchPanel.ReadGesture());
            }

            AddMouseInput(touches, time);
            TouchState = new TouchCollection(touches.ToArray());
            _lastTime = time;
        }

        private void AddMouseInput(List<TouchLocation> touches, TimeSpan time)
        {
            Vector2 position = CurrentMouseState.Position.ToVector2();
            bool isDown = CurrentMouseState.LeftButton == ButtonState.Pressed;
            bool wasDown = LastMouseState.LeftButton == ButtonState.Pressed;
            Vector2 moved = position - LastMouseState.Position.ToVector2();
            double seconds = (time - _lastTime).TotalSeconds;

            if (isDown && !wasDown)
            {
                _pressPosition = _dragFrom = position;
                _velocity = Vector2.Zero;
                _isDragging = false;
                AddTouch(touches, TouchLocationState.Pressed, position);
            }
            else if (isDown)
            {
                AddTouch(touches, TouchLocationState.Moved, position);
                if (seconds > 0)
                    _velocity = moved / (float)seconds;

                if (!_isDragging && Vector2.Distance(position, _pressPosition) > DragThreshold)
                    _isDragging = true;

                // The first drag delta starts from the press, so no movement is lost to the
                // threshold.
                if (_isDragging && position != _dragFrom)
                {
                    AddGesture(GestureType.FreeDrag, time, position, position - _dragFrom);
                    _dragFrom = position;
                }
            }
            else if (wasDown)
            {
                AddTouch(touches, TouchLocationState.Released, position);
                // A release frame without movement keeps the speed of the frame before it.
                if (moved != Vector2.Zero && seconds > 0)
                    _velocity = moved / (float)seconds;

                if (_isDragging)
                {
                    if (_velocity.Length() > FlickSpeed)
                        AddGesture(GestureType.Flick, time, Vector2.Zero, _velocity);
                    AddGesture(GestureType.DragComplete, time, Vector2.Zero, Vector2.Zero);
                }
                else
                {
                    AddGesture(GestureType.Tap, time, position, Vector2.Zero);
                }
                _isDragging = false;
            }

            if (CurrentMouseState.RightButton == ButtonState.Pressed && LastMouseState.RightButton == ButtonState.Released)
                AddGesture(GestureType.DoubleTap, time, position, Vector2.Zero);
        }

        private static void AddTouch(List<TouchLocation> touches, TouchLocationState state, Vector2 position)
        {
            if (TouchPanel.EnableMouseTouchPoint)
                touches.Add(new TouchLocation(MouseTouchId, state, position));
        }

        private void AddGesture(GestureType type, TimeSpan time, Vector2 position, Vector2 delta)
        {
            if (TouchPanel.EnableMouseGestures && (TouchPanel.EnabledGestures & type) != 0)
                Gestures.Add(new GestureSample(type, time, position, Vector2.Zero, delta, Vector2.Zero));
        }

        /// <summary>
        /// The mouse reports window pixels; a window drawn at another size than the back buffer
        /// (scaled or high-DPI) is mapped back to back-buffer pixels.
        /// </summary>
        private static MouseState ToBackBuffer(MouseState mouse)
        {
            Game game = ScreenManager.Instance.Game;
            Rectangle window = game.Window.ClientBounds;
            PresentationParameters backBuffer = game.GraphicsDevice.PresentationParameters;
            if (window.Width == 0 || window.Height == 0)
                return mouse;

            return new MouseState(
                mouse.X * backBuffer.BackBufferWidth / window.Width,
                mouse.Y * backBuffer.BackBufferHeight / window.Height,
                mouse.ScrollWheelValue, mouse.LeftButton, mouse.MiddleButton, mouse.RightButton,
                mouse.XButton1, mouse.XButton2, mouse.HorizontalScrollWheelValue);
        }
    }
}
