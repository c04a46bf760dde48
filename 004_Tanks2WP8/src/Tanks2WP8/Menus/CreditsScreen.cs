/*
 * Builds the whole credits menu in the constructor. A centered panel holds a back button, a title,
 * a clipped list of credit entries that scrolls vertically, and a row of link buttons along its
 * bottom. Each credit entry is a heading and body pair, laid out top to bottom by a running Y
 * offset, and that same offset sets how far the list can scroll. The back button and the links
 * only attach click handlers; the links open external pages through the platform navigation
 * service when tapped.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using MelneLor.Controls;
using MelneLor.Misc;
using Tanks2Engine.Utilities;
using Sprite = Tanks2WP8.Core.Sprites.Sprite;
using SpriteSheet = Tanks2WP8.Core.Sprites.SpriteSheet;
using Tanks2WP8.Constants;
using Tanks2WP8.Platform;

namespace Tanks2WP8.Menus
{
    public class CreditsScreen : MenuScreen
    {
        /// <summary>
        /// Clipped, scrollable parent of every credit text block; its ScrollableSizeInVixels grows
        /// as entries are added in the constructor.
        /// </summary>
        private readonly Control _rootControl;

        public CreditsScreen(MenuBackgroundScreen background) :
            base(background)
        {
            Logger.Instance.LogEvent("GoToCreditsScreen");

            // Tap drives the buttons, while Flick and FreeDrag are enabled alongside the
            // vertically scrollable credit list.
            EnabledGestures = GestureType.Tap | GestureType.Flick | GestureType.FreeDrag;

            var spriteSheet = SpriteSheet.GetSheet("Settings");
            var spriteSheetMenus = SpriteSheet.GetSheet("Menus");

            var container = new NineGrid(this, RootControl, spriteSheet.GetSprite("SettingsContainer"));
            // Centers the panel horizontally: for example, a 900-vixel-wide panel on a
            // 1080-vixel-wide screen gets X = 90, while Y stays fixed at 250.
            container.RelativePositionInVixels =
                new Vector2((ResolutionProvider.SizeInVixels.X - container.WidthInVixels) / 2f, 250f);

            SpriteControl backButton = new SpriteControl(this, container, spriteSheetMenus.GetSprite("BackButton"));
            backButton.RelativePositionInVixels = new Vector2(94, 42);
            backButton.IsButton = true;
            backButton.Clicked += (s, e) => HandleBack(false);

            TextBlock titleBlock = new TextBlock(this, container, "CREDITS", FontSize.Large, UIConstants.TextColor);
            titleBlock.RelativePositionInVixels = new Vector2(235, 60);

            var rightColumn = SpriteSheet.GetSheet("NewGame");
            var friendContainer = new NineGrid(this, container, rightColumn.GetSprite("FriendContainer"));
            friendContainer.RelativePositionInVixels = new Vector2(99, 194);
            // Grows the inner frame beyond its sprite's natural size before the scroll area is
            // sized from it, so these lines must stay ahead of the _rootControl sizing below.
            friendContainer.WidthInVixels += 133;
            friendContainer.HeightInVixels += 160;

            _rootControl = new Control(this, friendContainer);
            _rootControl.RelativePositionInVixels = new Vector2(0, 6);
            _rootControl.WidthInVixels = friendContainer.WidthInVixels + 2;
            _rootControl.HeightInVixels = friendContainer.HeightInVixels - 18;
            // Clipping keeps scrolled text from drawing outside the frame; the scroll area is 2
            // vixels wider and 18 shorter than the frame, offset 6 down.
            _rootControl.ClipChildren = true;
            _rootControl.IsVerticalScrollEnabled = true;

            // Running top edge for the next text block inside the scroll area, starting 22 vixels
            // down.
            float posY = 22;

            var creditInfo = new List<string[]>();
            // Each entry is {heading, body}; a null or empty heading, as in this first entry, lays
            // out the body alone.
            creditInfo.Add(new[] { null, "Copyright 2014 Example Studio, LLC" });
            creditInfo.Add(new[]
            {
                "Developer", "Example Studio"
            }
                );
            creditInfo.Add(new[]
            {
                "Unit artist", "Person 1"
            }
                );
            creditInfo.Add(new[]
            {
                "Terrain artist", "Person 1"
            }
                );
            creditInfo.Add(new[]
            {
                "Combat sound effects", "http://www.freesfx.co.uk"
            }
                );
            creditInfo.Add(new[]
            {
                "Voice actors",
                "Person 2, "
                + "Person 3, "
                + "Person 4, "
                + "Person 5, "
                + "Person 6, "
                + "Person 7"
            }
                );
            creditInfo.Add(new[]
            {
                "Alpha testers",
                "Person 8, " +
                "Person 4, " +
                "Person 5, " +
                "Person 9"
            }
                );
            creditInfo.Add(new[]
            {
                "Beta testers",
                "Person 3, " +
                "Person 10, " +
                "Person 11, " +
                "Person 12, " +
                "Person 13, " +
                "Person 14, " +
                "Person 15, " +
                "Person 16, " +
                "Person 6, " +
                "Person 17, " +
                "Person 18, " +
                "Person 19, " +
                "Person 20, " +
                "Person 21, " +
                "Person 22, " +
                "Person 23, " +
                "Person 7, " +
                "Person 24, " +
                "Person 25, " +
                "Person 26, " +
                "Person 26, " +
                "Person 27"
            }
                );

            foreach (string[] iTitleInfo in creditInfo)
            {
                if (!string.IsNullOrEmpty(iTitleInfo[0]))
                {
                    // A heading is drawn upper-cased and pushes its body down by the heading's
                    // height plus 5 vixels.
                    var lineTitle = new TextBlock(this, _rootControl, iTitleInfo[0].ToUpper(), FontSize.Medium,
                        UIConstants.TextColor);
                    lineTitle.RelativePositionInVixels = new Vector2(28, posY);

                    posY += lineTitle.HeightInVixels + 5;
                }

                // WrapText measures with the font directly, so the 900-vixel width is converted to
                // pixels first; the wrapped body may span several lines and its block's height
                // grows with them.
                var lineInfo = new TextBlock(this, _rootControl,
                    iTitleInfo[1].WrapText(FontSize.Small, ResolutionProvider.VixelToPixel(900)), FontSize.Small,
                    UIConstants.TextColor);
                lineInfo.RelativePositionInVixels = new Vector2(28, posY);

                // Rewritten on every pass, so after the loop the scrollable height ends exactly at
                // the bottom of the last body block, without the trailing 45-vixel gap.
                _rootControl.ScrollableSizeInVixels = new Vector2(_rootControl.WidthInVixels,
                    posY + lineInfo.HeightInVixels);

                posY += lineInfo.HeightInVixels + 45;
            }

            // The link row sits at a fixed Y in the outer panel rather than following posY,
            // because the credit list scrolls inside its own clipped area.
            posY = 933;
            var websiteButton = new MenuButton(this, container, "WEBSITE");
            websiteButton.RelativePositionInVixels = new Vector2(86, posY);
            websiteButton.Clicked += (s, e) => PlatformDependencies.Navigation.OpenUrl("http://www.studio-site.example");

            SpriteControl fbIcon = new SpriteControl(this, container, spriteSheet.GetSprite("FacebookIcon"));
            // Each icon is placed to the right of the previous control with a 20-vixel gap, so
            // moving the website button moves all three.
            fbIcon.RelativePositionInVixels = websiteButton.RelativePositionInVixels +
                                              new Vector2(websiteButton.WidthInVixels + 20, 0);
            fbIcon.IsButton = true;
            fbIcon.Clicked += (s, e) => PlatformDependencies.Navigation.OpenUrl("http://www.facebook.com/examplestudio");

            SpriteControl twitterIcon = new SpriteControl(this, container, spriteSheet.GetSprite("TwitterIcon"));
            twitterIcon.RelativePositionInVixels = fbIcon.RelativePositionInVixels +
                                                   new Vector2(fbIcon.WidthInVixels + 20, 0);
            twitterIcon.IsButton = true;
            twitterIcon.Clicked += (s, e) => PlatformDependencies.Navigation.OpenUrl("http://www.twitter.com/examplestudio");

            // Outer panel height is set last so it wraps the link row with 70 vixels of space
            // below it.
            container.HeightInVixels = posY + websiteButton.HeightInVixels + 70;
        }
    }
}
