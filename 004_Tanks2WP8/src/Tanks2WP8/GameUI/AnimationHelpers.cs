/*
 * Converts map cell positions into on-screen vixel coordinates and builds an animation that
 * scrolls the map horizontally so a cell stays clear of the left and right edges. Scrolling moves
 * only X, and its duration grows with the distance scrolled.
 */
using Microsoft.Xna.Framework;
using MelneLor.Animations;
using Tanks2Engine.Maps;
using Tanks2WP8.Constants;

namespace Tanks2WP8.GameUI
{
  public static class AnimationHelpers
  {
    public static IAnimation ScrollMapPositionOnScreen(MapPosition position, MapControl map)
    {
      Vector2 pos = map.GetCellPositionInVixels(position);
      Vector2 scroll = map.ScrollOffsetInVixels;

      // The cell's on-screen X is scroll plus cell X. For example, pos.X=300 and scroll.X=-250
      // give 50, which is below 108. The new offset is then 108-300=-192, and the animation lasts
      // AnimationTime*58/108.
      if (scroll.X + pos.X < 108)
      {
        Vector2 newScroll = new Vector2(System.Math.Min(0, 108 - pos.X),
          map.ScrollOffsetInVixels.Y);
        return new ControlPositionAnimation(map,
          System.TimeSpan.FromSeconds(UIConstants.AnimationTimeInSeconds *
          (newScroll.X - map.ScrollOffsetInVixels.X) / 108),
          map.ScrollOffsetInVixels, newScroll);
      }
      else if (scroll.X + pos.X > map.WidthInVixels - 216)
      {
        // Max stops the offset from going past the map's right end, at -(ScrollableSize.X-Width).
        Vector2 newScroll = new Vector2(
          System.Math.Max(-map.ScrollableSizeInVixels.X + map.WidthInVixels, 
          map.WidthInVixels - 216 - pos.X), map.ScrollOffsetInVixels.Y);

        return new ControlPositionAnimation(map,
          System.TimeSpan.FromSeconds(UIConstants.AnimationTimeInSeconds *
          (map.ScrollOffsetInVixels.X - newScroll.X) / 108),
          map.ScrollOffsetInVixels, newScroll);
      }
      else
      {
        // A zero-length animation lets callers handle every case the same way, even when no scroll
        // is needed.
        return new Animation(map.Screen, System.TimeSpan.Zero);
      }
    }

    public static Vector2 PositionFromMapTarget(MapPosition mapPosition,
      MapControl map)
    {
      return map.GetCellPositionInVixels(mapPosition) +
        map.ScrollOffsetInVixels + 54 * Vector2.One;
    }

    public static Vector2 RelativeControlPositionFromMapTarget(MelneLor.Controls.Control home,
      MapPosition controlPosition, MapPosition offsetPosition, MapControl map)
    {
      // Both positions share the same scroll offset, so the difference does not depend on
      // scrolling.
      Vector2 arrowPos = map.GetCellPositionInVixels(offsetPosition);
      Vector2 thisPos = map.GetCellPositionInVixels(controlPosition);
      
      return arrowPos - thisPos;
    }

    public static double AngleBetween(this Vector2 vector, Vector2 anotherVector)
    {
      // The X difference is negated before Atan2 and the result is shifted by π/2. For a target at
      // (1,0) from the origin, this gives π/2-π=-π/2.
      return MathHelper.PiOver2
        + -System.Math.Atan2(anotherVector.Y - vector.Y, -(anotherVector.X - vector.X));
    }
  }
}
