/*
 * Shows a modal popup: a black mask fades to half opacity over 0.4 seconds, behind a nine-grid
 * panel with a close button. Each update disables every control that comes before this one in the
 * screen's control list. Closing re-enables those controls back to and including the nearest
 * earlier popover, removes this popup and then raises Closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tanks2WP8.Core.Sprites;
using MelneLor.Controls;
using MelneLor.Animations;
using Microsoft.Xna.Framework;

namespace Tanks2WP8.GameUI
{
  public class PopoverControl : Control
  {
    protected readonly NineGrid _container;
    protected readonly SpriteControl _closeButton;
    protected readonly RectangleControl _mask;

    public PopoverControl(ControlBasedScreen parentScreen)
      : this(parentScreen, true)
    { }

    public PopoverControl(ControlBasedScreen parentScreen, bool tall)
      : base(parentScreen)
    {
      Sprite sprite = tall ? SpriteSheet.GetSheet("Popover2").GetSprite("Popover") : SpriteSheet.GetSheet("Menus").GetSprite("PopoverShort");

      _mask = new RectangleControl(parentScreen, this);
      _mask.Color = Microsoft.Xna.Framework.Color.Black;
      _mask.Opacity = 0;
      // At 1.5 times the screen size, and offset in ResizeControl, the mask reaches past every
      // screen edge.
      _mask.WidthInVixels = ResolutionProvider.SizeInVixels.X * 1.5f;
      _mask.HeightInVixels = ResolutionProvider.SizeInVixels.Y * 1.5f;

      _container = new NineGrid(parentScreen, this, sprite);

      _closeButton = new SpriteControl(parentScreen, this, SpriteSheet.GetSheet("Popover").GetSprite("Popover_Close"));
      _closeButton.IsButton = true;
      _closeButton.Clicked += (s, e) => { this.Close(); };

      // This must run after the container and close button exist, because it reads their sizes.
      this.ResizeControl();

      new ControlOpacityAnimation(_mask, TimeSpan.FromSeconds(0.4), 0, 0.5f).Start();
    }

    public void ResizeControl()
    {
      this.WidthInVixels = _container.WidthInVixels;
      this.HeightInVixels = _container.HeightInVixels;

      // For a 480x800 screen and a 400x500 panel, the position is (40, -20 + 100) = (40, 80).
      this.RelativePositionInVixels = new Vector2((ResolutionProvider.SizeInVixels.X - this.WidthInVixels) / 2, -20 + (ResolutionProvider.SizeInVixels.Y - this.HeightInVixels) / 3);

      _closeButton.RelativePositionInVixels = new Vector2(_container.WidthInVixels - _closeButton.WidthInVixels - 15, 12);
      // The mask's absolute position becomes -0.25 times the popup position, for example (-10,
      // -20).
      _mask.RelativePositionInVixels = -1 * RelativePositionInVixels * 1.25f;
    }

    public override void Update(GameTime gameTime)
    {
      base.Update(gameTime);

      List<Control> controls = new List<Control>(Screen.Controls.ToArray());
      for (int i = 0; i < controls.Count; i++)
      {
        if (controls[i] == this)
          break;

        // This runs every frame, so controls added before this popup later are disabled too.
        controls[i].IsEnabled = false;
      }
    }

    public event EventHandler Closed;
    public virtual void Close()
    {
      List<Control> controls = new List<Control>(Screen.Controls.ToArray());

      // Re-enable the controls below, up to the previous popover
      int index = controls.IndexOf(this);
      // If this popup is not in the list, the index is -1 and nothing is re-enabled.
      for (int i = index - 1; i > -1; i--)
      {
        controls[i].IsEnabled = true;
        if (controls[i] is PopoverControl)
          break;
      }

      this.RemoveFromVisualTree();

      if (Closed != null)
        Closed(this, new EventArgs());
    }
  }
}
