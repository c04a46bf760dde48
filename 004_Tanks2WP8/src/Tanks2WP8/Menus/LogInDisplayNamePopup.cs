/*
 * Collects a display name for an email that has no account yet and then creates the account
 * through a background provisioning call. Clicking SAVE and pressing Enter both go through
 * OnLoginClicked, which checks the name locally and then starts one provisioning task. Update
 * polls that task every frame. On success it stores Result and closes the popup; on failure it
 * shows an error and re-enables the button. A caller subscribes to Closed and reads Result, as
 * LogInPopup does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MelneLor.Animations;
using MelneLor.Controls;
using MelneLor.Misc;
using Tanks2WP8.Constants;
using Tanks2WP8.GameUI;
using Tanks2WP8.Networking;
using Microsoft.Xna.Framework.Graphics;
using Tanks2WP8.Platform;
using Tanks2WP8.Notifications;
using Tanks2Engine.Config;
using Tanks2Engine.Utilities;

namespace Tanks2WP8.Menus
{
    public class LogInDisplayNamePopup : PopoverControl
    {
        private readonly StyledButton _loginButton;
        private readonly SpinnerControl _loadingIcon;
        private readonly TextBlock _errorText;
        private readonly string _email;
        private readonly TextBox _displayNameBox;
        private Task<ProvisionData> _provisionTask;

        /// <summary>
        /// The constructor is private, so instances are made only through Show. Each control is
        /// placed below the one above it, using that control's Y position plus its height plus a
        /// gap.
        /// </summary>
        private LogInDisplayNamePopup(ControlBasedScreen parentScreen, string email)
            : base(parentScreen)
        {
            // Keeps the inherited horizontal position and fixes the popup's top at 400 vixels.
            RelativePositionInVixels = new Vector2(RelativePositionInVixels.X, 400);

            _email = email;

            var heading = new TextBlock(parentScreen, this, "DISPLAY NAME", FontSize.Medium, UIConstants.TextColor);
            heading.RelativePositionInVixels = new Vector2(90, 55);

            var infoText = new TextBlock(parentScreen, this, GameOptionHelpers.WrapText("Choose a display name:", FontSize.Small, ResolutionProvider.VixelToPixel(800)), FontSize.Small, UIConstants.TextColor);
            infoText.RelativePositionInVixels = new Vector2(93, heading.RelativePositionInVixels.Y + heading.HeightInVixels + 20);

            _displayNameBox = new TextBox(parentScreen, this, false);
            _displayNameBox.RelativePositionInVixels = new Vector2(90, infoText.RelativePositionInVixels.Y + infoText.HeightInVixels + 10);
            _displayNameBox.WidthInVixels = 690;
            _displayNameBox.HeightInVixels = 96;

            // The box is pre-filled with the platform's display name when there is one. If
            // GameServices is null or has no name, the box starts empty.
            var displayName = PlatformDependencies.GameServices?.DisplayName;
            if (!string.IsNullOrEmpty(displayName))
            {
                _displayNameBox.Text = displayName;
            }

            _loginButton = new StyledButton(parentScreen, this, "SAVE", true);
            _loginButton.RelativePositionInVixels = new Vector2(86, _displayNameBox.RelativePositionInVixels.Y + _displayNameBox.HeightInVixels + 40);
            // A null Text is turned into an empty string, so validation rejects it as empty
            // instead of failing on null.
            _loginButton.Clicked += (s,e) => OnLoginClicked(_loginButton, _displayNameBox.Text ?? string.Empty);

            _errorText = new TextBlock(parentScreen, this, string.Empty, FontSize.Small, UIConstants.TextColor);
            _errorText.RelativePositionInVixels = _loginButton.RelativePositionInVixels + new Vector2(_loginButton.WidthInVixels + 20, 11);

            _loadingIcon = new SpinnerControl(parentScreen, this);
            // The spinner shares the error text's X position and is centred vertically on the
            // button, 1 vixel lower. OnLoginClicked clears the error before it shows the spinner,
            // so the two never appear together at that spot.
            _loadingIcon.RelativePositionInVixels = new Vector2(_errorText.RelativePositionInVixels.X, 1 + _loginButton.RelativePositionInVixels.Y + (_loginButton.HeightInVixels / 2) - (_loadingIcon.HeightInVixels / 2));
            _loadingIcon.IsVisible = false;
        }

        public static LogInDisplayNamePopup Show(ControlBasedScreen screen, string email)
        {
            var popup = new LogInDisplayNamePopup(screen, email);
            return popup;
        }

        /// <summary>
        /// Enter submits exactly like a click. No other key is handled here.
        /// </summary>
        public override void HandleKeyDown(Keys keys, GameTime gameTime)
        {
            if (keys == Keys.Enter)
            {
                OnLoginClicked(_loginButton, _displayNameBox.Text ?? string.Empty);
            }
        }

        private void ShowError(string error)
        {
            _errorText.Text = GameOptionHelpers.WrapText(error, FontSize.Small, ResolutionProvider.VixelToPixel(500));
        }

        private void HideError()
        {
            _errorText.Text = string.Empty;
        }

        /// <summary>
        /// This class assigns it only after provisioning succeeds; otherwise it stays null.
        /// </summary>
        public ProvisionData Result { get; set; }

        /// <summary>
        /// The method first checks for an in-flight request, then marks the popup busy, then
        /// validates. Every rejected check undoes the busy state before returning. A name of 12
        /// characters is allowed and one of 13 is rejected.
        /// </summary>
        private void OnLoginClicked(StyledButton loginButton, string displayName)
        {
            if (_provisionTask != null)
            {
                return;
            }

            HideError();
            _loadingIcon.IsVisible = true;
            loginButton.IsEnabled = false;

            if (string.IsNullOrEmpty(displayName))
            {
                ShowError("Please enter a valid display name");
                _loadingIcon.IsVisible = false;
                loginButton.IsEnabled = true;
                return;
            }

            if (displayName.Length > 12)
            {
                ShowError("Choose a shorter display name");
                _loadingIcon.IsVisible = false;
                loginButton.IsEnabled = true;
                return;
            }

            // Every character must pass GameConfig.IsValidDisplayNameCharacter; one failing
            // character rejects the whole name.
            if (!displayName.All(GameConfig.IsValidDisplayNameCharacter))
            {
                ShowError("Use letters and numbers only");
                _loadingIcon.IsVisible = false;
                loginButton.IsEnabled = true;
                return;
            }

            // The network call runs off the update loop. Its completion is picked up by Update,
            // and the non-null task blocks further submissions until then.
            _provisionTask = Task.Run(() => NetworkOperations.Provision(_email, displayName, PlatformDependencies.Settings.DeviceId));
        }

        public override void Close()
        {
            // Hides the input box before the base close; Update calls this after a successful
            // save.
            _displayNameBox.IsVisible = false;

            base.Close();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // IsCompleted is true whether the task succeeded, faulted or was cancelled, so every
            // outcome ends up in the try block below.
            if (_provisionTask != null && _provisionTask.IsCompleted)
            {
                try
                {
                    // Reading Result on a faulted task throws an AggregateException, so this catch
                    // decides the message from the inner exception.
                    Result = _provisionTask.Result;

                    Logger.Instance.LogEvent("Signed In", new KeyValuePair<string, string>("FirstDevice", "yes"));
                    Close();
                    return;
                }
                catch (AggregateException e)
                {
                    if (e.InnerException is InvalidDisplayNameException)
                    {
                        ShowError("Try a different display name");
                        _loadingIcon.IsVisible = false;
                        _loginButton.IsEnabled = true;
                    }
                    else
                    {
                        ShowError("Sign in error, try again");
                        _loadingIcon.IsVisible = false;
                        _loginButton.IsEnabled = true;
                    }

                    return;
                }
                catch (InvalidDisplayNameException)
                {
                    // Gives the same message as the wrapped case, for when this exception is not
                    // wrapped.
                    ShowError("Try a different display name");
                    _loadingIcon.IsVisible = false;
                    _loginButton.IsEnabled = true;
                    return;
                }
                catch
                {
                    ShowError("Sign in error, try again");
                    _loadingIcon.IsVisible = false;
                    _loginButton.IsEnabled = true;
                    return;
                }
                finally
                {
                    // Runs on every return path, including after Close on success. Clearing the
                    // task here lets the next click start a new request.
                    _provisionTask = null;
                }
            }
        }
    }
}
