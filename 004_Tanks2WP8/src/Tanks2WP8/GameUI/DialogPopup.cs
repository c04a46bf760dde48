/*
 * Builds a message popover with a large title, a wrapped message, and optionally an action button
 * with a Cancel button beside it, then sizes its container to fit the content. The short
 * constructor shows only the title and message. Pressing the action button closes the popup and
 * then raises ActionPressed; Cancel only closes it.
 */
namespace Tanks2WP8.GameUI
{
    using System;
    using Microsoft.Xna.Framework;
    using MelneLor.Controls;
    using MelneLor.Misc;
    using Tanks2WP8.Constants;
    using Tanks2WP8.Menus;

    public class DialogPopup : PopoverControl
    {
        public DialogPopup(ControlBasedScreen screen, string title, string message) 
            : this(screen, title, message, null, false)
        {
        }

        public DialogPopup(ControlBasedScreen screen, string title, string message, string actionButton, bool cancelButton)
            : base(screen, false)
        {
            var descriptionTop = 0f;

            var titleText = new TextBlock(screen, this, title.ToUpper(), FontSize.Large, UIConstants.TextColor);
            titleText.RelativePositionInVixels = new Vector2(90f, 55f);

            // The message is wrapped at the pixel width of 700 vixels in the medium font and
            // starts 30 vixels below the bottom of the title.
            var messageText = new TextBlock(screen, this, GameOptionHelpers.WrapText(message, FontSize.Medium, ResolutionProvider.VixelToPixel(700f)), FontSize.Medium, UIConstants.TextColor);
            messageText.RelativePositionInVixels = new Vector2(90f, titleText.RelativePositionInVixels.Y + titleText.HeightInVixels + 30f);

            {
                // descriptionTop tracks the bottom of the lowest element so far, either the
                // message or the action button, and the container height adds a 70 margin to it. A
                // message ending at y 300 with an 80-high button puts the button at 355, its
                // bottom at 435 and the container height at 505.
                descriptionTop = messageText.RelativePositionInVixels.Y + messageText.HeightInVixels;
                if (!String.IsNullOrEmpty(actionButton))
                {
                    var actualButton = new StyledButton(screen, this, actionButton.ToUpper(), true);
                    actualButton.RelativePositionInVixels = new Vector2(82f, messageText.RelativePositionInVixels.Y + messageText.HeightInVixels + 55f);
                    actualButton.Clicked += (s, e) =>
                    {
                        this.Close();
                        if (this.ActionPressed != null)
                        {
                            this.ActionPressed(this, EventArgs.Empty);
                        }
                    };

                    // Cancel is added only alongside an action button; without one, cancelButton
                    // has no effect.
                    if (cancelButton)
                    {
                        var secondActionButton = new StyledButton(screen, this, "CANCEL", false);
                        secondActionButton.RelativePositionInVixels = new Vector2(actualButton.RelativePositionInVixels.X + actualButton.WidthInVixels + 5f, actualButton.RelativePositionInVixels.Y);
                        secondActionButton.Clicked += (s, e) => this.Close();
                    }

                    descriptionTop = actualButton.RelativePositionInVixels.Y + actualButton.HeightInVixels;
                }

                this._container.HeightInVixels = descriptionTop + 70f;
                this.ResizeControl();
            }
        }

        //- events -----------------------------------
        public event EventHandler ActionPressed;
    }
}
