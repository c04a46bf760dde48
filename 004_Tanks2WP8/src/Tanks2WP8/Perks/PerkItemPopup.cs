/*
 * Builds a popover that describes one perk, unit or hero, with every child control created and
 * placed in the constructor. Layout runs on x/y cursors in vixels, and each control's measured
 * height pushes the next one down, so the order of creation sets the layout. The top holds the
 * title and a row of coloured tag chips that wraps to new rows. The left pane holds the item
 * sprite and a list of stat lines. The right pane holds an optional charge line, the wrapped
 * description and, for units and heroes, an attack summary with strong and weak matchup icons.
 */
using Microsoft.Xna.Framework;
using MelneLor.Controls;
using MelneLor.Misc;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Constants;
using Tanks2WP8.GameUI;
using Tanks2WP8.Menus;
using System;
using System.Collections.Generic;
using Tanks2Engine.Units;
using MelneLor.Sounds;

namespace Tanks2WP8.Perks
{
	/// <summary>
	/// Popover whose whole content is fixed at construction; nothing here updates it afterwards.
	/// </summary>
	public class PerkItemPopup : PopoverControl
	{
		/// <summary>
		/// powerPercent is read as a fraction, so 0.5 shows "50% CHARGED"; null leaves the charge
		/// line out and the description moves up into its place.
		/// </summary>
		public PerkItemPopup(ControlBasedScreen screen, PerkUiInfo info, double? powerPercent = null)
			: base(screen)
		{
			bool isUnit = (info.Type == PerkType.Unit || info.Type == PerkType.Hero);
			SpriteSheet sheet = SpriteSheet.GetSheet("NewGame");

			TextBlock title = new TextBlock(screen, this, info.Name.ToUpper(), FontSize.Medium, UIConstants.TextColor) { RelativePositionInVixels = new Vector2(90, 55) };

			List<string> tags = new List<string>();
			switch (info.Type)
			{
				case PerkType.Passive:
					{
						tags.Add("PERK");
						tags.Add("PASSIVE");
						break;
					}
				case PerkType.Active:
					{
						tags.Add("PERK");
						tags.Add("ACTIVE");
						break;
					}
				case PerkType.Unit:
				case PerkType.Hero:
					{
						// Unit and Hero infos must carry UnitUiInfoExtras. The two dictionary
						// lookups below throw KeyNotFoundException for any move or attack type
						// they don't list.
						UnitUiInfoExtras extras = (info.Extras as UnitUiInfoExtras);
						var moveTypeStrings = new Dictionary<UnitMoveType, string> { { UnitMoveType.Driving, "DRIVING" }, { UnitMoveType.Walking, "WALKING" }, { UnitMoveType.Flying, "FLYING" } };
						var moveStyle = moveTypeStrings[extras.MoveType];
						tags.Add(moveStyle);

						var attackTypeStrings = new Dictionary<AttackType, string> { { AttackType.Heal, "HEAL" }, { AttackType.Magnet, "MAGNET" }, { AttackType.Melee, "MELEE" }, { AttackType.Ranged, "RANGED" } };
						var attackStyle = attackTypeStrings[extras.AttackType];
						tags.Add(attackStyle);

						if (extras.HasAOE) tags.Add("AOE");
						if (extras.CanCapture) tags.Add("CAPTURE");
						if (info.Type == PerkType.Hero) tags.Add("HERO");

						break;
					}
			}

			// Tag chips start at (90, 140) and are laid left to right.
			float x = 90;
			float y = 140;
			foreach (string tag in tags)
			{
				Vector2 tagSize = GameOptionHelpers.MeasureStringInVixels(FontManager.Instance.GetFont(FontSize.Small), tag.Trim().ToUpper(), ResolutionProvider);
				// A chip that would pass 50 vixels short of the popover's right edge (its width
				// plus a 20 gap) starts a new row 65 lower. Later rows start at x = 260, not 90.
				if (x + tagSize.X + 20 > WidthInVixels - 50)
				{
					x = 260;
					y += 65;
				}
				// Chip width is the text width plus 15. The height comes from measuring "D", so
				// every chip has the same height whatever its text.
				RectangleControl back = new RectangleControl(Screen, this)
				{
					Color = LookupColorByTag(tag.Trim()),
					RelativePositionInVixels = new Vector2(x, y),
					WidthInVixels = 10 + tagSize.X + 5,
					HeightInVixels = 10 + GameOptionHelpers.MeasureStringInVixels(FontManager.Instance.GetFont(FontSize.Small), "D", ResolutionProvider).Y + 1
				};

				new TextBlock(Screen, this, tag.Trim().ToUpper(), FontSize.Small, UIConstants.TextColor)
				{
					// The chip is 15 wider than its text, so the offset is 6 + 15 / 2 = 13.5
					// vixels in from the chip's left edge and 10 down.
					RelativePositionInVixels = back.RelativePositionInVixels + new Vector2(6 + (back.WidthInVixels - tagSize.X) / 2, 10)
				};

				// Moves the cursor past this chip plus a 10-vixel gap.
				x += 10 + back.WidthInVixels;
			}

			// Resets x to the left margin and drops y 90 below the top of the last chip row, which
			// leaves room for that row.
			x = 90;
			y += 90;

			new SpriteControl(screen, this, SpriteSheet.GetSheet("Popover").GetSprite("HSplitter"))
			{
				RelativePositionInVixels = new Vector2(90, y)
			};
			y += 32;

			// The item container is the left pane. Its height later decides where the stat list
			// starts.
			SpriteControl itemSprite = new SpriteControl(screen, this, SpriteSheet.GetSheet("NewGame").GetSprite("ItemContainer")) { RelativePositionInVixels = new Vector2(x, y) };

			// The right pane starts 298 vixels right of x, past this splitter, and its cursor y2
			// runs separately from y.
			new SpriteControl(screen, this, SpriteSheet.GetSheet("Popover").GetSprite("VSplitter")) { RelativePositionInVixels = new Vector2(x + 260, y) };

			// now what's in the right pane?
			float y2 = y;

			if (powerPercent.HasValue)
			{
				// Truncates rather than rounds, so 0.999 shows "99% CHARGED".
				TextBlock powerString = new TextBlock(screen, this, ((int)(powerPercent.Value * 100)).ToUIString() + "% CHARGED", FontSize.Small, ColorHelper.ModifyBrightness(ColorHelper.ModifySaturation(new Color(101, 255, 0), 0.7), 0.97)) { RelativePositionInVixels = new Vector2(x + 298, y2) };
				y2 += powerString.HeightInVixels + 37;
			}

			// Wraps the description to 480 vixels, converted to pixels for the wrapping call.
			string wrappedString = info.Description.ToUpper().WrapText(FontSize.Small, ResolutionProvider.VixelToPixel(480));
			TextBlock desc = new TextBlock(screen, this, wrappedString, FontSize.Small, UIConstants.TextColor) { RelativePositionInVixels = new Vector2(x + 298, y2) };

			// for units, make a list of other stats
			if (isUnit)
			{
				string statString = String.Empty;
				UnitUiInfoExtras extras = (info.Extras as UnitUiInfoExtras);
				// Plays the unit's dialog sound effect when the popover is built.
				SoundManager.Instance.PlayEffect(UnitInfo.GetDialogEffect(extras.UnitType));
				switch (extras.AttackType)
				{
					case AttackType.Heal: statString = "HEALS UNITS"; break;
					case AttackType.Magnet: statString = "MAGNETIZES UNITS"; break;
					case AttackType.Melee:
					case AttackType.Ranged:
						{
							// Targeting both shows "AIR, GROUND" and ground only shows "GROUND
							// UNITS". Any other case, including neither flag, shows "AIR UNITS".
							statString = "ATTACKS " + ((extras.TargetsAir && extras.TargetsGround) ? "AIR, GROUND" : ((extras.TargetsGround ? "GROUND UNITS" : "AIR UNITS")));
							break;
						}
				}

				TextBlock statStringControl = new TextBlock(screen, this, statString.WrapText(FontSize.Small, ResolutionProvider.VixelToPixel(480)), FontSize.Small, new Color(255, 228, 0))
				{
					// Sits 37 vixels below the description, whose height depends on how many lines
					// the wrapping produced.
					RelativePositionInVixels = new Vector2(x + 298, y2 + desc.HeightInVixels + 37)
				};

				float subX = x + 298;
				float subY = statStringControl.RelativePositionInVixels.Y + statStringControl.HeightInVixels + 37;

				// Only the first two StrongAgainst entries get icons; any more are not shown.
				if (extras.StrongAgainst.Count > 0)
				{
					TextBlock label = new TextBlock(screen, this, "STRONG\nAGAINST", FontSize.Small, UIConstants.TextColor) { RelativePositionInVixels = new Vector2(subX, subY) };
					SpriteControl itemContainer = new SpriteControl(screen, this, SpriteSheet.GetSheet("Popover").GetSprite("SmallItemContainer"));
					// Places the container 20 right of the two-line label and centres it
					// vertically on the label, then lifts it 3 vixels.
					itemContainer.RelativePositionInVixels = new Vector2(label.RelativePositionInVixels.X + label.WidthInVixels + 20, label.RelativePositionInVixels.Y + (label.HeightInVixels / 2 - itemContainer.HeightInVixels / 2) - 3);
					// The unit sprite's parent is the container, so its position is relative to
					// the container and centres it there.
					SpriteControl unitSprite = new SpriteControl(screen, itemContainer, UnitUI.GetUI(extras.StrongAgainst[0], UnitUIMode.Outline, true).Sprite);
					unitSprite.RelativePositionInVixels = new Vector2(itemContainer.WidthInVixels / 2 - unitSprite.WidthInVixels / 2, itemContainer.HeightInVixels / 2 - unitSprite.HeightInVixels / 2);
					unitSprite.Scale = 0.58f;
					if (extras.StrongAgainst.Count > 1)
					{
						// The second icon sits 15 vixels right of the first, level with it.
						SpriteControl itemContainer2 = new SpriteControl(screen, this, SpriteSheet.GetSheet("Popover").GetSprite("SmallItemContainer")) { RelativePositionInVixels = itemContainer.RelativePositionInVixels + new Vector2(itemContainer.WidthInVixels + 15, 0) };
						SpriteControl unitSprite2 = new SpriteControl(screen, itemContainer2, UnitUI.GetUI(extras.StrongAgainst[1], UnitUIMode.Outline, true).Sprite);
						unitSprite2.RelativePositionInVixels = new Vector2(itemContainer2.WidthInVixels / 2 - unitSprite2.WidthInVixels / 2, itemContainer2.HeightInVixels / 2 - unitSprite2.HeightInVixels / 2);
						unitSprite2.Scale = 0.58f;
					}

					// Moves subY below the label so the weak row goes under it. With no strong
					// entries, the weak row takes this row's place.
					subY = label.RelativePositionInVixels.Y + label.HeightInVixels + 30;
				}

				if (extras.WeakAgainst.Count > 0)
				{
					TextBlock label = new TextBlock(screen, this, "WEAK\nAGAINST", FontSize.Small, UIConstants.TextColor) { RelativePositionInVixels = new Vector2(subX, subY) };
					SpriteControl itemContainer = new SpriteControl(screen, this, SpriteSheet.GetSheet("Popover").GetSprite("SmallItemContainer"));
					itemContainer.RelativePositionInVixels = new Vector2(label.RelativePositionInVixels.X + label.WidthInVixels + 20, label.RelativePositionInVixels.Y + (label.HeightInVixels / 2 - itemContainer.HeightInVixels / 2) - 3);
					SpriteControl unitSprite = new SpriteControl(screen, itemContainer, UnitUI.GetUI(extras.WeakAgainst[0], UnitUIMode.Outline, true).Sprite);
					unitSprite.RelativePositionInVixels = new Vector2(itemContainer.WidthInVixels / 2 - unitSprite.WidthInVixels / 2, itemContainer.HeightInVixels / 2 - unitSprite.HeightInVixels / 2);
					unitSprite.Scale = 0.58f;
					if (extras.WeakAgainst.Count > 1)
					{
						SpriteControl itemContainer2 = new SpriteControl(screen, this, SpriteSheet.GetSheet("Popover").GetSprite("SmallItemContainer")) { RelativePositionInVixels = itemContainer.RelativePositionInVixels + new Vector2(itemContainer.WidthInVixels + 15, 0) };
						SpriteControl unitSprite2 = new SpriteControl(screen, itemContainer2, UnitUI.GetUI(extras.WeakAgainst[1], UnitUIMode.Outline, true).Sprite);
						unitSprite2.RelativePositionInVixels = new Vector2(itemContainer2.WidthInVixels / 2 - unitSprite2.WidthInVixels / 2, itemContainer2.HeightInVixels / 2 - unitSprite2.HeightInVixels / 2);
						unitSprite2.Scale = 0.58f;
					}
				}
			}

			// item sprite
			if (info.Sprite != null)
			{
				// Centres the item sprite inside the container it is parented to.
				SpriteControl s = new SpriteControl(screen, itemSprite, info.Sprite);
				s.RelativePositionInVixels = new Vector2(itemSprite.WidthInVixels, itemSprite.HeightInVixels) / 2 - new Vector2(s.WidthInVixels, s.HeightInVixels) / 2;
			}

			// The stat list starts 30 vixels below the item container.
			y += itemSprite.HeightInVixels + 30;

			// stats
			List<string[]> list = new List<string[]>();
			switch (info.Type)
			{
				// The Active case casts directly, so any other Extras type throws
				// InvalidCastException here.
				case PerkType.Active: list.Add(new string[] { "POWER", ((ActivePerkUiInfoExtras)info.Extras).PowerCost.ToString() }); break;
				case PerkType.Passive: break;
				case PerkType.Unit:
				case PerkType.Hero:
					{
						UnitUiInfoExtras extras = (info.Extras as UnitUiInfoExtras);
						list.Add(new string[] { "MOVEMENT", extras.MoveRange.ToString() });
						list.Add(new string[] { "RANGE", extras.AttackRange.ToString() });
						list.Add(new string[] { "COST", "$" + extras.Cost.ToString() });
						list.Add(new string[] { "MAX", extras.MaxCount.ToString() });
						break;
					}
			}

			// Added for every type, so a Passive perk shows only this line.
			list.Add(new string[] { "UNLOCK", "Lv " + info.UnlockLevel.ToUIString() });

			foreach (string[] pair in list)
			{
				TextBlock statText = new TextBlock(screen, this, pair[0] + ": " + pair[1], FontSize.Small, UIConstants.TextColor) { RelativePositionInVixels = new Vector2(x, y) };
				// Stacks the stat lines with a 10-vixel gap.
				y += statText.HeightInVixels + 10;
			}
		}

		/// <summary>
		/// Colour for a tag chip. Null or an unlisted tag gives black, and some tags share a
		/// colour, such as WALKING and DRIVING, or PASSIVE and AOE.
		/// </summary>
		private static Color LookupColorByTag(string tag)
		{
			if (tag != null)
			{
				switch (tag)
				{
					case "PERK": return new Color(0, 52, 86);
					case "PASSIVE": return new Color(137, 74, 0);
					case "ACTIVE": return new Color(9, 137, 0);

					case "WALKING": return new Color(0, 113, 188);
					case "DRIVING": return new Color(0, 113, 188);
					case "FLYING": return new Color(12, 188, 0);
					case "HEAL": return new Color(9, 137, 0);
					case "MAGNET": return new Color(6, 86, 0);
					case "MELEE": return new Color(0, 82, 137);
					case "RANGED": return new Color(6, 86, 0);
					case "AOE": return new Color(137, 74, 0);
					case "CAPTURE": return new Color(188, 102, 0);
					case "HERO": return new Color(137, 0, 72);
				}
			}

			return Color.Black;
		}
	}
}
