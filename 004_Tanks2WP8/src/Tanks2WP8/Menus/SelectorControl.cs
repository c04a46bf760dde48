/*
 * A 370×220 control that shows one item of a list at a time: the item's sprite centred in a
 * container, its name in a label below, and up and down arrows to step through the list. Nothing
 * is drawn until Selection is first set, because the index starts at -1. Each change to Selection
 * rebuilds the sprite and arrows through GenerateUi and then raises SelectionChanged. Clicking the
 * centred sprite raises CenterClicked. If allowSelection is false, both arrows are disabled.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MelneLor.Controls;
using MelneLor.Misc;
using Tanks2WP8.Constants;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.GameUI;

namespace Tanks2WP8.Menus
{
    public class SelectorControl : Control
    {
        public event EventHandler SelectionChanged;
        public event EventHandler CenterClicked;

        /// <summary>
        /// Stays -1 until Selection is first set, and SelectedItem must not be read before then,
        /// because _items[-1] throws.
        /// </summary>
        private int _selectedIndex;
        private SpriteControl _currentSprite;
        private readonly TextBlock _label;
        private readonly List<SelectorItem> _items;
        private readonly SpriteControl _containerControl;
        private SpriteControl _upControl;
        private SpriteControl _downControl;
        /// <summary>
        /// When false, GenerateUi disables both arrows for every item, so only code setting
        /// Selection can change the shown item.
        /// </summary>
        private readonly bool _allowSelection;

        public SelectorControl(ControlBasedScreen parentScreen, Control parentControl, List<SelectorItem> items, bool allowSelection)
            : base(parentScreen, parentControl)
        {
            _allowSelection = allowSelection;
            _items = items;

            HeightInVixels = 220;
            WidthInVixels = 370;
            var sheet = SpriteSheet.GetSheet("NewGame");
            _containerControl = new SpriteControl(parentScreen, this, sheet.GetSprite("ItemContainer"));
            _containerControl.RelativePositionInVixels = new Vector2(112, 0);

            _label = new TextBlock(parentScreen, this, string.Empty, FontSize.Small, Constants.UIConstants.TextColor);
            _label.RelativePositionInVixels = new Vector2(190, 160);
            _label.Alignment = TextAlignment.Center;
            _selectedIndex = -1;
        }

        public int Selection
        {
            get { return _selectedIndex; }
            set
            {
                // Setting the current value again does nothing: there is no rebuild and no event.
                // The value is not range-checked here, and GenerateUi uses it directly as an index
                // into _items.
                if (value != _selectedIndex)
                {
                    _selectedIndex = value;
                    GenerateUi(value);
                    if (SelectionChanged != null)
                    {
                        SelectionChanged(this, new EventArgs());
                    }
                }
            }
        }

        public SelectorItem SelectedItem
        {
            get { return _items[Selection]; }
        }

        /// <summary>
        /// Sets the label, then replaces the item sprite and both arrows. The old arrows' Clicked
        /// handlers are detached before new arrows are created, so each arrow keeps exactly one
        /// handler.
        /// </summary>
        private void GenerateUi(int value)
        {
            _label.Text = _items[value].Name.ToUpper();
            if (_currentSprite != null)
            {
                _currentSprite.RemoveFromVisualTree();
                _upControl.RemoveFromVisualTree();
                _downControl.RemoveFromVisualTree();
                _upControl.Clicked -= OnUpClicked;
                _downControl.Clicked -= OnDownClicked;
            }

            _currentSprite = new SpriteControl(Screen, _containerControl, _items[value].Sprite);
            // Both offsets are measured against the container's width, so the vertical centring
            // assumes a square container. Example: a 200-wide container with a 120×80 sprite
            // places it at (40, 60).
            _currentSprite.RelativePositionInVixels = new Vector2(
                (_containerControl.WidthInVixels - _currentSprite.WidthInVixels) / 2,
                (_containerControl.WidthInVixels - _currentSprite.HeightInVixels) / 2);
            _currentSprite.Clicked += (s, e) =>
                                          {
                                              if (CenterClicked != null)
                                              {
                                                  CenterClicked(this, EventArgs.Empty);
                                              }
                                          };

            var sheet = SpriteSheet.GetSheet("NewGame");
            
            // The arrow is enabled only when selection is allowed and the item is not the first.
            // The same condition picks the normal or disabled sprite, so the arrow's look matches
            // its state.
            _upControl = new SpriteControl(Screen, this, sheet.GetSprite(_allowSelection && value > 0 ? "ArrowUp" : "ArrowUpDisabled"));
            _upControl.RelativePositionInVixels = new Vector2(-8, 4);
            _upControl.IsButton = true;
            _upControl.IsEnabled = _allowSelection && value > 0;
            _upControl.Clicked += OnUpClicked;

            // The down arrow is disabled on the last item. With a single item, both arrows are
            // disabled.
            _downControl = new SpriteControl(Screen, this, sheet.GetSprite(_allowSelection && value != _items.Count - 1 ? "ArrowDown" : "ArrowDownDisabled"));
            _downControl.RelativePositionInVixels = new Vector2(274, 4);
            _downControl.IsButton = true;
            _downControl.IsEnabled = _allowSelection && value != _items.Count - 1;
            _downControl.Clicked += OnDownClicked;
        }

        /// <summary>
        /// The bounds check keeps Selection inside the list even if this handler runs while the
        /// arrow should be disabled.
        /// </summary>
        private void OnDownClicked(object sender, EventArgs eventArgs)
        {
            if (Selection < _items.Count - 1)
            {
                Selection = Selection + 1;
            }
        }

        private void OnUpClicked(object sender, EventArgs eventArgs)
        {
            if (Selection > 0)
            {
                Selection = Selection - 1;
            }
        }
    }

    /// <summary>
    /// One entry in a SelectorControl. Only Sprite and Name are read there; Value, Category and
    /// UiInfo are left for whoever reads SelectedItem.
    /// </summary>
    public class SelectorItem
    {
        public Sprite Sprite { get; set; }
        public string Name { get; set; }
        public object Value { get; set; }
        public Tuple<string, string> Category { get; set; }
        public UiInfo UiInfo { get; set; }
    }
}
