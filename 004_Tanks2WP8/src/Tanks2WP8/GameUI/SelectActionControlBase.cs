/*
 * Abstract full-screen overlay for choosing an action on the map. It has a top bar with a centered
 * mode title and a bottom bar with CONFIRM and CANCEL buttons. Both bars start just off-screen,
 * the top one above the screen and the bottom one below it. GetShowAnimation slides them in;
 * GetHideAnimation removes extra controls, slides the bars out and then removes the control, and
 * Hide does the same removals at once with no animation. Subclasses must implement HandleCancel
 * and can override SetTitle and RemoveSupplementaryControls.
 */
using System;
using MelneLor.Animations;
using Tanks2WP8.Core.Animations;
using Tanks2WP8.Core.Sprites;
using Microsoft.Xna.Framework;
using MelneLor.Controls;
using MelneLor.Misc;
using Tanks2WP8.Constants;

namespace Tanks2WP8.GameUI
{
    public abstract class SelectActionControlBase : Control
    {
        /// <summary>
        /// There is no parent control, and the overlay is sized to the whole screen.
        /// </summary>
        protected SelectActionControlBase(MapControl map) : base(map.Screen, null)
        {
            Map = map;

            WidthInVixels = ResolutionProvider.SizeInVixels.X;
            HeightInVixels = ResolutionProvider.SizeInVixels.Y;

            var screen = map.Screen;
            var sheet = SpriteSheet.GetSheet("HUD");

            TopContainer = new Control(screen, this);
            var bottomAttackTop = new ThreeGrid(screen, TopContainer, sheet, "Attack_Top");
            bottomAttackTop.RelativePositionInVixels = new Vector2(0, -2);
            bottomAttackTop.WidthInVixels = ResolutionProvider.SizeInVixels.X;
            var topContainerGrid = bottomAttackTop;
            TopContainer.HeightInVixels = topContainerGrid.HeightInVixels;
            TopContainer.WidthInVixels = topContainerGrid.WidthInVixels;
            // A negative Y equal to the bar's height places the top bar entirely above the top
            // edge.
            TopContainer.RelativePositionInVixels = new Vector2(0, -topContainerGrid.HeightInVixels);

            ModeControl = new TextBlock(screen, TopContainer, " ", FontSize.Large, UIConstants.TextColor);
            ModeControl.Alignment = TextAlignment.Center;
            // Center alignment at half the screen width centers the text horizontally. Vertically
            // it is centered in the bar and raised by 8.
            ModeControl.RelativePositionInVixels = new Vector2(ResolutionProvider.SizeInVixels.X/2,
                topContainerGrid.HeightInVixels/2 - ModeControl.HeightInVixels/2 - 8);

            BottomContainer = new Control(screen, this);
            BottomContainer.WidthInVixels = ResolutionProvider.SizeInVixels.X;
            var bottomAttackBottom = new ThreeGrid(screen, BottomContainer, sheet, "Attack_Bottom");
            bottomAttackBottom.WidthInVixels = ResolutionProvider.SizeInVixels.X;
            var bottomContainerGrid = bottomAttackBottom;
            // Placing the bottom bar at the screen height puts it just below the visible area.
            BottomContainer.RelativePositionInVixels = new Vector2(0, ResolutionProvider.SizeInVixels.Y);
            BottomContainer.HeightInVixels = bottomContainerGrid.HeightInVixels;

            SubmitButton = new StyledButton(map.Screen, BottomContainer, "CONFIRM", true);
            // CONFIRM is right-aligned 90 vixels from the right edge, and CANCEL sits 5 vixels to
            // its left, both at y=39.
            SubmitButton.RelativePositionInVixels = new Vector2(WidthInVixels - 90 - SubmitButton.WidthInVixels, 39);

            CancelButton = new StyledButton(map.Screen, BottomContainer, "CANCEL", false);
            CancelButton.RelativePositionInVixels = new Vector2(SubmitButton.RelativePositionInVixels.X - 5 - CancelButton.WidthInVixels, 39);
        }

        protected StyledButton CancelButton { get; private set; }
        protected StyledButton SubmitButton { get; private set; }

        protected Control BottomContainer { get; private set; }
        protected MapControl Map { get; private set; }
        protected TextBlock ModeControl { get; private set; }
        protected Control TopContainer { get; private set; }

        public string SubmitTitle
        {
            get
            {
                return SubmitButton.Text;
            }

            set
            {
                SubmitButton.Text = value;
                // The button width depends on its text, so both buttons are repositioned with the
                // constructor's formulas after the text changes.
                SubmitButton.RelativePositionInVixels = new Vector2(WidthInVixels - 90 - SubmitButton.WidthInVixels, 39);
                CancelButton.RelativePositionInVixels = new Vector2(SubmitButton.RelativePositionInVixels.X - 5 - CancelButton.WidthInVixels, 39);
            }
        }

        public IAnimation GetShowAnimation()
        {
            // Each bar moves by its own height, down for the top bar and up for the bottom bar,
            // which is how far each one starts off-screen. The bottom bar starts 0.1 s after the
            // top bar.
            IAnimation[] showAnimation =
            {
                new ControlPositionAnimation(TopContainer, TimeSpan.FromSeconds(0.2), new Vector2(0, 0), new Vector2(0, TopContainer.HeightInVixels)),
                new ControlPositionAnimation(BottomContainer, TimeSpan.FromSeconds(0.2), new Vector2(0, 0), new Vector2(0, -BottomContainer.HeightInVixels)) {Delay = TimeSpan.FromSeconds(0.1)}
            };
            return new AnimationGroup(showAnimation);
        }

        public IAnimation GetHideAnimation()
        {
            // Runs in order: supplementary controls are removed first, then both bars slide out
            // together (this time the top bar is delayed), and the control leaves the visual tree
            // only after the slide ends.
            IAnimation[] hideAnimation =
            {
                new ActionAnimation(RemoveSupplementaryControls),
                new AnimationGroup(new ControlPositionAnimation(TopContainer, TimeSpan.FromSeconds(0.2),
                    new Vector2(0, TopContainer.HeightInVixels), new Vector2(0, 0)) {Delay = TimeSpan.FromSeconds(0.1)},
                    new ControlPositionAnimation(BottomContainer, TimeSpan.FromSeconds(0.2),
                        new Vector2(0, -BottomContainer.HeightInVixels), new Vector2(0, 0))),
                new ActionAnimation(RemoveFromVisualTree),
            };
            return new SequentialAnimations(hideAnimation);
        }

        /// <summary>
        /// Immediate form of the hide sequence, with the same two removals in the same order.
        /// </summary>
        public void Hide()
        {
            RemoveSupplementaryControls();
            RemoveFromVisualTree();
        }

        public abstract void HandleCancel();

        protected virtual void SetTitle(string title)
        {
            ModeControl.Text = title;
        }

        /// <summary>
        /// Default is a no-op, for subclasses that add nothing outside the bars.
        /// </summary>
        protected virtual void RemoveSupplementaryControls()
        {
            // Do nothing
        }
    }
}
