/*
 * Builds the settings menu: an account row, music and sound-effect toggles, a notifications toggle
 * when the platform supports it, and a button to replay the tutorial. Rows are stacked 150 vixels
 * apart inside a nine-grid that is centred horizontally. The grid's height is set last, from the
 * position of the tutorial row. Each toggle writes straight to PlatformDependencies.Settings and
 * saves at once. The account area has its own container, which CreateSignInControls refills with
 * either the signed-in email or a SIGN IN button. After the login popup closes, that container is
 * rebuilt.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using MelneLor.Controls;
using MelneLor.Misc;
using Tanks2Engine.Utilities;
using Tanks2WP8.Constants;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.GameUI;
using Tanks2WP8.Notifications;
using Tanks2WP8.Platform;
using Tanks2WP8.Tutorial;

namespace Tanks2WP8.Menus
{
    public class SettingsScreen : MenuScreen
    {
        private readonly Control _signInContainer;

        public SettingsScreen(MenuBackgroundScreen background)
            : base(background)
        {
            Logger.Instance.LogEvent("GoToSettings");
            // Adds drag gestures on top of whatever the base screen already enables.
            base.EnabledGestures |= GestureType.DragComplete | GestureType.FreeDrag;

            var sheet = SpriteSheet.GetSheet("Settings");
            var sharedSheet = SpriteSheet.GetSheet("Menus");

            var container = new NineGrid(this, RootControl, sheet.GetSprite("SettingsContainer"));
            // Centres the grid horizontally and places its top at 250 vixels.
            container.RelativePositionInVixels = new Vector2((ResolutionProvider.SizeInVixels.X - container.WidthInVixels) / 2, 250);

            var backButton = new SpriteControl(this, container, sharedSheet.GetSprite("BackButton"));
            backButton.RelativePositionInVixels = new Vector2(94, 42);
            backButton.IsButton = true;
            backButton.Clicked += (s, e) => HandleBack();

            var title = new TextBlock(this, container, "SETTINGS", FontSize.Large, UIConstants.TextColor);
            title.RelativePositionInVixels = new Vector2(235, 60);

            // Rows fall at 230 (ACCOUNT), 380 (MUSIC), 530 (SOUND EFFECTS), then 680 for
            // NOTIFICATIONS when supported, with TUTORIAL at 830, or at 680 when it is not.
            var dynamicYPosition = 230f;

            var accountLabel = new TextBlock(this, container, "ACCOUNT", FontSize.Medium, UIConstants.TextColor);
            accountLabel.RelativePositionInVixels = new Vector2(96, dynamicYPosition);

            dynamicYPosition += 150f;
            var musicLabel = new TextBlock(this, container, "MUSIC", FontSize.Medium, UIConstants.TextColor);
            musicLabel.RelativePositionInVixels = new Vector2(96, dynamicYPosition);
            var musicToggle = new ToggleControl(this, container, PlatformDependencies.Settings.PlayMusic);
            // Each toggle sits at x 522, 20 vixels above its label's y.
            musicToggle.RelativePositionInVixels = new Vector2(522, musicLabel.RelativePositionInVixels.Y - 20);

            // Every change is saved straight away, so leaving the screen needs no extra save step.
            musicToggle.Changed += (s, e) =>
                                        {
                                            PlatformDependencies.Settings.PlayMusic = musicToggle.State;
                                            PlatformDependencies.Settings.SaveChanges();
                                        };

            dynamicYPosition += 150f;
            var effectsLabel = new TextBlock(this, container, "SOUND EFFECTS", FontSize.Medium, UIConstants.TextColor);
            effectsLabel.RelativePositionInVixels = new Vector2(96, dynamicYPosition);
            var effectsToggle = new ToggleControl(this, container, PlatformDependencies.Settings.PlaySounds);
            effectsToggle.RelativePositionInVixels = new Vector2(522, effectsLabel.RelativePositionInVixels.Y - 20);

            effectsToggle.Changed += (s, e) =>
                                                {
                                                    PlatformDependencies.Settings.PlaySounds = effectsToggle.State;
                                                    PlatformDependencies.Settings.SaveChanges();
                                                };

            dynamicYPosition += 150f;

            if (PlatformDependencies.NotificationsAreSupported)
            {
                var notificationsLabel = new TextBlock(this, container, "NOTIFICATIONS", FontSize.Medium, UIConstants.TextColor);
                notificationsLabel.RelativePositionInVixels = new Vector2(96, dynamicYPosition);
                var notificationsToggle = new ToggleControl(this, container, PlatformDependencies.Settings.NotificationsAreEnabled);
                notificationsToggle.RelativePositionInVixels = new Vector2(522, notificationsLabel.RelativePositionInVixels.Y - 20);

                // Turning notifications on clears ShouldPromptForNotifications, and turning them
                // off sets it. The settings are saved before NotificationManager is told, so it
                // sees the stored values.
                notificationsToggle.Changed += (s, e) =>
                    {
                        PlatformDependencies.Settings.NotificationsAreEnabled = notificationsToggle.State;
                        PlatformDependencies.Settings.ShouldPromptForNotifications = !notificationsToggle.State;
                        PlatformDependencies.Settings.SaveChanges();
                        NotificationManager.Instance.SettingsChanged();
                    };

                dynamicYPosition += 150f;
            }

            var tutorialLabel = new TextBlock(this, container, "TUTORIAL", FontSize.Medium, UIConstants.TextColor);
            tutorialLabel.RelativePositionInVixels = new Vector2(96, dynamicYPosition);

            var tutorialButton = new MenuButton(this, container, "REPLAY");
            // Centres the button vertically on the label's row, then raises it by 5 vixels.
            tutorialButton.RelativePositionInVixels = new Vector2(520, tutorialLabel.RelativePositionInVixels.Y + (tutorialLabel.HeightInVixels / 2) - (tutorialButton.HeightInVixels / 2) - 5);
            tutorialButton.Clicked += (sender, args) =>
            {
                ScreenManager.AddScreen(new TutorialScreen());
            };

            // Holds only the account controls, so CreateSignInControls can replace them without
            // touching the other rows. It sits at x 500 and y 200, just above the ACCOUNT label at
            // 230.
            var signInContainer = new Control(this, container);
            signInContainer.RelativePositionInVixels = new Vector2(500, 200);
            signInContainer.HeightInVixels = 150;
            signInContainer.WidthInVixels = 800;

            _signInContainer = signInContainer;

            CreateSignInControls();

            // Ends the grid 100 vixels below the bottom of the TUTORIAL label, whether or not the
            // notifications row was added.
            container.HeightInVixels = tutorialLabel.RelativePositionInVixels.Y + tutorialLabel.HeightInVixels + 100;
        }

        /// <summary>
        /// Clears the account container and rebuilds it. Whether UserId has a value decides between
        /// showing the email and showing SIGN IN.
        /// </summary>
        private void CreateSignInControls()
        {
            foreach (var child in _signInContainer.Children.ToList())
            {
                child.RemoveFromVisualTree();
            }

            if (PlatformDependencies.Settings.UserId.HasValue)
            {
                // Upper-cases the stored email and truncates it to fit 480 vixels in the small
                // font. EmailAddress must be non-null whenever UserId has a value.
                var textValue = GameOptionHelpers.TruncateToFit(
                    PlatformDependencies.Settings.EmailAddress.ToUpper(),
                    FontManager.Instance.GetFont(FontSize.Small), 480,
                    ResolutionProvider);

                var user = new TextBlock(this, _signInContainer, textValue, FontSize.Small, UIConstants.TextColor);
                user.RelativePositionInVixels = new Vector2(20, 41);
            }
            else
            {
                var signIn = new MenuButton(this, _signInContainer, "SIGN IN");
                signIn.RelativePositionInVixels = new Vector2(20, 0);
                signIn.Clicked += OnSignIn;
            }
        }

        /// <summary>
        /// When offline, this only shows a dialog. Otherwise it opens LogInPopup and rebuilds the
        /// account controls when that popup closes, whatever the result, so a successful login
        /// replaces the button with the email.
        /// </summary>
        private void OnSignIn(object sender, System.EventArgs e)
        {
            if (!PlatformDependencies.Networking.IsOnline)
            {
                var popup = new DialogPopup(this, "GO ONLINE", "Connect to a network to sign in.");
            }
            else
            {
                var permission = LogInPopup.Show(this);
                permission.Closed += (o, args) =>
                                         {
                                             CreateSignInControls();
                                         };
            }
        }

    }
}
