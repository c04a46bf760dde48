/*
 * UIConstants holds the shared text and team colors, button overlay tints, placeholder user names
 * and timing values used by the UI.
 */
using Microsoft.Xna.Framework;

namespace Tanks2WP8.Constants
{
	public static class UIConstants
	{
		public static readonly Color TextColor = new Color(255, 251, 219);
		public static readonly Color BlueColor = new Color(0, 113, 188);
		public static readonly Color RedColor = new Color(188, 8, 0);

		/// <summary>
		/// Multiplying a Color by a float scales all four channels, alpha included. For example,
		/// (10, 10, 10) at full alpha times 0.2 gives (2, 2, 2, 51), a faint translucent overlay.
		/// </summary>
		public static readonly Color ButtonPressedColor = new Color(10, 10, 10)*0.2f;
		public static readonly Color ButtonHoverColor = new Color(10, 10, 90) * 0.1f;
		public static readonly string UnknownUserName = "???";
		public static readonly string AiUserName = "AI";
		public static readonly int DoubleTapMilleseconds = 300;
		/// <summary>
		/// Both animation times are in seconds.
		/// </summary>
		public static readonly double AnimationTimeInSeconds = .3;
		public static readonly double AttackAnimationTimeInSeconds = .2;
	}
}
