/*
 * Shows a popover that lists the platform's contacts as clickable tiles inside a clipped,
 * vertically scrolling panel. The constructor takes a snapshot of the contacts and builds the
 * title, the container frame and the scroll root, then fills the list. UpdateContacts rebuilds the
 * tiles and sets the scroll height from the running y offset. Clicking a tile closes the popup and
 * then raises ContactSelected with that contact.
 */
using System.Collections.Generic;
using MelneLor.Controls;
using MelneLor.Misc;
using Microsoft.Xna.Framework;
using System;
using System.Linq;
using Tanks2WP8.Core.Misc;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Platform;
using Tanks2WP8.Constants;
using Tanks2WP8.GameUI;

namespace Tanks2WP8.Menus
{
	public class AddFriendPopup : PopoverControl
	{
		private readonly List<Contact> _contacts;
		public event EventHandler<SelectOpponentEventArgs> ContactSelected;
		
		private readonly Control _rootControl;
		public AddFriendPopup(ControlBasedScreen screen) : base(screen)
		{
            Tanks2Engine.Utilities.Logger.Instance.LogEvent("GoToAddFriend");
			_contacts = new List<Contact>();
			// The list is filled once here, so contacts that change on the platform afterwards are
			// not shown.
			_contacts.AddRange(PlatformDependencies.ContactInfo.Contacts);

			var sheet = SpriteSheet.GetSheet("NewGame");

            var title = new TextBlock(screen, this,
                                               "ADD FRIEND", FontSize.Large,
                                               UIConstants.TextColor)
            {
                RelativePositionInVixels = new Vector2(90, 55)
            };

			var listContainer = new NineGrid(screen, this, sheet.GetSprite("FriendContainer"))
            {
                RelativePositionInVixels = new Vector2(90, 184)
            };

			// The scroll root is a sibling of the container frame. It sits 6 vixels below the
			// frame's top and is 12 vixels shorter, so it stays inside the frame, and ClipChildren
			// hides tiles scrolled past its edges.
			_rootControl = new Control(screen, this)
            {
                RelativePositionInVixels = new Vector2(0, 6) + listContainer.RelativePositionInVixels,
                WidthInVixels = listContainer.WidthInVixels + 2,
                HeightInVixels = listContainer.HeightInVixels - 12,
                ClipChildren = true,
                IsVerticalScrollEnabled = true
            };
			UpdateContacts();
		}

		private void UpdateContacts()
		{
			// Iterates over a copy because removing children changes the collection being
			// enumerated.
			foreach (var child in _rootControl.Children.ToList())
			{
				child.RemoveFromVisualTree();
			}
			float y = 9;
			var sheet = SpriteSheet.GetSheet("NewGame");
			// With no contacts, a single message line is shown, and y advances by the measured
			// height of one character plus 6 vixels.
			if (_contacts.Count < 1)
			{
				var selectInstructions = new TextBlock(Screen, _rootControl, "No contacts found", FontSize.Medium, UIConstants.TextColor)
                {
                    RelativePositionInVixels = new Vector2(15, y)
                };
				y += GameOptionHelpers.MeasureStringInVixels(FontManager.Instance.GetFont(FontSize.Medium), "j", ResolutionProvider).Y + 6;
			}
			foreach (var contact in _contacts)
			{
				var contactTile = new SpriteControl(Screen, _rootControl, sheet.GetSprite("FriendContactTile"))
				                  	{
				                  		Text = contact.Name.ToUpper(),
				                  		TextSize = FontSize.Medium,
										TextHorizontalPositionInVixels = 110,
				                  		RelativePositionInVixels = new Vector2(15, y),
				                  		IsButton = true
				                  	};
				// Each iteration captures its own contact, so every tile reports the contact it
				// displays.
				contactTile.Clicked += (s, e) => OnContactSelected(contact);
				y += contactTile.HeightInVixels + 14;
			}
			// The scrollable height is the final y, which covers every tile and the 14-vixel gaps
			// between them.
			_rootControl.ScrollableSizeInVixels = new Vector2(_rootControl.WidthInVixels, y);
		}

		private void OnContactSelected(Contact opponent)
		{
			// The popup closes before ContactSelected is raised, so handlers run after it is gone.
			// Nothing is raised when there are no subscribers.
			Close();
			if (ContactSelected != null)
			{
				ContactSelected(this, new SelectOpponentEventArgs(opponent));
			}
		}
	}
}
