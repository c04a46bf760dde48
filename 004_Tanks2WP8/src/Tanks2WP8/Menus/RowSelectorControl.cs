using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MelneLor.Controls;
using MelneLor.Misc;
using Tanks2WP8.Constants;
using Tanks2WP8.GameUI;

namespace Tanks2WP8.Menus
{
    /// <summary>
    /// One row of a game setup page: a label and a button showing the chosen item. Tapping the
    /// button raises Invoked and, when selection is allowed, opens a popover listing the items
    /// (grouped under their categories) to choose from. Locked items can't be chosen.
    /// </summary>
    public class RowSelectorControl : Control
    {
        public event EventHandler<SelectorItem> SelectionChanged;
        public event EventHandler Invoked;

        private const float ButtonX = 420;

        private readonly string _label;
        private readonly bool _allowSelection;
        private List<SelectorItem> _items;
        private int _selection = -1;
        private string _displayOverride;

        public RowSelectorControl(ControlBasedScreen screen, Control parent, string label, List<SelectorItem> items, bool allowSelection)
            : base(screen, parent)
        {
            _items = items;
            _label = label;
            _allowSelection = allowSelection;

            var labelBlock = new TextBlock(screen, this, label, FontSize.Medium, UIConstants.TextColor);
            CreateButton(" ");
            labelBlock.RelativePositionInVixels = new Vector2(0, 5 + Button.HeightInVixels / 2 - labelBlock.HeightInVixels / 2);
            HeightInVixels = Button.HeightInVixels;
        }

        /// <summary>
        /// A row that only shows a fixed value.
        /// </summary>
        public RowSelectorControl(ControlBasedScreen screen, Control parent, string label, string fixedValue)
            : this(screen, parent, label, new List<SelectorItem> { new SelectorItem { Name = fixedValue } }, false)
        {
            Selection = 0;
        }

        public MenuButton Button { get; private set; }

        public int Selection
        {
            get { return _selection; }
            set
            {
                // As in SelectorControl, setting the current index again raises nothing.
                if (value != _selection)
                {
                    Choose(value);
                }
            }
        }

        public SelectorItem SelectedItem
        {
            get { return _items[_selection]; }
            set { Selection = _items.IndexOf(value); }
        }

        /// <summary>
        /// Replaces the items (their lock state may have changed) and keeps the selected index.
        /// </summary>
        public List<SelectorItem> Items
        {
            set
            {
                _items = value;
                ShowSelection();
            }
        }

        /// <summary>
        /// Shows text in place of the selected item's name until an item is chosen again.
        /// </summary>
        public void OverrideDisplayValue(string value)
        {
            _displayOverride = value;
            CreateButton(value);
        }

        private void Choose(int index)
        {
            _selection = index;
            _displayOverride = null;
            ShowSelection();
            if (SelectionChanged != null)
            {
                SelectionChanged(this, SelectedItem);
            }
        }

        private void ShowSelection()
        {
            if (_selection >= 0)
            {
                CreateButton(_displayOverride ?? SelectedItem.Name.ToUpper());
            }
        }

        /// <summary>
        /// The button's text is fixed when it is built, so a new value means a new button; its
        /// highlight is carried over.
        /// </summary>
        private void CreateButton(string text)
        {
            var highlighted = false;
            if (Button != null)
            {
                highlighted = Button.IsHighlighted;
                Button.RemoveFromVisualTree();
            }

            Button = new MenuButton(Screen, this, text)
            {
                RelativePositionInVixels = new Vector2(ButtonX, 0),
                Type = IsInsane(_selection) ? MenuButton.ButtonType.Insane : MenuButton.ButtonType.Normal,
                IsHighlighted = highlighted
            };
            Button.Clicked += OnButtonClicked;
            WidthInVixels = ButtonX + Button.WidthInVixels;
        }

        private bool IsInsane(int index)
        {
            var info = index >= 0 ? _items[index].UiInfo as NewGameScreen.SelectorButtonUiInfo : null;
            return info != null && info.IsInsane;
        }

        private void OnButtonClicked(object sender, TimedEventArgs e)
        {
            if (Invoked != null)
            {
                Invoked(this, EventArgs.Empty);
            }

            if (_allowSelection)
            {
                new ChoicePopover(this);
            }
        }

        /// <summary>
        /// The list of items to choose from. Choosing an item, even the selected one (whose name
        /// may be overridden), raises SelectionChanged.
        /// </summary>
        private class ChoicePopover : PopoverControl
        {
            public ChoicePopover(RowSelectorControl row)
                : base(row.Screen, true)
            {
                var title = new TextBlock(Screen, this, row._label, FontSize.Large, UIConstants.TextColor);
                title.RelativePositionInVixels = new Vector2(90, 55);

                var y = title.RelativePositionInVixels.Y + 120;
                Tuple<string, string> category = null;
                for (var i = 0; i < row._items.Count; i++)
                {
                    var item = row._items[i];
                    if (item.Category != null && item.Category != category)
                    {
                        category = item.Category;
                        var heading = new TextBlock(Screen, this, (category.Item1 + "  " + category.Item2).Trim(), FontSize.Small, UIConstants.TextColor)
                        {
                            RelativePositionInVixels = new Vector2(96, y)
                        };
                        y += heading.HeightInVixels + 15;
                    }

                    var index = i;
                    var button = new MenuButton(Screen, this, item.Name.ToUpper())
                    {
                        RelativePositionInVixels = new Vector2(90, y),
                        Type = index == row._selection ? MenuButton.ButtonType.Pressed
                            : row.IsInsane(index) ? MenuButton.ButtonType.Insane : MenuButton.ButtonType.Normal,
                        IsEnabled = item.UiInfo == null || !item.UiInfo.Locked
                    };
                    button.Clicked += (s, e) =>
                    {
                        Close();
                        row.Choose(index);
                    };
                    y += button.HeightInVixels + 15;
                }

                _container.HeightInVixels = y + 62;
                ResizeControl();
            }
        }
    }
}
