/*
 * Android entry activity that wires the game engine to platform services. In OnCreate it starts
 * crash reporting, assigns the Android implementations to the static PlatformDependencies slots,
 * begins connecting to in-app billing and registers the earnables manager. Only then does it build
 * Tanks2Game, put its view in a RelativeLayout and run it. Later lifecycle callbacks go to the
 * analytics client, the sound provider and the billing connection. As the UI factory, it adds text
 * boxes and ad controls to that same layout.
 */
using System.Collections.Generic;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Tanks2WP8;

using Microsoft.Xna.Framework;
using MelneLor.GameStateManagement;
using Xamarin.InAppBilling.Utilities;
using Xamarin.InAppBilling;
using Tanks2WP8.Platform;
using Tanks2WP8.Android;
using Tanks2Engine.Utilities;
using NetworkTypes;
using Tanks2WP8.Earnables;

namespace Tanks2WP8
{
    /// <summary>
    /// SingleTask sends a relaunch, such as a notification tap, to this instance through
    /// OnNewIntent. The listed configuration changes stop Android from recreating the activity and
    /// its running game.
    /// </summary>
    [Activity(
        Label = "Steel Tactics",
        MainLauncher = true,
        Icon = "@drawable/launcher",
        Theme = "@style/Theme.Splash",
        LaunchMode = global::Android.Content.PM.LaunchMode.SingleTask,
        ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait,
        ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.KeyboardHidden | global::Android.Content.PM.ConfigChanges.Keyboard)]
    public class Activity1 : AndroidGameActivity, IPlatformUiFactory
    {
        public Activity1()
        {
            _flurryClient = new FlurryClient();
            // Assigned in the constructor, so Instance is usable before OnCreate; a newer activity
            // object replaces it.
            Instance = this;
        }

        public static Activity1 Instance { get; private set; }

        private FlurryClient _flurryClient;
        private RelativeLayout _layout;

        protected override void OnCreate(Bundle bundle)
        {
            // Both window changes come before SetContentView, which Android requires for
            // RequestFeature.
            this.Window.AddFlags(WindowManagerFlags.Fullscreen);
            this.Window.RequestFeature(WindowFeatures.NoTitle);

            BugSense.BugSenseHandler.Instance.InitAndStartSession(new BugSense.Model.ExceptionManager(), ApplicationContext, "YOUR_BUGSENSE_API_KEY");

            base.OnCreate(bundle);

            // Must be set before billing starts, because HandleOnInAppBillingError writes through
            // Logger.Instance.
            Logger.Instance = new AndroidLogger();

            // Kept in fields as well as in PlatformDependencies so that lifecycle callbacks and
            // the billing connected handler can reach them directly.
            _inAppPurchase = new AndroidInAppPurchase();
            _soundProvider = new AndroidSoundProvider();

            PlatformDependencies.ContactInfo = new AndroidContactInfo();
            PlatformDependencies.Debugging = new AndroidDebugging();
            PlatformDependencies.EarnableStore = new AndroidEarnableStore();
            PlatformDependencies.GameStore = new AndroidGameStore();
            PlatformDependencies.Navigation = new AndroidNavigation(this);
            PlatformDependencies.Networking = new AndroidNetworking();
            PlatformDependencies.NotificationProvider = new AndroidNotificationProvider(this);
            PlatformDependencies.Platform = OsPlatform.Android;
            PlatformDependencies.Settings = new AndroidSettings();
            PlatformDependencies.SoundProvider = _soundProvider;
            PlatformDependencies.AssetsAvailable = new List<int>() { 800, 1280, 2048 };
            // The engine asks this activity for text boxes and ad controls through CreateTextBox
            // and CreateAdControl.
            PlatformDependencies.UiFactory = this;
            PlatformDependencies.InAppPurchase = _inAppPurchase;
            PlatformDependencies.FadeInIsBroken = false;
            PlatformDependencies.NotificationsAreSupported = true;

            // Connecting finishes later; the purchase service gets its connection only in the
            // OnConnected handler.
            InitializeInAppPurchasing();

            OrientationOverride = DisplayOrientation.Portrait;
            WidthOverride = 0;
            HeightOverride = 0;

            // Set before Tanks2Game is constructed, like every dependency above.
            EarnableManager.Instance = new EarnableManager();

            _game = new Tanks2Game();
            _layout = new RelativeLayout(this);
            // Views made later by CreateTextBox and CreateAdControl go into this same layout, on
            // top of the game view.
            _layout.AddView(_game.Services.GetService<View>());

            SetContentView(_layout);

            _game.Run();
        }

        protected override void OnDestroy()
        {
            // Disconnect runs only if billing actually connected, and any exception is swallowed
            // so base.OnDestroy always runs.
            if (_inAppConnected)
            {
                try
                {
                    _serviceConnection.Disconnect();
                }
                catch { }
            }

            base.OnDestroy();
        }

        protected override void OnNewIntent(Intent intent)
        {
            global::Android.Util.Log.Info("STNotification", "Intent received");
            base.OnNewIntent(intent);

            // Ignored until the game has launched. The "param" extra passes through even if it is
            // missing.
            if (_game.HasLaunched && intent != null && intent.Extras != null)
            {
                global::Android.Util.Log.Info("STNotification", "Relaunching to " + intent.Extras.GetString("param"));
                _game.RelaunchTo(intent.Extras.GetString("param"));
            }
        }

        void InitializeInAppPurchasing()
        {
            // Security.Unify combines the parts using the order array that follows them.
            string publicKey = Security.Unify(
                new string[] { "YOUR_LICENSE_KEY_PART_1", "YOUR_LICENSE_KEY_PART_2", "YOUR_LICENSE_KEY_PART_3", "YOUR_LICENSE_KEY_PART_4" },
                new int[] { 0, 1, 2, 3 }
            );

            _serviceConnection = new InAppBillingServiceConnection(this, publicKey);
            // Handlers are attached before Connect so that the connected and error events cannot
            // be missed.
            _serviceConnection.OnConnected += () =>
            {
                _inAppPurchase.Connected(_serviceConnection);
                _inAppConnected = true;
            };

            _serviceConnection.OnInAppBillingError += HandleOnInAppBillingError;

            _serviceConnection.Connect();
        }

        void HandleOnInAppBillingError(InAppBillingErrorType error, string message)
        {
            // Billing errors are only logged; purchasing state stays as it was.
            Logger.Instance.LogUnexpected("InAppBillingError type " + error.ToString() + ": " + message);
        }        

        private AndroidSoundProvider _soundProvider;

        private InAppBillingServiceConnection _serviceConnection;
        private bool _inAppConnected;

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Purchase results come back here from the billing flow started by the connection.
            // Base is not called.
            _serviceConnection.BillingHandler.HandleActivityResult(requestCode, resultCode, data);
        }

        protected override void OnStart()
        {
            _flurryClient.OnStartActivity(this);
            base.OnStart();
            // The user id goes to analytics only when settings hold one.
            if (PlatformDependencies.Settings.UserId.HasValue)
            {
                _flurryClient.setUserId(PlatformDependencies.Settings.UserId.ToString());
            }
        }

        protected override void OnStop()
        {
            _flurryClient.OnStopActivity(this);
            base.OnStop();
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Game sound is paused and resumed together with the activity.
            _soundProvider.OnPause();
        }

        protected override void OnResume()
        {
            base.OnResume();
            _soundProvider.OnResume();
        }

        private AndroidInAppPurchase _inAppPurchase;
        private Tanks2Game _game;



        public IPlatformTextBox CreateTextBox(bool isEmail)
        {
            // Needs ScreenManager.Instance to exist, so only call this after the game has started
            // its screens.
            return new AndroidTextBox(_layout, ScreenManager.Instance.ResolutionProvider, isEmail);
        }

        public IPlatformAdControl CreateAdControl()
        {
            return new AndroidAdControl(_layout, ScreenManager.Instance.ResolutionProvider);
        }

        /// <summary>
        /// Fixed in OnCreate to portrait, with zero width and height, through the private setters.
        /// </summary>
        public DisplayOrientation OrientationOverride { get; private set; }
        public int WidthOverride { get; private set; }
        public int HeightOverride { get; private set; }
    }
}
