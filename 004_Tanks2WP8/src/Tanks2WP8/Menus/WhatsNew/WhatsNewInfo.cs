/*
 * Defines one release-notes entry and a popover that lists the entries newer than a given version.
 * Each entry appears as a title followed by bulleted, wrapped lines inside a clipped scrolling
 * panel. The y offset grows with each line's height, and the final value becomes the panel's
 * scroll height.
 */
using MelneLor.Controls;
using Tanks2WP8.Core.Misc;
using Tanks2WP8.Core.Sprites;
using MelneLor.Misc;
using Tanks2WP8.Constants;
using Tanks2WP8.GameUI;
using Microsoft.Xna.Framework;
using Tanks2Engine.Utilities;

namespace Tanks2WP8.Menus.WhatsNew
{
    public class WhatsNewInfo
    {
        public int NewInVersion { get; set; }
        public string Title { get; set; }
        public string[] Description { get; set; }
    }

    public class WhatsNewPopup : PopoverControl
    {
        /// <summary>
        /// Shows only entries whose NewInVersion is greater than upToVersion.
        /// </summary>
        public WhatsNewPopup(ControlBasedScreen parentScreen, int upToVersion) : base(parentScreen, true)
        {
            Logger.Instance.LogEvent("GoToWhatsNew");
            var title = new TextBlock(parentScreen, this,
                                               "WHAT'S NEW", FontSize.Large,
                                               UIConstants.TextColor)
            {
                RelativePositionInVixels = new Vector2(90, 55)
            };

            var sheet = SpriteSheet.GetSheet("NewGame");

            var listContainer = new SpriteControl(parentScreen, this, sheet.GetSprite("FriendContainer"))
            {
                RelativePositionInVixels = new Vector2(90, 184)
            };

            // Unlike the friend list, this scroll panel is a child of the container, positioned 6
            // vixels inside it.
            var listParent = new Control(parentScreen, listContainer)
            {
                RelativePositionInVixels = new Vector2(0, 6),
                WidthInVixels = listContainer.WidthInVixels + 2,
                HeightInVixels = listContainer.HeightInVixels - 12,
                ClipChildren = true,
                IsVerticalScrollEnabled = true
            };

            float y = 20;
            foreach (var entry in WhatsNewHistory.WhatsNew)
            {
                // Everything after the first entry that is not newer is skipped. For example,
                // upToVersion 9 shows the version 10 entry, while 10 shows nothing and leaves the
                // scroll height at 20.
                if (entry.NewInVersion <= upToVersion)
                {
                    break;
                }
                title = new TextBlock(parentScreen, listParent,
                                               entry.Title, FontSize.Medium,
                                               UIConstants.TextColor)
                {
                    RelativePositionInVixels = new Vector2(20, y)
                };
                y += title.HeightInVixels + 10;
                foreach (var item in entry.Description)
                {
                    var bullet = new TextBlock(parentScreen, listParent,
                                               "*", FontSize.Medium,
                                               UIConstants.TextColor);
                    // The bullet is nudged down by a tenth of its own height.
                    bullet.RelativePositionInVixels = new Vector2(25, y + 0.10f * bullet.HeightInVixels);
                    // Text wraps to the container width minus 80 vixels, converted to pixels, and
                    // starts 5 vixels right of the bullet.
                    title = new TextBlock(parentScreen, listParent, GameOptionHelpers.WrapText(item, FontSize.Small, ResolutionProvider.VixelToPixel(listContainer.WidthInVixels - 80)),
                                               FontSize.Small, UIConstants.TextColor)
                    {
                        RelativePositionInVixels = new Vector2(25 + bullet.WidthInVixels + 5, y)
                    };
                    
                    y += title.HeightInVixels + 14;
                }
                // Adds a 23-vixel gap between entries.
                y += 23;
            }

            listParent.ScrollableSizeInVixels = new Vector2(listParent.WidthInVixels, y);
        }
    }
}
