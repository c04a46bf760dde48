/*
 * Boots and runs the game. The constructor applies platform graphics overrides, registers services
 * and creates manager singletons. LoadContent creates the ScreenManager, loads the loading sheet,
 * prepares a lazy content loader and shows a BootScreen. While the boot screen exists, Update runs
 * one loader step per boot-screen request; once loading and the boot animation are both done, it
 * removes that screen and calls FinishInitializing, which adds GameManager and opens the screen
 * chosen by the launch parameter. After boot, Update toggles menu music, routes the Back button
 * and shows a receipt for any purchase stored by the PurchaseComplete handler.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

using Android;
using Android.Util;

using Supernova.Particles2D;
using Supernova.Particles2D.Patterns;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Content;

using MelneLor.Misc;
using MelneLor.Controls;
using MelneLor.Sounds;
using MelneLor.GameStateManagement;

using Tanks2WP8.Contacts;
using Tanks2WP8.Core.Misc;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Earnables;
using Tanks2WP8.GameUI;
using Tanks2WP8.Maps;
using Tanks2WP8.Menus;
using Tanks2WP8.Networking;
using Tanks2WP8.Notifications;
using Tanks2WP8.Platform;
using Tanks2WP8.Screens;
using Tanks2WP8.Stats;
using Tanks2WP8.Tutorial;

using Tanks2Engine.Units;
using Tanks2Engine.Maps;

namespace Tanks2WP8
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Tanks2Game : Game
    {
        #region Fields

        /// <summary>
        /// Enumerator over ContentLoader; each MoveNext performs one loading step. It is null until
        /// LoadContent, and Update reads it whenever _bootScreen is set.
        /// </summary>
        private IEnumerator<int> _loader = null;
        readonly GraphicsDeviceManager _graphics;
        private ScreenManager _screenManager;
        /// <summary>
        /// Non-null only during boot; Update uses it to choose between loading mode and normal
        /// frames, and clears it once loading ends.
        /// </summary>
        private BootScreen _bootScreen = null;
        /// <summary>
        /// Written by the PurchaseComplete handler and read in Update, which clears it only after
        /// showing a receipt; a second completion before then replaces the first.
        /// </summary>
        private PurchaseCompleteEventArgs _completedPurchase = null;
        /// <summary>
        /// Kept so FinishInitializing can pass it to SpriteSheet.Unload after boot.
        /// </summary>
        private string _loadingSpriteSheetName = null;
        /// <summary>
        /// When true at the end of loading, Update clears it and calls OnSizeChanged instead of
        /// FinishInitializing.
        /// </summary>
        private bool _needsResize = false;

        /// <summary>
        /// A separate manager for sprite sheets and textures; sounds load through the game's own
        /// Content instead, and both use the Content root.
        /// </summary>
        private ContentManager _reloadableContent = null;
        #endregion

        #region Construction

        /// <summary>
        /// Must run before LoadContent: it sets up input, graphics preferences, services, and the
        /// singletons that later steps and every Update use.
        /// </summary>
        public Tanks2Game()
        {
            // Lets mouse input produce touch gestures and touch points, so the touch-driven UI
            // also responds to a mouse.
            TouchPanel.EnableMouseGestures = true;
            TouchPanel.EnableMouseTouchPoint = true;

            IsMouseVisible = true;

            // Orientation comes from the platform override, and the game always requests full
            // screen.
            _graphics = new GraphicsDeviceManager(this)
            {
                SupportedOrientations =
                    PlatformDependencies.UiFactory.OrientationOverride,
                IsFullScreen = true
            };
            
            // The override size is applied only when it is portrait: 480x800 is applied, while
            // 800x480 or a square size leaves the default back buffer.
            if (PlatformDependencies.UiFactory.WidthOverride < PlatformDependencies.UiFactory.HeightOverride)
            {
                _graphics.PreferredBackBufferWidth =
                    PlatformDependencies.UiFactory.WidthOverride;
                _graphics.PreferredBackBufferHeight =
                    PlatformDependencies.UiFactory.HeightOverride;
            }

            Content.RootDirectory = "Content";

            // Registered as a service so screens can be created by Type through IScreenFactory.
            var screenFactory = new ScreenFactory();
            Services.AddService(typeof(IScreenFactory), screenFactory);

            // Created before the first frame, because Update calls StatsManager.Instance.Update in
            // every mode.
            RecentContactManager.Instance = new RecentContactManager();
            StatsManager.Instance = new StatsManager();
            EngagementManager.Instance = new EngagementManager();
            // Game services are optional, so the sign-in handler is attached only when the
            // platform supplies them.
            if (PlatformDependencies.GameServices != null)
            {
                PlatformDependencies.GameServices.SignedIn += OnGameServiceSignedIn;
            }

            // The handler has an empty body, so window size changes do no work here.
            Window.ClientSizeChanged += OnSizeChanged;

            _reloadableContent = new ContentManager(Services);
            _reloadableContent.RootDirectory = "Content";
        }

        /// <summary>
        /// Set to true by the first LaunchTo call and never reset.
        /// </summary>
        public bool HasLaunched { get; private set; }

        /// <summary>
        /// Treats a sign-in as a change of user: clears the screen stack, shows a fresh main menu,
        /// then refreshes or resets each account-dependent manager and the local game store.
        /// </summary>
        private void OnGameServiceSignedIn(object sender, EventArgs e)
        {
            // Repeats forced back navigation until GoBack reports that nothing more was handled.
            while (GoBack(true)) { }
            var background = new MenuBackgroundScreen();
            _screenManager.AddScreen(background);
            // The main menu is added to the background screen, not directly to the screen manager.
            background.AddScreen(new MainMenuScreen(background));

            NotificationManager.Instance.SettingsChanged();
            StatsManager.Instance.Refresh();
            EngagementManager.Instance.Refresh();
            EarnableManager.Instance.Reset();
            EarnableManager.Instance.Refresh();
            PlatformDependencies.GameStore.Reset();
            GameManager.Instance.RefreshGameList();
        }

        /// <summary>
        /// Empty handler; Update also calls it with null args when _needsResize is set at the end
        /// of loading.
        /// </summary>
        private void OnSizeChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Needs the graphics device's viewport, so it can only run from LoadContent onward.
        /// </summary>
        private ResolutionProvider CreateResolutionProvider()
        {
            var adjustedResolution = _graphics.GraphicsDevice.Viewport;

            return new ResolutionProvider(adjustedResolution.Width,
                _graphics.GraphicsDevice.Viewport.Height,
                PlatformDependencies.AssetsAvailable);
        }

        /// <summary>
        /// Returns false before LoadContent has created the screen manager, so loops on GoBack stop
        /// at once; otherwise it passes the force flag to HandleBack.
        /// </summary>
        public bool GoBack(bool force)
        {
            return _screenManager != null && _screenManager.HandleBack(force);
        }

        #endregion

        #region Loading Content

        /// <summary>
        /// The order matters: the loader reads the screen manager's ResolutionProvider, and Update
        /// relies on _loader and _bootScreen both existing together.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();

            _screenManager = new ScreenManager(this, CreateResolutionProvider());
            _screenManager.Initialize();
            Components.Add(_screenManager);

            // Invariant formatting keeps sheet names the same on every locale; an asset size of 2
            // makes the terrain path Sprites\Terrain-2.
            var spriteSize = _screenManager.ResolutionProvider.AssetSize.ToString(
                CultureInfo.InvariantCulture);

            _loadingSpriteSheetName = "Loading-" + spriteSize;
            // Loaded eagerly, before any loader step, so it is available while the boot screen
            // shows.
            SpriteSheet.Load(_reloadableContent, "Loading",
                "Sprites\\" + _loadingSpriteSheetName);

            // Creating the enumerator runs none of ContentLoader; nothing loads until Update calls
            // MoveNext.
            _loader = ContentLoader(spriteSize, false).GetEnumerator();
            NotificationManager.Instance.RegisterForNotifications();
            // Adding the boot screen puts Update into loading mode.
            _bootScreen = new BootScreen();
            _screenManager.AddScreen(_bootScreen);
        }

        /// <summary>
        /// Called once from Update, after the last loader step and the boot animation have both
        /// finished.
        /// </summary>
        private void FinishInitializing()
        {
            Components.Add(new GameManager(this));
            SpriteSheet.Unload(_loadingSpriteSheetName);
            var launchTo2 = PlatformDependencies.Navigation.LaunchParameter;
            LaunchTo(launchTo2);

            if (PlatformDependencies.InAppPurchase != null)
            {
                // The handler only stores the args; Update shows the receipt popup later.
                PlatformDependencies.InAppPurchase.PurchaseComplete += (sender, args) =>_completedPurchase = args;
                // Subscribed first, so a completion raised from within OnStartedUp is still
                // captured.
                PlatformDependencies.InAppPurchase.OnStartedUp();
            }
        }

        /// <summary>
        /// An iterator that does one unit of work between yields; Update ignores the yielded value
        /// and uses only MoveNext's result. With isReload true, maps and sounds are skipped, while
        /// fonts, sheets and textures load again.
        /// </summary>
        private IEnumerable<int> ContentLoader(string spriteSize, bool isReload)
        {
            // Fonts are sized from the resolution provider, so the screen manager must already
            // exist.
            FontManager.Instance.LoadContent(this, _screenManager.ResolutionProvider);
            yield return 1;

            SpriteSheet terrainSheet;
            // The terrain sheet goes both to MapUIManager and to every LoadMap call below.
            terrainSheet = SpriteSheet.Load(_reloadableContent, "Terrain",
                "Sprites\\Terrain-" + spriteSize);
            MapUIManager.Instance.SetSpriteSheet(terrainSheet);
            yield return 1;

            // Maps are parsed only on a first load, so a reload does not add them to MapManager
            // again.
            if (!isReload)
            {
                // Each map costs one MoveNext, and each load blocks inside LoadMap until the XML
                // is parsed.
                LoadMap(terrainSheet, "CoarseV2");
                yield return 1;
                LoadMap(terrainSheet, "BoomTownV3");
                yield return 1;
                LoadMap(terrainSheet, "LessTraveledV2");
                yield return 1;
                LoadMap(terrainSheet, "MtDoomV2");
                yield return 1;
                LoadMap(terrainSheet, "OasisV2");
                yield return 1;
                LoadMap(terrainSheet, "PortOfCallV2");
                yield return 1;
                LoadMap(terrainSheet, "TheWindV2");
                yield return 1;
                LoadMap(terrainSheet, "Tutorial");
                yield return 1;
            }

            var defaultBlue = SpriteSheet.Load(_reloadableContent, "Units",
                "Sprites\\Units-" + spriteSize);
            yield return 1;

            var defaultRed = SpriteSheet.Load(_reloadableContent, "UnitsRed",
                "Sprites\\Units_red-" + spriteSize);
            yield return 1;

            var camoBlue = SpriteSheet.Load(_reloadableContent, "UnitsCamo",
                "Sprites\\Units_camo-" + spriteSize);
            yield return 1;

            // No yield follows this load, so the fourth unit sheet shares a step with
            // UnitUI.Initialize.
            var camoRed = SpriteSheet.Load(_reloadableContent, "UnitsRedCamo",
                "Sprites\\Units_camo_red-" + spriteSize);

            // For each skin, index 0 holds the blue sheet and index 1 the red one.
            var unitSpriteSheets = new Dictionary<Skin, SpriteSheet[]>
                                   {
                                       {Skin.Default, new[] {defaultBlue, defaultRed}},
                                       {Skin.Camouflage, new[] {camoBlue, camoRed}}
                                   };

            UnitUI.Initialize(unitSpriteSheets);
            yield return 1;

            SpriteSheet.Load(_reloadableContent, "HUD",
                "Sprites\\HUD-" + spriteSize);
            yield return 1;

            // An AspectRatio above 1, such as 1.5, selects Menus_Wide-; a ratio of 1 or less
            // selects Menus-.
            var wideSheetPrefix = _screenManager.ResolutionProvider.AspectRatio > 1 ?
                "Menus_Wide-" :
                "Menus-";
            SpriteSheet.Load(_reloadableContent, "Menus",
                "Sprites\\" + wideSheetPrefix + spriteSize);
            yield return 1;

            SpriteSheet.Load(_reloadableContent, "Maps",
                "Sprites\\Maps-" + spriteSize);
            yield return 1;

            SpriteSheet.Load(_reloadableContent, "GameList",
                "Sprites\\GameList-" + spriteSize);
            yield return 1;

            SpriteSheet.Load(_reloadableContent, "Barracks",
                "Sprites\\Barracks-" + spriteSize);
            yield return 1;

            SpriteSheet.Load(_reloadableContent, "Store",
                "Sprites\\Store-" + spriteSize);
            yield return 1;

            SpriteSheet.Load(_reloadableContent, "NewGame",
                "Sprites\\NewGame-" + spriteSize);
            yield return 1;

            SpriteSheet.Load(_reloadableContent, "Settings",
                "Sprites\\Settings-" + spriteSize);
            yield return 1;

            SpriteSheet.Load(_reloadableContent, "Popover",
                "Sprites\\Popover-" + spriteSize);
            yield return 1;

            SpriteSheet.Load(_reloadableContent, "Popover2",
                "Sprites\\Popover2-" + spriteSize);
            yield return 1;

            SpriteSheet.Load(_reloadableContent, "Perks",
                "Sprites\\Perks-" + spriteSize);
            yield return 1;

#region Textures
            // The instance is not stored; with no yield after it, this step runs together with
            // sound setup, or ends the loader on a reload.
            new TextureManager(_reloadableContent, spriteSize,
                "Heal",
                "Explosion",
                "Explosion2",
                "Explosion3",
                "Explosion4",
                "Explosion5",
                "Smoke",
                "Sparkle",
                "Circle",
                "Star",
                "Exclamation",
                "Fireball",
                "Spark");
#endregion

#region Sounds and Music
            // Sounds load only on a first run; each step of the sound loader is passed through, so
            // the boot screen keeps cycling between sound loads.
            if (!isReload)
            {
                SoundManager.Initialize(this.Content);
                var soundEnum = SoundManager.Instance.LoadContent();
                foreach (var value in soundEnum)
                {
                    yield return value;
                }
            }
#endregion
        }

        /// <summary>
        /// Clears every screen the same way sign-in does, then applies a new launch parameter.
        /// </summary>
        public void RelaunchTo(string launchParameter)
        {
            while (GoBack(true)) { }
            LaunchTo(launchParameter);
        }

        /// <summary>
        /// Parses a query-string-like parameter. For each game=&lt;guid&gt; pair, it stacks a
        /// background with the main menu and games list, then a LoadGameScreen. Without a user id,
        /// or without any valid pair, only the main menu is shown.
        /// </summary>
        private void LaunchTo(string launchParameter)
        {
            if (launchParameter != null)
            {
                Log.Info("STNotification", "Launching to: " + launchParameter);
            }
            else
            {
                Log.Info("STNotification", "Launching to null");
            }

            // Set before any parsing, so it becomes true even for a null or invalid parameter.
            HasLaunched = true;

            var foundGameToJumpTo = false;
            // The user id is required because LoadGameScreen is built with it.
            if (!string.IsNullOrEmpty(launchParameter) &&
                PlatformDependencies.Settings.UserId.HasValue)
            {
                // unencode if both query strings from iOS and GCM sent encoded
                launchParameter = launchParameter.Replace("&amp;", "&");

                // strip initial ? (from WP7 notifications)
                if (launchParameter.StartsWith("?"))
                {
                    launchParameter = launchParameter.Substring(1);
                }

                // For example "?game=<guid>&amp;x=1" becomes "game=<guid>&x=1" and splits into two
                // parts, and only the first one opens a game.
                foreach (var parameter in launchParameter.Split('&'))
                {
                    var pair = parameter.Split('=');
                    Guid parsedGuid;
                    // A part without exactly one '=', with a key other than game, or with an
                    // unparsable Guid is skipped.
                    if (pair.Length != 2 || pair[0] != "game" ||
                        !Guid.TryParse(pair[1], out parsedGuid)) continue;

                    // Each valid pair builds a complete stack, so two game entries add two stacks.
                    var background = new MenuBackgroundScreen();
                    _screenManager.AddScreen(background);
                    background.AddScreen(new MainMenuScreen(background));
                    background.AddScreen(new GamesScreen(background));

                    // LoadGameScreen goes onto the screen manager itself, above the background,
                    // rather than into the background.
                    _screenManager.AddScreen(new LoadGameScreen(
                        PlatformDependencies.Settings.UserId.Value, parsedGuid,
                        false));
                    foundGameToJumpTo = true;
                }
            }

            // This fallback runs whenever no pair was accepted.
            if (!foundGameToJumpTo)
            {
                var background = new MenuBackgroundScreen();
                _screenManager.AddScreen(background);
                background.AddScreen(new MainMenuScreen(background));
            }
        }

        /// <summary>
        /// Task.Run moves the async load and its continuations to the thread pool; Wait blocks this
        /// loader step until the map is registered and rethrows any failure wrapped in an
        /// AggregateException.
        /// </summary>
        private void LoadMap(SpriteSheet spriteSheet, string canonicalName)
        {
            Task.Run(async () => await LoadMapAsync(spriteSheet, canonicalName)).Wait();
        }

        /// <summary>
        /// Reads Content/Maps/&lt;name&gt;.xml through platform settings, parses it, and registers
        /// the Map under the same canonical name; the reader is disposed even if parsing throws.
        /// </summary>
        private async Task LoadMapAsync(SpriteSheet spriteSheet, string canonicalName)
        {
            var path = "Content/Maps/" + canonicalName + ".xml";
            using (var sr = await PlatformDependencies.Settings.GetLocalContent(path))
            {
                var doc = XDocument.Load(sr);
                var map = new Map(canonicalName, doc);
                MapManager.Instance.AddMapByCanonicalName(canonicalName, map);
            }
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// While _bootScreen is set, loading advances one step per boot-screen request; after that,
        /// each frame handles menu music, the Back button and any pending receipt. Sound and stats
        /// updates run in both modes.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (_bootScreen != null)
            {
                if (_bootScreen.ReadyToLoadMore)
                {
                    // Cleared before stepping, so at most one loader step runs per request.
                    _bootScreen.ReadyToLoadMore = false;
                    // Once the loader is exhausted, MoveNext keeps returning false, so later
                    // requests simply wait for IsFinishedAnimating before the boot screen is
                    // removed.
                    if (!_loader.MoveNext() && _bootScreen.IsFinishedAnimating)
                    {
                        _screenManager.RemoveScreen(_bootScreen);
                        _bootScreen = null;
                        if (_needsResize)
                        {
                            _needsResize = false;
                            OnSizeChanged(this, null);
                        }
                        else
                        {
                            FinishInitializing();
                        }
                    }
                }
            }
            else
            {
                // Music plays only while the setting allows it and no game or tutorial screen is
                // on the stack; this is checked every frame.
                var inMenus = !ScreenManager.Instance.GetScreens().Any(s =>
                    s is PlayGameScreen || s is TutorialScreen);
                PlatformDependencies.SoundProvider.SetThemeMusicEnabled(
                    PlatformDependencies.Settings.PlayMusic && inMenus);

                // Back is offered to the screens first, and the game exits only if no screen
                // handles it.
                if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed
                    && !ScreenManager.Instance.HandleBack(false))
                {
                    this.Exit();
                }

                // The receipt waits until the top screen is a ControlBasedScreen, since the popup
                // is built on that screen; until then the purchase stays pending.
                if (_completedPurchase != null)
                {
                    var screens = _screenManager.GetScreens();
                    var lastScreen = screens[screens.Length - 1] as ControlBasedScreen;
                    if (lastScreen != null)
                    {
                        // Created for its effect only; the reference is not kept.
                        new StoreReceiptPopup(lastScreen, _completedPurchase.Purchaseable,
                            _completedPurchase.CoinsGained);
                        _completedPurchase = null;
                    }
                }
            }

            // SoundManager exists only after the loader has initialized it, whereas StatsManager
            // is created in the constructor.
            if (SoundManager.Instance != null)
                SoundManager.Instance.Update(gameTime);
            StatsManager.Instance.Update(gameTime);
        }
        #endregion
    }
}
