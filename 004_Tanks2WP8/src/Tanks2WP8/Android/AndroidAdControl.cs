/*
 * Shows a smart-banner ad inside an Android RelativeLayout and serves as the game's platform ad
 * control. Every view change is posted to the UI thread of Activity1.Instance, so the AdView field
 * is set only once the constructor's posted work runs. Posts made from one thread run in the order
 * they were made. The control is also its own AdListener, so a finished load causes a relayout.
 * RemoveFromVisualTree detaches the view.
 */
using System;
using Android.App;
using Android.Gms.Ads;
using Android.Views;
using Android.Widget;
using Microsoft.Xna.Framework;
using MelneLor.Controls;
using Tanks2WP8.Platform;
using Console = System.Console;

namespace Tanks2WP8.Android
{
    public class AndroidAdControl : AdListener, IPlatformAdControl
    {
        private readonly RelativeLayout _layout;
        private AdView _adView;

        public AndroidAdControl(RelativeLayout parent, ResolutionProvider resolutionProvider)
        {
            _layout = parent;

            ((Activity) Activity1.Instance).RunOnUiThread(() =>
                {
                    _adView = new AdView(Activity1.Instance);
                    _adView.AdUnitId = "ca-app-pub-0000000000000000/0000000000";
                    _adView.AdSize = AdSize.SmartBanner;
                    _layout.AddView(_adView);

                    // The banner spans the full device width and one eighth of its height. Its top
                    // margin is 55/80 of the height, so on an 800-pixel-tall screen the banner is
                    // 100 pixels high, starts at 550 and ends at 650. Multiplying before dividing
                    // keeps the integer fraction 55/80 from truncating to zero.
                    var adParams = new RelativeLayout.LayoutParams(resolutionProvider.DeviceRectangle.Width,
                        resolutionProvider.DeviceRectangle.Height/8);
                    adParams.TopMargin = resolutionProvider.DeviceRectangle.Height*55/80;
                    _adView.LayoutParameters = adParams;
                    _adView.LoadAd(new AdRequest.Builder()
                        .AddTestDevice("TEST_DEVICE_ID_1")
                        .AddTestDevice("TEST_DEVICE_ID_2")
                        .Build());
                    _adView.Visibility = ViewStates.Visible;
                    _adView.AdListener = this;
                });

            
        }

        /// <summary>
        /// The ad library calls this once a banner has loaded. The relayout is posted to the UI
        /// thread because the layout can only be touched there.
        /// </summary>
        public override void OnAdLoaded()
        {
            base.OnAdLoaded();
            ((Activity) Activity1.Instance).RunOnUiThread(() => _layout.RequestLayout());
        }

        public void RemoveFromVisualTree()
        {
            ((Activity) Activity1.Instance).RunOnUiThread(() => _layout.RemoveView(_adView));
        }
    }
}
