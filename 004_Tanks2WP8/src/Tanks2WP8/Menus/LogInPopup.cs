/*
 * Signs a player in by email. The lowercased address is checked for "@" and then sent to a
 * background provisioning call, which Update polls every frame. On success, Finish saves the
 * returned account to settings, registers for notifications, refreshes the game list and closes
 * the popup. If the server reports that the user does not exist, this popup closes and opens
 * LogInDisplayNamePopup for the same email; Finish runs when that popup closes, using its Result.
 * A required email confirmation and all other failures show a message and re-enable the button.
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
using Tanks2Engine.Utilities;

namespace Tanks2WP8.Menus
{
    public class LogInPopup : PopoverControl
    {
        private readonly SpinnerControl _loadingIcon;
        private readonly TextBlock _errorText;
        private readonly StyledButton _loginButton;
        private readonly TextBox _emailBox;

        /// <summary>
        /// Non-null while a request is in flight. OnLoginClicked ignores submissions until Update
        /// clears it.
        /// </summary>
        private Task<ProvisionData> _provisionTask;
        /// <summary>
        /// Holds the address that was actually submitted, so Finish and the display-name popup use
        /// it even if the box is edited afterwards.
        /// </summary>
        private string _provisionEmail;

        private LogInPopup(ControlBasedScreen parentScreen)
            : base(parentScreen)
        {
            // Logs the event on every construction, which means on every call to Show.
            Logger.Instance.LogEvent("GoToLoginPopup");

            RelativePositionInVixels = new Vector2(RelativePositionInVixels.X, 400);

            var heading = new TextBlock(parentScreen, this, "SIGN IN", FontSize.Medium, UIConstants.TextColor);
            heading.RelativePositionInVixels = new Vector2(90, 55);

            var infoText = new TextBlock(parentScreen, this, GameOptionHelpers.WrapText("Enter your email address to save your progress to the cloud:", FontSize.Small, ResolutionProvider.VixelToPixel(800)), FontSize.Small, UIConstants.TextColor);
            infoText.RelativePositionInVixels = new Vector2(93, heading.RelativePositionInVixels.Y + heading.HeightInVixels + 20);

            _emailBox = new TextBox(parentScreen, this, true);
            _emailBox.RelativePositionInVixels = new Vector2(90, infoText.RelativePositionInVixels.Y + infoText.HeightInVixels + 10);
            _emailBox.WidthInVixels = 690;
            _emailBox.HeightInVixels = 96;

            _loginButton = new StyledButton(parentScreen, this, "SIGN IN", true);
            _loginButton.RelativePositionInVixels = new Vector2(86, _emailBox.RelativePositionInVixels.Y + _emailBox.HeightInVixels + 40);

            // Sizes the container to end 75 vixels below the bottom of the button.
            _container.HeightInVixels = _loginButton.RelativePositionInVixels.Y + _loginButton.HeightInVixels + 75;

            // The text is lowercased before it is validated and sent, so "Ab" becomes "ab".
            _loginButton.Clicked += (s, e) => OnLoginClicked(_loginButton, (_emailBox.Text ?? string.Empty).ToLower());

            _errorText = new TextBlock(parentScreen, this, string.Empty, FontSize.Small, UIConstants.TextColor);
            _errorText.RelativePositionInVixels = _loginButton.RelativePositionInVixels + new Vector2(_loginButton.WidthInVixels + 20, 11);
            
            _loadingIcon = new SpinnerControl(parentScreen, this);
            _loadingIcon.RelativePositionInVixels = new Vector2(_errorText.RelativePositionInVixels.X, 1 + _loginButton.RelativePositionInVixels.Y + (_loginButton.HeightInVixels / 2) - (_loadingIcon.HeightInVixels / 2));
            _loadingIcon.IsVisible = false;
        }

        public static LogInPopup Show(ControlBasedScreen screen)
        {
            var popup = new LogInPopup(screen);

            return popup;
        }

        public override void HandleKeyDown(Keys keys, GameTime gameTime)
        {
            if (keys == Keys.Enter)
            {
                OnLoginClicked(_loginButton, (_emailBox.Text ?? string.Empty).ToLower());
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

        private void OnLoginClicked(StyledButton loginButton, string email)
        {
            if (_provisionTask != null)
            {
                return;
            }

            HideError();
            _loadingIcon.IsVisible = true;
            loginButton.IsEnabled = false;

            // The only local check is that the text contains "@". "a@" passes and "abc" fails.
            if (!email.Contains("@"))
            {
                ShowError("Please enter a valid email address");
                _loadingIcon.IsVisible = false;
                loginButton.IsEnabled = true;
                return;
            }

            _provisionEmail = email;

            // No display name is sent. For an unknown user this fails with
            // UserDoesNotExistException, which leads to the display-name step.
            _provisionTask = Task.Run(() => NetworkOperations.Provision(email, null, PlatformDependencies.Settings.DeviceId));
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (_provisionTask != null && _provisionTask.IsCompleted)
            {
                try
                {
                    // Reading Result on a faulted task throws an AggregateException, so the next
                    // catch branches on the inner exception.
                    var result = _provisionTask.Result;

                    Logger.Instance.LogEvent("Signed In", new KeyValuePair<string, string>("FirstDevice", "no"));
                    // Finish closes the popup. The finally block then clears the task.
                    Finish(_provisionEmail, result);
                }
                catch (AggregateException e)
                {
                    if (e.InnerException is UserDoesNotExistException)
                    {
                        // Closes this popup before opening the display-name popup on the same
                        // screen. When that popup closes, Finish receives its Result, which is
                        // null unless the account was created.
                        Close();

                        var displayNamePopup = LogInDisplayNamePopup.Show(Screen, _provisionEmail);
                        displayNamePopup.Closed += (sender, args) =>
                        {
                            Finish(_provisionEmail, displayNamePopup.Result);
                        };
                    }
                    else if (e.InnerException is EmailVerificationRequiredException)
                    {
                        ShowError("Check your e-mail to confirm your account.");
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
                catch (UserDoesNotExistException)
                {
                    {
                        // Same handling as the wrapped case, for when this exception is not
                        // wrapped.
                        Close();

                        var displayNamePopup = LogInDisplayNamePopup.Show(Screen, _provisionEmail);
                        displayNamePopup.Closed += (sender, args) =>
                        {
                            Finish(_provisionEmail, displayNamePopup.Result);
                        };
                    }
                    return;
                }
                catch(EmailVerificationRequiredException)
                {
                    ShowError("Check your e-mail to confirm your account.");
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
                    // Runs on every path, so a failed attempt can be retried by clicking again.
                    _provisionTask = null;
                }
            }
        }

        /// <summary>
        /// A null result, such as from a display-name popup that closed without success, skips all
        /// saving and only closes. Otherwise the user id, the submitted email and the returned
        /// display name are written and saved. Only then does it register for notifications and
        /// refresh the game list.
        /// </summary>
        private void Finish(string email, ProvisionData result)
        {
            if (result != null)
            {
                PlatformDependencies.Settings.UserId = result.UserId;
                PlatformDependencies.Settings.EmailAddress = email;
                PlatformDependencies.Settings.DisplayName = result.DisplayName;

                PlatformDependencies.Settings.SaveChanges();

                NotificationManager.Instance.RegisterForNotifications();
                GameManager.Instance.RefreshGameList();
            }

            Close();
        }

        public override void Close()
        {
            // Hides the email box before the base close. Finish and the unknown-user path both
            // reach here.
            _emailBox.IsVisible = false;

            base.Close();
        }
    }
}
