/*
 * Shows a popover that lists the named contacts from RecentContactManager in a pinned section and
 * a recent section, with a tile at the top that opens an email-entry popup. The constructor makes
 * the popover taller and copies the contacts into two lists. It then builds a clipped, vertically
 * scrolling container and calls UpdateContacts, which fills that container from the two lists. Pin
 * and unpin buttons move a contact from one list to the other, report the change to the manager
 * and rebuild the container. Every way of choosing an opponent ends in OnOpponentSelected, which
 * closes the popup and then raises OpponentSelected with a Platform.Contact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelneLor.Controls;
using MelneLor.Misc;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.GameUI;
using Tanks2WP8.Contacts;

namespace Tanks2WP8.Menus
{
    public class SelectOpponentPopup : PopoverControl
    {
        /// <summary>
        /// Raised after Close has already run, with the chosen contact wrapped in
        /// SelectOpponentEventArgs.
        /// </summary>
        public event EventHandler<SelectOpponentEventArgs> OpponentSelected;
        /// <summary>
        /// Contacts shown under PINNED, in display order. The pin handler inserts at index 0, so a
        /// newly pinned contact shows first in its section.
        /// </summary>
        private readonly List<RecentContact> _pinnedContacts;
        /// <summary>
        /// Contacts shown under RECENT. The unpin handler inserts at index 0, so a newly unpinned
        /// contact shows first here.
        /// </summary>
        private readonly List<RecentContact> _recentContacts;
        /// <summary>
        /// The scroll area that UpdateContacts empties and refills. Only its children are rebuilt,
        /// so the title and frame stay in place.
        /// </summary>
        private readonly Control _rootControl;

        public SelectOpponentPopup(ControlBasedScreen screen)
            : base(screen)
        {
            // Adds 200 vixels to the popover's height, the same amount added to the friend frame
            // below, so the frame still fits inside.
            _container.HeightInVixels += 200;
            ResizeControl();

            // Contacts with a null or empty Name are dropped, because each tile shows
            // Name.ToUpper(). The IsPinned test then puts every remaining contact in exactly one
            // of the two lists.
            _pinnedContacts = RecentContactManager.Instance.Contacts.Where(c => c.IsPinned && !string.IsNullOrEmpty(c.Name)).ToList();
            _recentContacts = RecentContactManager.Instance.Contacts.Where(c => !c.IsPinned && !string.IsNullOrEmpty(c.Name)).ToList();

            var sheet = SpriteSheet.GetSheet("NewGame");

            var title = new TextBlock(screen, this, "SELECT FRIEND", FontSize.Large, Constants.UIConstants.TextColor);
            title.RelativePositionInVixels = new Microsoft.Xna.Framework.Vector2(90, 55);

            var containerControl = new NineGrid(screen, this, sheet.GetSprite("FriendContainer"));
            containerControl.RelativePositionInVixels = new Microsoft.Xna.Framework.Vector2(90, 184);
            containerControl.HeightInVixels += 200;

            var contactsContainer = new Control(screen, this);
            // The scroll area starts 6 vixels below the top of the nine-grid frame and is 12
            // vixels shorter, so 6 vixels of frame show above and below the content. It is also 2
            // vixels wider than the frame.
            contactsContainer.RelativePositionInVixels = new Microsoft.Xna.Framework.Vector2(0, 6) + containerControl.RelativePositionInVixels;
            contactsContainer.WidthInVixels = containerControl.WidthInVixels + 2;
            contactsContainer.HeightInVixels = containerControl.HeightInVixels - 12;
            // Tiles outside the area are hidden. The scroll range comes from
            // ScrollableSizeInVixels, which is set at the end of UpdateContacts.
            contactsContainer.ClipChildren = true;
            contactsContainer.IsVerticalScrollEnabled = true;
            _rootControl = contactsContainer;
            UpdateContacts();
        }

        /// <summary>
        /// Rebuilds the list top to bottom: the email tile, then the PINNED header and tiles if any
        /// exist, then the RECENT header and tiles if any exist. y holds the top of the next
        /// element. Runs from the constructor and after each pin or unpin.
        /// </summary>
        private void UpdateContacts()
        {
            // Loops over a ToList snapshot so that removing children does not change the
            // collection being enumerated.
            foreach (var child in _rootControl.Children.ToList())
            {
                child.RemoveFromVisualTree();
            }

            // Example with 100-vixel tiles and a 40-vixel font height: the email tile sits at 9,
            // the PINNED header at 9+114+18=141, and the first pinned tile at 141+46=187.
            float y = 9;
            var sheet = SpriteSheet.GetSheet("NewGame");
            var addFriendTile = new SpriteControl(Screen, _rootControl, sheet.GetSprite("FriendAddTile"));
            addFriendTile.Text = "FROM EMAIL";
            addFriendTile.TextSize = FontSize.Medium;
            addFriendTile.TextHorizontalPositionInVixels = 110f;
            addFriendTile.RelativePositionInVixels = new Microsoft.Xna.Framework.Vector2(15, y);
            addFriendTile.IsButton = true;
            // The popup is only hidden here, not closed. Whatever text is entered in the email
            // popup becomes both the Email and the Name of a new contact. Closing the email popup
            // also closes this one, even when nothing was entered.
            addFriendTile.Clicked += (s, e) =>
                                         {
                                             IsVisible = false;
                                             var screen = new AddFriendByEmailPopup(Screen);
                                             screen.Finish += (ss, opponent) =>
                                                                  {
                                                                      var contact = new Platform.Contact();
                                                                      contact.Email = opponent;
                                                                      contact.Name = opponent;
                                                                      OnOpponentSelected(contact);
                                                                  };
                                             screen.Closed += (ss, oo) => Close();
                                         };

            // Every tile moves y down by its own height plus a 14-vixel gap.
            y += addFriendTile.HeightInVixels + 14;

            if (_pinnedContacts.Count > 0)
            {
                // Each section header adds 18 vixels above itself. After the header, y moves down
                // by the measured height of "j" in the medium font plus 6.
                y += 18;
                var pinned = new TextBlock(Screen, _rootControl, "PINNED", FontSize.Medium, Constants.UIConstants.TextColor);
                pinned.RelativePositionInVixels = new Microsoft.Xna.Framework.Vector2(15, y);
                y += GameOptionHelpers.MeasureStringInVixels(FontManager.Instance.GetFont(FontSize.Medium), "j",
                                                             ResolutionProvider).Y + 6;

                foreach (var contact in _pinnedContacts)
                {
                    var pinnedTile = new SpriteControl(Screen, _rootControl, sheet.GetSprite("FriendPinTile"));
                    pinnedTile.Text = contact.Name.ToUpper();
                    pinnedTile.TextSize = FontSize.Medium;
                    pinnedTile.TextHorizontalPositionInVixels = 110f;
                    pinnedTile.RelativePositionInVixels = new Microsoft.Xna.Framework.Vector2(15, y);
                    pinnedTile.IsButton = true;
                    // The new contact copies only Name and PublicId, so its Email is not set,
                    // unlike the contact built in the email path.
                    pinnedTile.Clicked += (s, e) =>
                                              {
                                                  var screen = new Platform.Contact();
                                                  screen.Name = contact.Name;
                                                  screen.PublicId = contact.PublicId;
                                                  OnOpponentSelected(screen);
                                              };

                    var unpinButton = new SpriteControl(Screen, pinnedTile, sheet.GetSprite("FriendUnpinButton"));
                    // Places the button 6 vixels in from the tile's right edge, centred vertically
                    // and raised by 1 vixel. It is a child of the tile, so these coordinates are
                    // relative to the tile.
                    unpinButton.RelativePositionInVixels = new Microsoft.Xna.Framework.Vector2(pinnedTile.WidthInVixels - 6 - unpinButton.WidthInVixels, -1 + (pinnedTile.HeightInVixels/2) - (unpinButton.HeightInVixels/2));
                    unpinButton.IsButton = true;
                    var contactToMove = contact;
                    unpinButton.Clicked += (s, e) =>
                                               {
                                                   // Clears the flag, tells the manager, moves the
                                                   // contact to the front of the recent list, then
                                                   // rebuilds. The rebuild removes the tile this button
                                                   // sits on.
                                                   contactToMove.IsPinned = false;
                                                   RecentContactManager.Instance.OnPinStateUpdated();
                                                   _pinnedContacts.Remove(contactToMove);
                                                   _recentContacts.Insert(0, contactToMove);
                                                   UpdateContacts();
                                               };
                    y += pinnedTile.HeightInVixels + 14;
                }
            }

            if (_recentContacts.Count > 0)
            {
                y += 18;
                var recent = new TextBlock(Screen, _rootControl, "RECENT", FontSize.Medium, Constants.UIConstants.TextColor);
                recent.RelativePositionInVixels = new Microsoft.Xna.Framework.Vector2(15, y);
                y += GameOptionHelpers.MeasureStringInVixels(FontManager.Instance.GetFont(FontSize.Medium), "j",
                                                             ResolutionProvider).Y + 6;

                foreach (var contact in _recentContacts)
                {
                    var recentTile = new SpriteControl(Screen, _rootControl, sheet.GetSprite("FriendRecentTile"));
                    recentTile.Text = contact.Name.ToUpper();
                    recentTile.TextSize = FontSize.Medium;
                    recentTile.TextHorizontalPositionInVixels = 110f;
                    recentTile.RelativePositionInVixels = new Microsoft.Xna.Framework.Vector2(15, y);
                    recentTile.IsButton = true;
                    recentTile.Clicked += (s, e) =>
                    {
                        var opponent = new Platform.Contact();
                        opponent.Name = contact.Name;
                        opponent.PublicId = contact.PublicId;
                        OnOpponentSelected(opponent);
                    };

                    var pinButton = new SpriteControl(Screen, recentTile, sheet.GetSprite("FriendPinButton"));
                    pinButton.RelativePositionInVixels = new Microsoft.Xna.Framework.Vector2(recentTile.WidthInVixels - 6 - pinButton.WidthInVixels, -1 + (recentTile.HeightInVixels / 2) - (pinButton.HeightInVixels / 2));
                    pinButton.IsButton = true;
                    var contactToMove = contact;
                    pinButton.Clicked += (s, e) =>
                    {
                        // Mirrors unpinning: sets the flag, notifies the manager, moves the
                        // contact to the front of the pinned list, then rebuilds.
                        contactToMove.IsPinned = true;
                        RecentContactManager.Instance.OnPinStateUpdated();
                        _pinnedContacts.Insert(0, contactToMove);
                        _recentContacts.Remove(contactToMove);
                        UpdateContacts();
                    };

                    y += recentTile.HeightInVixels + 14;
                }
            }

            // The final y is the full content height, including the 14-vixel gap after the last
            // tile. The width equals the container's, so only vertical scrolling has any range.
            _rootControl.ScrollableSizeInVixels = new Microsoft.Xna.Framework.Vector2(_rootControl.WidthInVixels, y);
        }

        /// <summary>
        /// Because Close runs first, event handlers already see the popup closed. When nothing is
        /// subscribed, no event is raised.
        /// </summary>
        private void OnOpponentSelected(Platform.Contact opponent)
        {
            Close();

            if (OpponentSelected != null)
            {
                OpponentSelected(this, new SelectOpponentEventArgs(opponent));
            }
        }
    }

    /// <summary>
    /// Holds the contact picked in SelectOpponentPopup. It is a Platform.Contact built from the
    /// chosen entry, not the stored RecentContact.
    /// </summary>
    public class SelectOpponentEventArgs : System.EventArgs
    {
        public SelectOpponentEventArgs(Platform.Contact opponent)
        {
            Opponent = opponent;
        }

        public Platform.Contact Opponent { get; set; }
    }
}
