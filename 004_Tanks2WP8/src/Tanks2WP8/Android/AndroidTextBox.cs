/*
 * Wraps an Android EditText so game code can place and size a text field in vixel coordinates.
 * Each setter first stores the new value in a field, so the getter reflects it at once, and then
 * posts the view change to the UI thread of Activity1.Instance. The posted lambdas read those
 * fields when they run, not when they were posted. Setting the position rebuilds the layout
 * parameters from whatever width and height are stored at that moment. Typed text flows back into
 * the cached text through the TextChanged handler.
 */
using Android.App;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using MelneLor.Controls;
using Tanks2WP8.Platform;
using Microsoft.Xna.Framework;

namespace Tanks2WP8.Android
{
    public class AndroidTextBox : IPlatformTextBox
    {
        /// <summary>
        /// Width in vixels as last set. It starts at zero and feeds both the width setter and the
        /// position setter's layout parameters.
        /// </summary>
        private int _width;

        /// <summary>
        /// Height in vixels as last set. It starts at zero and sets the box height, the font size
        /// and the position setter's layout height.
        /// </summary>
        private int _height;

        private readonly RelativeLayout _layout;
        private readonly ResolutionProvider _resolutionProvider;
        /// <summary>
        /// Starts true, but the view itself begins invisible. It becomes visible only when a
        /// position is set while this flag is true, or when IsVisible is assigned.
        /// </summary>
        private bool _isVisible;
        private Vector2 _position;

        private EditText _editText;
        /// <summary>
        /// Cached copy of the field's text, so the getter does not touch the view. Both the Text
        /// setter and every TextChanged event update it.
        /// </summary>
        private string _text;

        public AndroidTextBox(RelativeLayout parent, ResolutionProvider resolutionProvider, bool isEmail)
        {
            _layout = parent;
            _resolutionProvider = resolutionProvider;
            _isVisible = true;

            ((Activity)Activity1.Instance).RunOnUiThread(() =>
                {
                    _editText = new EditText(Activity1.Instance);
                    _editText.TextChanged += (sender, e) => _text = _editText.Text;
                    // Stays hidden until the position setter has placed it.
                    _editText.Visibility = ViewStates.Invisible;

                    if (isEmail)
                    {
                        _editText.InputType = InputTypes.TextVariationEmailAddress;
                    }

                    _layout.AddView(_editText);
                });
        }

        public void RemoveFromVisualTree()
        {
            ((Activity) Activity1.Instance).RunOnUiThread(() =>
                {
                    // Closes the soft keyboard that the position setter opens. It uses the view's
                    // window token while the view is still attached, and only then removes the
                    // view.
                    var imm = (InputMethodManager)((Context)Activity1.Instance).GetSystemService(Context.InputMethodService);
                    imm.HideSoftInputFromWindow(_editText.WindowToken, HideSoftInputFlags.NotAlways);
                    _layout.RemoveView(_editText);
                });
        }

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                // Skipping an unchanged value avoids a needless UI post. When the post does run,
                // the TextChanged event it raises writes the same value back into the cache.
                if (value != _text)
                {
                    _text = value;
                    ((Activity)Activity1.Instance).RunOnUiThread(() => _editText.Text = _text);
                    
                }
            }
        }

        public int WidthInVixels
        {
            get
            {
                return _width;
            }
            set
            {
                if (value != _width)
                {
                    _width = value;

                    ((Activity) Activity1.Instance).RunOnUiThread(() =>
                        {
                            // Converts vixels to pixels with the ratio of layout size to virtual
                            // size and adds 40 vixels of padding. At 0.5 pixels per vixel, a width
                            // of 300 gives (300 + 40) * 0.5 = 170 pixels.
                            _editText.SetWidth((int)((_layout.Width / _resolutionProvider.SizeInVixels.X) * (_width + 40)));
                        });
                }
            }
        }



        public int HeightInVixels
        {
            get
            {
                return _height;
            }
            set
            {
                if (value != _height)
                {
                    _height = value;
                    ((Activity) Activity1.Instance).RunOnUiThread(() =>
                        {
                            // The height gets the same 40-vixel padding, while the font size is 50
                            // vixels less than the height. At 0.5 pixels per vixel, a height of
                            // 100 gives a 70-pixel box with 25-pixel text.
                            _editText.SetHeight((int)((_layout.Height / _resolutionProvider.SizeInVixels.Y) * (_height + 40)));
                            _editText.SetTextSize(ComplexUnitType.Px, (_layout.Height/_resolutionProvider.SizeInVixels.Y)*(_height - 50));
                        });
                }
            }
        }

        public Vector2 PositionInVixels
        {
            get
            {
                return _position;
            }
            set
            {
                if (value != _position)
                {
                    _position = value;
                    ((Activity) Activity1.Instance).RunOnUiThread(() =>
                        {
                            // Replaces the layout parameters entirely, using the stored size with
                            // the same padding. The margins are shifted 17 vixels left and 14 up,
                            // so at 0.5 pixels per vixel a position of (100, 50) lands at (41, 18)
                            // pixels after the int casts truncate.
                            var ep = new RelativeLayout.LayoutParams(
                            (int) ((_layout.Width/_resolutionProvider.SizeInVixels.X)*(_width + 40)),
                            (int) ((_layout.Height/_resolutionProvider.SizeInVixels.Y)*(_height + 40)));
                            ep.LeftMargin = (int)(_layout.Width / _resolutionProvider.SizeInVixels.X * (value.X - 17));
                            ep.TopMargin = (int)(_layout.Height / _resolutionProvider.SizeInVixels.Y * (value.Y - 14));

                            _editText.LayoutParameters = ep;

                            _layout.ForceLayout();

                            if (_isVisible)
                            {
                                _editText.Visibility = ViewStates.Visible;    
                            }

                            // Every position change focuses the field and toggles the soft
                            // keyboard, so moving the box also opens or closes the keyboard.
                            _editText.RequestFocus();
                            var imm = (InputMethodManager) ((Context) Activity1.Instance).GetSystemService(Context.InputMethodService);
                            imm.ToggleSoftInputFromWindow(_editText.WindowToken, ShowSoftInputFlags.Implicit, HideSoftInputFlags.NotAlways);
                        });
                }
            }
        }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                // Unlike the other setters, this one posts even when the value has not changed.
                _isVisible = value;

                ((Activity) Activity1.Instance).RunOnUiThread(() => _editText.Visibility = !_isVisible ? ViewStates.Invisible : ViewStates.Visible);
            }
        }
    }
}
