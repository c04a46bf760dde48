/*
 * Shows the chat for one game as a popover: the message history, a text box to post from, and
 * polling of the server for new messages. The constructor lays out the frame, text box, send
 * button and a clipped scrolling list, draws the messages it was given, subscribes to MovePlayed
 * and starts a first fetch. Two background tasks, a game-state fetch and a message post, are
 * started from the UI thread and polled in Update, with at most one of each pending. A finished
 * fetch appends only the server messages past the local count, and a finished post starts a new
 * fetch, so sent text appears through the server's list. Close must run to detach from the
 * notification manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using NetworkTypes;
using MelneLor.Animations;
using MelneLor.Controls;
using MelneLor.Misc;
using MelneLor.Sounds;
using Tanks2Engine.Utilities;
using Tanks2WP8.Constants;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Menus;
using Tanks2WP8.Networking;
using Tanks2WP8.Notifications;
using Tanks2WP8.Platform;
using Tanks2Engine;
using Tanks2Engine.Extensions;
using Microsoft.Xna.Framework.Input;

namespace Tanks2WP8.GameUI
{
    public class MessagingPopup : PopoverControl
    {
        private readonly string _playerName;
        private readonly string _enemyName;
        private float _messageHeight;
        private readonly SpinnerControl _loadingIcon;
        private readonly TextBox _textBox;
        private readonly MenuButton _sendButton;
        private readonly Control _rootControl;
        private readonly int _playerIndex;
        private readonly Guid _gameId;
        /// <summary>
        /// The same list object the caller passed in when it is not null, so messages appended in
        /// Update also appear in the caller's list.
        /// </summary>
        private readonly List<GameMessage> _messages;
        private Task<string> _postMessageTask;
        private Task<RoundState> _fetchMessagesTask;

        public List<GameMessage> Messages { get { return _messages; } }
        
        public MessagingPopup(ControlBasedScreen screen, string opponentName, int playerIndex, Guid gameId, List<GameMessage> messages)
            : base(screen)
        {
            Logger.Instance.LogEvent("GoToMessagingPopup");

            _messages = messages;

            if(_messages == null)
            {
               _messages = new List<GameMessage>();
            }

            _gameId = gameId;
            _playerIndex = playerIndex;

            // The container is enlarged before ResizeControl so the popover is sized for the chat
            // frame and the input row.
            _container.WidthInVixels += 106;
            _container.HeightInVixels += 75;

            ResizeControl();

            RelativePositionInVixels = new Vector2(RelativePositionInVixels.X, 20);

            SpriteSheet sheet = SpriteSheet.GetSheet("Popover");
         
            TextBlock titleControl = new TextBlock(screen, this, "CHAT", FontSize.Large, UIConstants.TextColor) { RelativePositionInVixels = new Vector2(90, 55) };

            NineGrid textFrame = new NineGrid(screen, this, sheet.GetSprite("Messaging_Frame")) { RelativePositionInVixels = new Vector2(90, 170) };
            textFrame.WidthInVixels += 123;
            textFrame.HeightInVixels += 75;

            // The input row sits 20 below the frame; the send button is right-aligned to the
            // frame's right edge (plus 8) and the text box fills the width up to 10 before the
            // button, e.g. frame X 90 and button X 500 give a text box 400 wide.
            _textBox = new TextBox(screen, this, false) { RelativePositionInVixels = new Vector2(90, textFrame.RelativePositionInVixels.Y + textFrame.HeightInVixels + 20), HeightInVixels = 96 };
            _sendButton = new MenuButton(screen, this, "SEND");
            _sendButton.RelativePositionInVixels = new Vector2(textFrame.RelativePositionInVixels.X + textFrame.WidthInVixels - _sendButton.WidthInVixels + 8, _textBox.RelativePositionInVixels.Y - 6);
            _textBox.WidthInVixels = _sendButton.RelativePositionInVixels.X - _textBox.RelativePositionInVixels.X - 10;

            _sendButton.Clicked += (s, e) => OnSend();

            _loadingIcon = new SpinnerControl(screen, this, false);
            // The spinner sits 10 to the right of the title, centred on the title's vertical
            // middle and raised by 5.
            _loadingIcon.RelativePositionInVixels = new Vector2(titleControl.RelativePositionInVixels.X + titleControl.WidthInVixels + 10, -5 + titleControl.RelativePositionInVixels.Y + titleControl.HeightInVixels / 2 - _loadingIcon.HeightInVixels / 2);
            _loadingIcon.IsVisible = false;

            _playerName = "YOU";
            _enemyName = opponentName != null ? opponentName.ToUpper() : string.Empty;

            // Starts 6 below the frame's top and clips its children, so message items laid out
            // past its height are reached by vertical scrolling.
            _rootControl = new Control(screen, this) { RelativePositionInVixels = new Vector2(90, 176), WidthInVixels = textFrame.WidthInVixels + 2, HeightInVixels = textFrame.HeightInVixels - 8, ClipChildren = true, IsVerticalScrollEnabled = true };

            _messageHeight = 10;

            if(messages != null)
            {
                foreach(var message in messages)
                {
                    // A message counts as the local player's when its PlayerIndex equals this
                    // popup's player index; that choice picks the "YOU" label or the opponent's
                    // upper-cased name.
                    AddMessage(message.PlayerIndex == playerIndex, ScrubMessage(message.Message), message.Timestamp.ToLocalTime());
                }
            }

            // Sending stays disabled until the first fetch or a post completes; Update's finally
            // blocks turn it back on.
            _sendButton.IsEnabled = false;

            // Each move notification asks for a refresh so the opponent's messages show while the
            // popup is open.
            NotificationManager.Instance.MovePlayed += OnGameUpdated;

            Refresh();
        }

        public override void HandleKeyDown(Keys keys, GameTime gameTime)
        {
            if(keys == Keys.Enter)
            {
                OnSend();
            }
        }

        private void OnSend()
        {
            // An empty box or a post still in flight makes this a no-op, so Enter and the button
            // cannot start a second post.
            if(!string.IsNullOrEmpty(_textBox.Text) && _postMessageTask == null)
            {
                _sendButton.IsEnabled = false;
                _loadingIcon.IsVisible = true;

                var messageText = ScrubMessage(_textBox.Text);
                _postMessageTask = Task.Run(() => NetworkOperations.PostMessage(PlatformDependencies.Settings.UserId.Value, _gameId, _playerIndex, messageText));
                // The box is cleared at once, so the text shown after the post completes is
                // whatever the server's list holds, not what was typed.
                _textBox.Text = String.Empty;

                SoundManager.Instance.PlayEffect("Message");
            }
        }

        private void OnGameUpdated(object sender, MovePlayedEventArgs movePlayedEventArgs)
        {
            Refresh();
        }

        /// <summary>
        /// A fetch starts only when no fetch or post is pending; a notification that arrives
        /// meanwhile starts nothing, and the post's completion in Update calls Refresh again.
        /// </summary>
        private void Refresh()
        {
            //Refresh the round state to get the posted message
            if(_fetchMessagesTask == null && _postMessageTask == null)
            {
                _fetchMessagesTask = Task.Run(() => NetworkOperations.FetchGame(PlatformDependencies.Settings.UserId.Value, _gameId));
                _loadingIcon.IsVisible = true;
            }
        }

        private string ScrubMessage(string message)
        {
            // Normalizing comes first, so the profanity filter sees the same text the font will
            // draw.
            message = FontManager.NormalizeString(message);
            message = ProfanityFilter.RemoveProfanity(message);

            return message;
        }

        private void AddMessage(bool isPlayer, string message, DateTime timeStamp)
        {
            // Item controls stack downward: starting at 10, an item 60 tall is placed at y 10 and
            // the next at 10 + 60 + 14 = 84.
            _messageHeight = CreateMessageItemControl(isPlayer, message, timeStamp, _messageHeight);

            _rootControl.ScrollableSizeInVixels = new Vector2(_rootControl.WidthInVixels, _messageHeight);
            // The offset is zero while the content fits; with a view 300 tall and content 400 it
            // becomes -100, keeping the newest message in view.
            _rootControl.ScrollOffsetInVixels = new Vector2(0, Math.Min(0, _rootControl.HeightInVixels - _messageHeight));
        }

        private float CreateMessageItemControl(bool isPlayer, string message, DateTime timeStamp, float height)
        {
            var messageControl = new MessageItemControl(Screen, _rootControl, isPlayer, isPlayer ? _playerName : _enemyName, message, timeStamp) { RelativePositionInVixels = new Vector2(12, height) };

            height += messageControl.HeightInVixels + 14;

            return height;
        }

        public override void Close()
        {
            // Unsubscribing stops the notification manager from holding this popup and calling
            // Refresh after it closes.
            NotificationManager.Instance.MovePlayed -= OnGameUpdated;
            _textBox.IsVisible = false;

            base.Close();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if(_fetchMessagesTask != null && _fetchMessagesTask.IsCompleted)
            {
                try
                {
                    _loadingIcon.IsVisible = false;

                    // Result rethrows a failed fetch; the catch drops it, and the finally still
                    // re-enables sending and clears the task so later refreshes can run.
                    var state = _fetchMessagesTask.Result;

                    // Messages are matched by position: only indices past the local count are new,
                    // which relies on the server keeping earlier messages in the same order.
                    for(int i = _messages.Count; i < state.Messages.Count; i++)
                    {
                        var newMessage = state.Messages[i];
                        _messages.Add(newMessage);
                        AddMessage(newMessage.PlayerIndex == _playerIndex, ScrubMessage(newMessage.Message), newMessage.Timestamp.ToLocalTime());
                        SoundManager.Instance.PlayEffect("Message");
                    }
                }
                catch
                {
                    //Do nothing
                }
                finally
                {
                    _sendButton.IsEnabled = true;
                    _fetchMessagesTask = null;
                }
            }

            // A fetch still in flight may have started before the post, so the post is handled
            // only after it, and the fetch that Refresh then starts brings the sent message.
            if(_postMessageTask != null && _postMessageTask.IsCompleted && _fetchMessagesTask == null)
            {
                try
                {
                    _loadingIcon.IsVisible = false;

                    // The sent message is not appended locally: the fetch started below adds it in
                    // the server's order, after any message the opponent posted first.
                    _postMessageTask.Wait();
                }
                catch
                {
                    // A failed post is shown only locally, as a line from the player; it is not
                    // added to the message list.
                    AddMessage(true, "ERROR SENDING MESSAGE", DateTime.Now);
                    Logger.Instance.LogEvent("MessageSendFailed");
                }
                finally
                {
                    _sendButton.IsEnabled = true;
                    _postMessageTask = null;
                    // Both tasks are null by this point, so this Refresh always starts a fetch.
                    Refresh();
                }
            }
        }
    }
}
