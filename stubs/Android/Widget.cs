// Stands in for Xamarin.Android's Android.Widget: RelativeLayout and EditText. Only the members the app
// calls. The EditText takes what the user types on the desktop keyboard (see AndroidGameActivity).
using System;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }
        }
    }

    public class EditText : View
    {
        private string _text = string.Empty;

        public EditText(Context context) : base(context)
        {
        }

        /// <summary>
        /// Raised on every change, whether typed or set, as Android's TextChanged is.
        /// </summary>
        public event EventHandler TextChanged;

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value ?? string.Empty;
                if (TextChanged != null)
                {
                    TextChanged(this, EventArgs.Empty);
                }
            }
        }

        public InputTypes InputType { get; set; }

        public void SetWidth(int pixels)
        {
            Width = pixels;
        }

        public void SetHeight(int pixels)
        {
            Height = pixels;
        }

        public void SetTextSize(ComplexUnitType unit, float size)
        {
        }

        /// <summary>
        /// A character typed on the desktop keyboard while this box has focus: taken only while it
        /// is visible. Backspace deletes the last character; other control keys are ignored.
        /// </summary>
        internal void OnTextInput(char character)
        {
            if (Visibility != ViewStates.Visible)
            {
                return;
            }

            if (character == '\b')
            {
                if (_text.Length > 0)
                {
                    Text = _text.Substring(0, _text.Length - 1);
                }
            }
            else if (!char.IsControl(character))
            {
                Text = _text + character;
            }
        }
    }
}
