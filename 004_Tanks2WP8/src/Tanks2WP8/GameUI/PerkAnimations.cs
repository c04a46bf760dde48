/*
 * Builds the large title text and icon shown when a perk activates. Each title claims one of nine
 * vertical slots held in static state, so titles that overlap in time are stacked instead of drawn
 * over each other. A slot is released when its title animation completes. Both animations fade in
 * while growing, fade out, and end by removing their control.
 */
using System;
using Tanks2WP8.Constants;
using Microsoft.Xna.Framework;
using MelneLor.Animations;
using MelneLor.Controls;
using MelneLor.Misc;
using Tanks2Engine.Perks;
using Tanks2WP8.Perks;
using ColorHelper = MelneLor.Controls.ColorHelper;

namespace Tanks2WP8.GameUI
{
    public static class PerkAnimations
    {
        /// <summary>
        /// Shared by every call on every screen; true marks a slot whose title is still animating.
        /// </summary>
        private static bool[] _slots = new bool[9];
        /// <summary>
        /// Slot handed out most recently, used to rotate through slots once all nine are taken.
        /// </summary>
        private static int _lastToAssign;

        public static IAnimation CreatePerkTitleAnimation(ControlBasedScreen screen, string title, bool isEnemy)
        {
            var titleTextBlock = new TextBlock(screen, title.ToUpper(), FontSize.Large, Color.White)
            {
                Alignment = TextAlignment.Center,
                RelativePositionInVixels = new Vector2(screen.ResolutionProvider.SizeInVixels.X / 2, screen.ResolutionProvider.SizeInVixels.Y / 2.5f),
                Opacity = 0,
                Color = ColorHelper.ModifyBrightness(!isEnemy ? UIConstants.BlueColor : UIConstants.RedColor, 1.6),
                Scale = 1.5f
            };
            var slot = 0;
            for (; slot < _slots.Length; slot++)
            {
                if (!_slots[slot])
                    break;
            }

            // With every slot busy, the slot after the last one assigned is reused. For example,
            // after slot 8 comes slot 0, so two titles can briefly share a slot.
            if (slot >= _slots.Length)
                slot = (_lastToAssign + 1) % _slots.Length;

            _slots[slot] = true;
            _lastToAssign = slot;

            // Each slot moves the title down two text heights from 1/2.5 of the screen height,
            // wrapped modulo (screen height minus one text height) to keep it on screen. Slot 3,
            // for example, adds six heights before wrapping.
            titleTextBlock.RelativePositionInVixels = new Vector2(titleTextBlock.RelativePositionInVixels.X,
                (titleTextBlock.RelativePositionInVixels.Y + titleTextBlock.HeightInVixels * 2 * slot) % (screen.ResolutionProvider.SizeInVixels.Y - titleTextBlock.HeightInVixels));
            var titleAnimation = new SequentialAnimations(new AnimationGroup
            {
                new ControlOpacityAnimation(titleTextBlock, TimeSpan.FromSeconds(1f), 0, 1f),
                new ControlScaleAnimation(titleTextBlock, TimeSpan.FromSeconds(3), 1.5f, 1.8f)
                {
                    Delay = TimeSpan.FromSeconds(0.1f),
                    EaseFunction = EaseFunction.Lerp
                },
            }, new ControlOpacityAnimation(titleTextBlock, TimeSpan.FromSeconds(0.2f), 1, 0),
                new RemoveControlAnimation(titleTextBlock));
            // Captures this call's slot. If the slot was reused while busy, whichever title
            // finishes first clears it.
            titleAnimation.Complete += (s, e) => { _slots[slot] = false; };
            return titleAnimation;
        }

        public static IAnimation CreatePerkIconAnimation(ControlBasedScreen screen, ActivePerk perk)
        {
            var iconControl = new SpriteControl(screen, null, PerkUiInfo.GetPerkUiInfo(perk).LargeSprite);
            // Centers the icon using its unscaled width and height, even though it starts at scale
            // 1.5.
            iconControl.RelativePositionInVixels = screen.ResolutionProvider.SizeInVixels / 2 - new Vector2(iconControl.WidthInVixels, iconControl.HeightInVixels) / 2;
            iconControl.Opacity = 0;
            iconControl.Scale = 1.5f;
            // The icon stays faint, reaching only 0.3 opacity while it grows from 1.5 to 5 times
            // its size over one second.
            var iconAnimation = new SequentialAnimations(new AnimationGroup
            {
                new ControlOpacityAnimation(iconControl, TimeSpan.FromSeconds(1f), 0f, 0.3f),
                new ControlScaleAnimation(iconControl, TimeSpan.FromSeconds(1), 1.5f, 5)
                {
                    Delay = TimeSpan.FromSeconds(0.1f),
                    EaseFunction = EaseFunction.Lerp
                }
            }, new ControlOpacityAnimation(iconControl, TimeSpan.FromSeconds(0.2f), 0.3f, 0),
                new RemoveControlAnimation(iconControl));

            return iconAnimation;
        }
    }
}
