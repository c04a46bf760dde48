/*
 * Fills the control's absolute pixel bounds with one color by stretching the screen manager's
 * blank texture, then hands drawing on to the base control.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace MelneLor.Controls
{
	public class RectangleControl : Control
	{
		public RectangleControl(ControlBasedScreen screen, Control parent)
			: base(screen, parent) { }

		protected override void Draw(GameTime gameTime)
		{
			SpriteBatch spriteBatch = this.GameScreen.ScreenManager.SpriteBatch;
			Texture2D blankTexture = this.GameScreen.ScreenManager.BlankTexture;
			// Multiplying by Opacity scales alpha and color channels alike.
			spriteBatch.Draw(blankTexture, this.AbsoluteBoundsInPixels, this.Color * this.Opacity);
			base.Draw(gameTime);
		}
	}
}
