// Stands in for Xamarin.Android's Android.Views (View, ViewGroup, Window) and Android.Views.InputMethods
// (InputMethodManager). Only the members the app calls.
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4
    }

    /// <summary>
    /// Nothing is drawn: the game draws itself, and views only keep what is set on them.
    /// </summary>
    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; private set; }

        public ViewStates Visibility { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        /// <summary>
        /// There is no window manager here to hand out tokens.
        /// </summary>
        public IBinder WindowToken
        {
            get { return null; }
        }

        public int Width { get; internal set; }

        public int Height { get; internal set; }

        public bool RequestFocus()
        {
            ((Activity)Context).CurrentFocus = this;
            return true;
        }

        public void RequestLayout()
        {
        }

        public void ForceLayout()
        {
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }

        /// <summary>
        /// A null child (the game's view, which DesktopGL does not register) is ignored.
        /// </summary>
        public void AddView(View child)
        {
        }

        /// <summary>
        /// A removed view loses focus, as on Android.
        /// </summary>
        public void RemoveView(View view)
        {
            var activity = (Activity)Context;
            if (activity.CurrentFocus == view)
            {
                activity.CurrentFocus = null;
            }
        }

        public class LayoutParams
        {
            public LayoutParams(int width, int height)
            {
            }
        }
    }

    /// <summary>
    /// The window's look is MonoGame's here (Tanks2Game asks for full screen), so flags and
    /// features change nothing.
    /// </summary>
    public class Window
    {
        public void AddFlags(WindowManagerFlags flags)
        {
        }

        public bool RequestFeature(WindowFeatures featureId)
        {
            return true;
        }
    }

    [Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 1024
    }

    public enum WindowFeatures
    {
        NoTitle = 1
    }
}

namespace Android.Views.InputMethods
{
    /// <summary>
    /// The desktop keyboard is always there: there is no soft keyboard to show or hide.
    /// </summary>
    public class InputMethodManager
    {
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            return false;
        }

        public void ToggleSoftInputFromWindow(IBinder windowToken, ShowSoftInputFlags showFlags, HideSoftInputFlags hideFlags)
        {
        }
    }

    [Flags]
    public enum HideSoftInputFlags
    {
        NotAlways = 2
    }

    [Flags]
    public enum ShowSoftInputFlags
    {
        Implicit = 1
    }
}
