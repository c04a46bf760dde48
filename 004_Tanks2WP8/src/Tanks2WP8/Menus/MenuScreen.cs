using System.Linq;
using MelneLor.Controls;
using MelneLor.Misc;
using Tanks2WP8.Constants;
using Tanks2WP8.GameUI;

namespace Tanks2WP8.Menus
{
	/// <summary>
	/// Popup screen that fills the whole display through a root control sized to the screen.
	/// </summary>
	public class MenuScreen : ControlBasedScreen
	{
		public MenuScreen(MenuBackgroundScreen backgroundScreen)
		{
			IsPopup = true;
			BackgroundScreen = backgroundScreen;
		    RootControl = new Control(this)
		    {
		        WidthInVixels = ResolutionProvider.SizeInVixels.X,
		        HeightInVixels = ResolutionProvider.SizeInVixels.Y
		    };
		}

        public MenuBackgroundScreen BackgroundScreen { get; private set; }

        public Control RootControl { get; private set; }

	    /// <summary>
	    /// Back first closes the top open popover, as on the match screen; other back presses are
	    /// passed to the background screen, which decides what to do.
	    /// </summary>
	    public override bool HandleBack(bool force = false)
		{
		    var popover = Controls.OfType<PopoverControl>().LastOrDefault();
		    if (popover != null && !force)
		    {
		        popover.Close();
		        return true;
		    }

		    return BackgroundScreen.HandleBack(force, true);
		}

	    public virtual void OnLeavingScreen()
		{
		}

		public virtual void OnScreenShown()
		{
		}
	}
}
