/*
 * Builds the barracks menu screen, which shows the player's level, XP progress toward the next
 * level, win, loss and play-time totals, and a scrollable list of perks split into unlocked and
 * locked. The constructor reads XP and stats once, derives the level figures, and lays out the
 * controls with staggered entrance animations. Update then runs a staged reveal driven by
 * `_animationState`. It waits out a delay, then fills the XP bar with star particles and a looping
 * sound, then counts up wins, losses and play time one after another. Each counter's current
 * animated value lives in its control's `Tag` between frames.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using MelneLor.Animations;
using MelneLor.Controls;
using MelneLor.Misc;
using MelneLor.Sounds;
using Tanks2Engine.Earnables;
using Tanks2Engine.Utilities;
using Tanks2WP8.Constants;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Earnables;
using Tanks2WP8.GameUI;
using Tanks2WP8.GameUI.Effects;
using Tanks2WP8.Perks;
using Tanks2WP8.Platform;
using Tanks2WP8.Stats;

namespace Tanks2WP8.Menus
{
	public class BarracksScreen : MenuScreen
	{
		#region Public and protected types and events
		#endregion

		#region Public and protected constructors


		public BarracksScreen(MenuBackgroundScreen background)
			: base(background)
		{
			Logger.Instance.LogEvent("GoToBarracks");

			EnabledGestures = GestureType.Tap | GestureType.DoubleTap | GestureType.Hold | GestureType.HorizontalDrag | GestureType.FreeDrag;

			_level = LevelInfo.GetLevelBasedOnXp(EarnableManager.Instance.Xp);
			// XP gained inside the current level: capped total XP minus the threshold of the
			// current level. For example, with a level threshold of 1000 and 1250 total XP, this
			// is 250.
			_xpEarnedThisLevel = Math.Min(LevelInfo.GetXpForLevel(LevelInfo.MaxLevel), EarnableManager.Instance.Xp) - LevelInfo.GetXpForLevel(_level);
			// Width of the current level's XP band. The next level is capped at `MaxLevel`, so at
			// max level both thresholds match and this is 0, which Update turns into "MAX LEVEL".
			_xpRequiredForNextLevel = LevelInfo.GetXpForLevel(Math.Min(_level + 1, LevelInfo.MaxLevel)) - LevelInfo.GetXpForLevel(_level);

			_playerWins = StatsManager.Instance.Wins;
			_playerLosses = StatsManager.Instance.Losses;
			_playerMinutesPlayed = StatsManager.Instance.TimePlayedInSeconds / 60;

			var dialogSpriteSheet = SpriteSheet.GetSheet("Barracks");
			var menuSpriteSheet = SpriteSheet.GetSheet("Menus");

			SpriteControl rootDialog = new SpriteControl(this, RootControl, dialogSpriteSheet.GetSprite("BarracksContainer"));
			// Centres the dialog horizontally, 250 vixels from the top.
			rootDialog.RelativePositionInVixels = new Vector2((ResolutionProvider.SizeInVixels.X - rootDialog.WidthInVixels) / 2, 250);
			new SpriteControl(this, rootDialog, menuSpriteSheet.GetSprite("BackButton"))
			{
				RelativePositionInVixels = new Vector2(94, 42),

				IsButton = true
			}.Clicked += (s, e) => HandleBack(false);

			new TextBlock(this, rootDialog, "PERKS", FontSize.Large, UIConstants.TextColor)
			{
				RelativePositionInVixels = new Vector2(235, 60)
			};

			_ribbonBack = new SpriteControl(this, rootDialog, dialogSpriteSheet.GetSprite("RibbonBack"))
			{
				RelativePositionInVixels = new Vector2(37, 144)
			};
			// Each entrance animation moves its control from a (-400,-400) offset back to (0,0).
			// The delays of 0.1, 0.2, 0.3 and 0.5 seconds make the pieces arrive one after
			// another.
			new ControlPositionAnimation(_ribbonBack, TimeSpan.FromSeconds(0.8), new Vector2(-400, -400), new Vector2(0, 0))
			{
				EaseFunction = EaseFunction.Back,
				Delay = TimeSpan.FromSeconds(0.1)
			}.Start();

			_ribbonContainer = new SpriteControl(this, rootDialog, dialogSpriteSheet.GetSprite("RibbonContainer"))
			{
				RelativePositionInVixels = new Vector2(191, 194)
			};
			new ControlScaleAnimation(_ribbonContainer, TimeSpan.FromSeconds(0.6), 0.1f, 1f)
			{
				Delay = TimeSpan.FromSeconds(0.3f)
			}.Start();

			_ribbonFront = new SpriteControl(this, rootDialog, dialogSpriteSheet.GetSprite("RibbonFront"));
			// Centres the front ribbon over the back ribbon by adding half the size difference.
			// For example, a 300-wide back and a 200-wide front give an x offset of 50.
			_ribbonFront.RelativePositionInVixels = _ribbonBack.RelativePositionInVixels + (new Vector2(_ribbonBack.WidthInVixels, _ribbonBack.HeightInVixels) - new Vector2(_ribbonFront.WidthInVixels, _ribbonFront.HeightInVixels)) / 2;
			new ControlPositionAnimation(_ribbonFront, TimeSpan.FromSeconds(0.8), new Vector2(-400, -400), new Vector2(0, 0))
			{
				EaseFunction = EaseFunction.Back,
				Delay = TimeSpan.FromSeconds(0.2)
			}.Start();

			string levelString = "LEVEL";
			// The measured text width centres "LEVEL" on x = 225; the level number below is
			// centred on x = 227 the same way.
			Vector2 size = GameOptionHelpers.MeasureStringInVixels(FontManager.Instance.GetFont(FontSize.Small), levelString, ResolutionProvider);
			var levelTextBlock = new TextBlock(this, rootDialog, levelString, FontSize.Small, UIConstants.TextColor)
			{
				RelativePositionInVixels = new Vector2(225 - (size.X / 2f), 275)
			};
			new ControlPositionAnimation(levelTextBlock, TimeSpan.FromSeconds(0.7), new Vector2(-400, -400), new Vector2(0, 0))
			{
				EaseFunction = EaseFunction.Exponential,
				Delay = TimeSpan.FromSeconds(0.5)
			}.Start();

			string actualLevel = _level.ToString(CultureInfo.CurrentCulture);
			size = GameOptionHelpers.MeasureStringInVixels(FontManager.Instance.GetFont(FontSize.Large), actualLevel, ResolutionProvider);
			var actualLevelTextBlock = new TextBlock(this, rootDialog, actualLevel, FontSize.Large, UIConstants.TextColor)
			{
				RelativePositionInVixels = new Vector2(227 - (size.X / 2f), 315)
			};
			new ControlPositionAnimation(actualLevelTextBlock, TimeSpan.FromSeconds(1.1), new Vector2(-400, -400), new Vector2(0, 0))
			{
				EaseFunction = EaseFunction.Exponential,
				Delay = TimeSpan.FromSeconds(0.3)
			}.Start();

			// The starting Tag sits just below zero so the first stage-1 frame always takes the
			// counting branch, even with 0 XP earned. That frame writes the progress text, sets
			// Tag to 0, and lets the next frame finish the stage.
			_progressTextBlock = new TextBlock(this, rootDialog, string.Empty, FontSize.Small, UIConstants.TextColor)
			{
				RelativePositionInVixels = new Vector2(400, 214),

				Tag = -0.00001
			};

			_progress = new SpriteControl(this, rootDialog, dialogSpriteSheet.GetSprite("ExperienceBar"))
			{
				RelativePositionInVixels = new Vector2(400, 263)
			};

			// The clip starts at zero width and full bar height in pixels. Update widens it in
			// proportion to the counted XP to reveal the fill, which stays hidden until stage 1.
			_progressFill = new SpriteControl(this, rootDialog, dialogSpriteSheet.GetSprite("ExperienceBarFill"))
			{
				RelativePositionInVixels = new Vector2(400, 263),
				Clip = new Rectangle(0, 0, 0, (int)ResolutionProvider.VixelToPixel(_progress.HeightInVixels)),

				IsVisible = false
			};

			// The three stat blocks start hidden with Tag 0, the counted value, and are revealed
			// in stages 2 to 4.
			_wins = new StyledTextBlock(this, rootDialog, GameOptionHelpers.ToUIString(_playerWins), "WINS", true)
			{
				RelativePositionInVixels = new Vector2(400, 380),

				Tag = 0f,
				IsVisible = false
			};
			// Shifts right by the title overhang so the title is not clipped at the left edge.
			// Losses and played are placed from this here, but Update recomputes their x positions
			// when they appear.
			_wins.RelativePositionInVixels = _wins.RelativePositionInVixels + new Vector2(_wins.TitleWidthOverhang, 0);

			_losses = new StyledTextBlock(this, rootDialog, GameOptionHelpers.ToUIString(_playerLosses), "LOSSES", true)
			{
				RelativePositionInVixels = _wins.RelativePositionInVixels + new Vector2(_wins.WidthInVixels + _padding, 0),

				Tag = 0f,
				IsVisible = false
			};

			_time = new StyledTextBlock(this, rootDialog, GameOptionHelpers.FriendlyTimePlayed(_playerMinutesPlayed), "PLAYED", true)
			{
				RelativePositionInVixels = _losses.RelativePositionInVixels + new Vector2(_losses.WidthInVixels + _padding, 0),

				IsVisible = false,
				Tag = 0f
			};

			// The leaderboard button exists only when game services are present and support
			// leaderboards. It sits 110 vixels in from the dialog's right edge, 5 vixels above the
			// XP bar.
			if (PlatformDependencies.GameServices != null && PlatformDependencies.GameServices.SupportsLeaderboard)
			{
				var leaderboardBtn = new SpriteControl(this, rootDialog, SpriteSheet.GetSheet("Barracks").GetSprite("LeaderboardIcon"))
				{
					IsButton = true
				};
				leaderboardBtn.RelativePositionInVixels = new Vector2(rootDialog.WidthInVixels - leaderboardBtn.WidthInVixels - 110, _progress.RelativePositionInVixels.Y - leaderboardBtn.HeightInVixels - 5f);
				leaderboardBtn.Clicked += (s, e) => PlatformDependencies.GameServices.ShowLeaderboard();
			}

			// Clipped, vertically scrollable viewport for the perk list. Its scrollable height is
			// set after every item has been placed.
			_rootControl = new Control(this, rootDialog)
			{
				WidthInVixels = 814f,
				HeightInVixels = 821f,
				RelativePositionInVixels = new Vector2(110f, 529f)
			};
			_rootControl.ClipChildren = true;
			_rootControl.IsVerticalScrollEnabled = true;

			new ScrollBar(rootDialog, _rootControl)
			{
				RelativePositionInVixels = new Vector2(940, 529),
			};

			// `currHeight` is the y position of the next item inside the viewport. Each heading
			// advances it by the height of "j", which includes a descender, plus 6.
			float currHeight = 1;
			new TextBlock(this, _rootControl, "UNLOCKED", FontSize.Medium, UIConstants.TextColor)
			{
				RelativePositionInVixels = new Vector2(8, currHeight),
			};
			currHeight += GameOptionHelpers.MeasureStringInVixels(FontManager.Instance.GetFont(FontSize.Medium), "j", ResolutionProvider).Y + 6f;

			var allPerks = PerkUiInfo.GetAllPerks();
			List<PerkType> perkTypesInDisplayOrder = new List<PerkType>()
			{
				PerkType.Hero, PerkType.Unit, PerkType.Active, PerkType.Passive
			};

			// Lists unlocked perks level by level from 0 to the current level. Within each level,
			// perks are grouped in the Hero, Unit, Active, Passive order above.
			for (int i = 0; i <= _level; i++)
			{
				foreach (var perkType in perkTypesInDisplayOrder)
				{
					foreach (var perk in allPerks.Where(p => p.Type == perkType && p.UnlockLevel == i))
					{
						currHeight = CreatePerkItemControl(perk, false, currHeight);
					}
				}
			}
			currHeight += 18;

			// The locked section appears only below max level. A perk whose unlock level is above
			// 20, or whose type is not in the display list, is never listed.
			if (LevelInfo.GetLevelBasedOnXp(EarnableManager.Instance.Xp) < LevelInfo.MaxLevel)
			{
				new TextBlock(this, _rootControl, "LOCKED", FontSize.Medium, UIConstants.TextColor)
				{
					RelativePositionInVixels = new Vector2(8, currHeight),
				};
				currHeight += GameOptionHelpers.MeasureStringInVixels(FontManager.Instance.GetFont(FontSize.Medium), "j", ResolutionProvider).Y + 6f;

				for (int i = _level + 1; i <= 20; i++)
				{
					foreach (var perkType in perkTypesInDisplayOrder)
					{
						foreach (var perk in allPerks.Where(p => p.Type == perkType && p.UnlockLevel == i))
						{
							currHeight = CreatePerkItemControl(perk, true, currHeight);
						}
					}
				}
			}


			// The accumulated height becomes the scroll extent so the scrollbar covers every item.
			_rootControl.ScrollableSizeInVixels = new Vector2(_rootControl.WidthInVixels, currHeight);

			//sounds
			_earnXpSoundEffect = SoundManager.Instance.GetSoundEffectInstance("EarnXp");
		}

		/// <summary>
		/// Places one perk row at `height`, wires a tap to open a full-screen popup for that perk,
		/// and returns the y for the next row: row height plus a 14-vixel gap.
		/// </summary>
		private float CreatePerkItemControl(PerkUiInfo info, bool locked, float height)
		{
			var perkItemControl = new PerkItemControl(this, _rootControl, info.Name, info.Sprite, info.UnlockLevel, locked)
			{
				RelativePositionInVixels = new Vector2(6, height)
			};
			perkItemControl.Clicked += (s, e) => new PerkItemPopup(this, info)
			{
				WidthInVixels = ResolutionProvider.SizeInVixels.X,
				HeightInVixels = ResolutionProvider.SizeInVixels.Y
			};

			height += perkItemControl.HeightInVixels + 14;
			return height;
		}
		#endregion

		#region Public and protected methods and properties

		/// <summary>
		/// Steps the reveal state machine once per frame, then pulses the ribbons and calls the
		/// base update.
		/// </summary>
		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			const float Time = 1f;
			// Counts down the initial delay using the frame's elapsed time.
			_animationDelay -= TimeSpan.FromSeconds(gameTime.ElapsedGameTime.TotalSeconds);

			double winsTag = Convert.ToDouble(_wins.Tag);
			double lossesTag = Convert.ToDouble(_losses.Tag);
			double timePlayedTag = Convert.ToDouble(_time.Tag);
			double progressTextTag = Convert.ToDouble(_progressTextBlock.Tag);

			switch (_animationState)
			{
				// Stage 0 waits for the delay, then marks the XP sound as looping before it is
				// played in stage 1.
				case 0:
					if (_animationDelay <= TimeSpan.Zero)
					{
						if (_earnXpSoundEffect != null)
						{
							_earnXpSoundEffect.IsLooped = true;
						}
						_animationState++;
					}
					break;

				case 1:
					// On the first stage-1 frame, starts the particles and the sound. If `Play`
					// throws, the instance is dropped, and every later use checks for null.
					if (!_progressFill.IsVisible)
					{
						_starEffect = new StarParticleEffect(_progressFill, true, 0.6f);
						_starEffect.Start();
						if (_earnXpSoundEffect != null)
						{
							try
							{
								_earnXpSoundEffect.Play();
							}
							catch
							{
								_earnXpSoundEffect = null;
							}
						}

						_progressFill.IsVisible = true;
					}

					// At max level there is no band to fill, so the fill is hidden again and the
					// stage ends at once.
					if (_xpRequiredForNextLevel == 0)
					{
						_progressTextBlock.Text = "MAX LEVEL";
						_progressFill.IsVisible = false;
						if (_earnXpSoundEffect != null)
						{
							_earnXpSoundEffect.Stop();
						}

						_animationState++;
						break;
					}

					if (progressTextTag < _xpEarnedThisLevel)
					{
						if (_earnXpSoundEffect != null)
						{
							// Pitch rises with progress, from -0.8 at empty toward 0.2 at a full
							// band.
							_earnXpSoundEffect.Pitch = (float)(progressTextTag / _xpRequiredForNextLevel) - 0.8f;
						}

						// Both operands are ints, so the quotient is 0 while earned XP is below
						// the band width, and the multiplier stays 0.4. The counter then advances
						// by earned/0.4 per second. For example, 250 earned XP gives 625 XP per
						// second and finishes in about 0.4 s.
						float multiplier = 0.4f + ((_xpEarnedThisLevel / _xpRequiredForNextLevel) * 1);
						progressTextTag += (_xpEarnedThisLevel / multiplier) * gameTime.ElapsedGameTime.TotalSeconds;
						// Clamping stops the last frame from overshooting the earned amount.
						progressTextTag = MathHelper.Clamp((float)progressTextTag, 0, _xpEarnedThisLevel);
						// Shows the XP still missing. For example, a 500 band with 250 counted
						// reads "250 XP UNTIL LEVEL 4" at level 3.
						_progressTextBlock.Text = GameOptionHelpers.ToUIString(_xpRequiredForNextLevel - (int)progressTextTag) + " XP UNTIL LEVEL " + (_level + 1);
						_progressTextBlock.Tag = progressTextTag;

						// Reveals the fill in proportion to counted XP over the bar's pixel width.
						_progressFill.Clip = new Rectangle(0, 0, (int)(progressTextTag / _xpRequiredForNextLevel * ResolutionProvider.VixelToPixel(_progress.WidthInVixels)), _progressFill.Clip.Value.Height);
						// Keeps the star effect on the leading edge of the fill. The offset starts
						// at half the bar width left of centre, plus 20, then follows the revealed
						// width.
						_starEffect.Offset = new Vector2(20 + (-_progress.WidthInVixels / 2) + ResolutionProvider.PixelToVixel(_progressFill.Clip.Value.Width), 0);
					}
					else
					{
						// The band is fully counted, so the sound and particles stop and the wins
						// stage begins.
						if (_earnXpSoundEffect != null)
						{
							_earnXpSoundEffect.Stop();
						}
						_starEffect.Stop();
						_animationState++;
					}
					break;

				case 2:
					// On the first frame of this stage, reveals wins with a bounce and points the
					// star effect at it. `_animationInProgress` is cleared by the animation's
					// Complete event.
					if (!_wins.IsVisible)
					{
						_wins.IsVisible = true;

						var an = new ControlPositionAnimation(_wins, TimeSpan.FromSeconds(Time), new Vector2(-400, -400), new Vector2(0, 0))
						{
							EaseFunction = EaseFunction.Bounce
						};
						_animationInProgress = true;
						an.Complete += (s, e) => _animationInProgress = false;
						an.Start();

						
						_starEffect = null;
						_starEffect = new StarParticleEffect(_wins, false, 0.6f);
						_starEffect.Start();
					}

					if (winsTag < _playerWins)
					{
						// Advances by `_playerWins` per `Time` seconds, so the count finishes in
						// about one second. For example, 30 wins over a 0.016 s frame adds 0.48.
						winsTag = Math.Min(winsTag + _playerWins / Time * (gameTime.ElapsedGameTime.TotalSeconds), _playerWins);
						_wins.BodyText = GameOptionHelpers.ToUIString((int)winsTag);
						_wins.Tag = winsTag;
					}
					else if (!_animationInProgress)
					{
						_starEffect.Stop();
						_animationState++;
					}
					break;

				case 3:
					if (!_losses.IsVisible)
					{
						_losses.IsVisible = true;
						// Places losses right of wins using wins' current position, width and
						// overhang, the padding, and losses' own overhang.
						_losses.RelativePositionInVixels = new Vector2(_wins.RelativePositionInVixels.X + _wins.WidthInVixels + _wins.TitleWidthOverhang + _padding + _losses.TitleWidthOverhang, 380);

						var an = new ControlPositionAnimation(_losses, TimeSpan.FromSeconds(Time), new Vector2(-400, -400), new Vector2(0, 0))
						{
							EaseFunction = EaseFunction.Bounce
						};
						_animationInProgress = true;
						an.Complete += (s, e) => _animationInProgress = false;
						an.Start();

						_starEffect = null;
						_starEffect = new StarParticleEffect(_losses, false, 0.6f);
						_starEffect.Start();
					}

					if (lossesTag < _playerLosses)
					{
						lossesTag = Math.Min(lossesTag + _playerLosses / Time * (gameTime.ElapsedGameTime.TotalSeconds), _playerLosses);
						_losses.BodyText = GameOptionHelpers.ToUIString((int)lossesTag);
						_losses.Tag = lossesTag;
					}
					else if (!_animationInProgress)
					{
						_starEffect.Stop();
						_animationState++;
					}
					break;

				case 4:
					if (!_time.IsVisible)
					{
						_time.IsVisible = true;
						// Same placement rule as losses, chained from the losses block.
						_time.RelativePositionInVixels = new Vector2(_losses.RelativePositionInVixels.X + _losses.WidthInVixels + _losses.TitleWidthOverhang + _padding + _time.TitleWidthOverhang, 380);

						var an = new ControlPositionAnimation(_time, TimeSpan.FromSeconds(Time), new Vector2(-400, -400), new Vector2(0, 0))
						{
							EaseFunction = EaseFunction.Bounce
						};
						_animationInProgress = true;
						an.Complete += (s, e) => _animationInProgress = false;
						an.Start();

						_starEffect = null;
						_starEffect = new StarParticleEffect(_time, false, 0.6f);
						_starEffect.Start();
					}

					if (timePlayedTag < _playerMinutesPlayed)
					{
						// Play time counts over 1.5 seconds instead of one.
						timePlayedTag = Math.Min(timePlayedTag + _playerMinutesPlayed / (Time * 1.5f) * (gameTime.ElapsedGameTime.TotalSeconds), _playerMinutesPlayed);
						_time.BodyText = GameOptionHelpers.FriendlyTimePlayed(timePlayedTag);
						_time.Tag = timePlayedTag;
					}
					else if (!_animationInProgress)
					{
						_starEffect.Stop();
						_animationState++;
					}

					// After stage 4 the state is 5, which matches no case, so only the ribbon
					// pulse and base update keep running.
					break;
			}

			// Both ribbons pulse between 0.98 and 1.0 scale, following the absolute sine of total
			// game time, which repeats every pi seconds.
			_ribbonBack.Scale = MathHelper.SmoothStep(0.98f, 1f, (float)Math.Abs(Math.Sin(gameTime.TotalGameTime.TotalSeconds)));
			_ribbonFront.Scale = MathHelper.SmoothStep(0.98f, 1f, (float)Math.Abs(Math.Sin(gameTime.TotalGameTime.TotalSeconds)));

			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
		}

		/// <summary>
		/// The back button also comes here with `force` false. The looping XP sound is stopped and
		/// disposed before the base leaves the screen.
		/// </summary>
		public override bool HandleBack(bool force)
		{
			if (_earnXpSoundEffect != null)
			{
				_earnXpSoundEffect.Stop();
				_earnXpSoundEffect.Dispose();
			}
			return base.HandleBack(force);
		}
		#endregion

		#region Private and internal constants, fields, properties and events

		private readonly int _xpEarnedThisLevel;
		private readonly int _level;
		private readonly int _xpRequiredForNextLevel;
		/// <summary>
		/// Horizontal gap between neighbouring stat blocks.
		/// </summary>
		private readonly float _padding = 20f;

		private SpriteControl _ribbonBack;
		private SpriteControl _ribbonFront;
		private SpriteControl _ribbonContainer;

		private SpriteControl _progressFill;
		private SpriteControl _progress;

		private readonly int _playerWins;
		private readonly int _playerLosses;
		private readonly double _playerMinutesPlayed;

		/// <summary>
		/// 0 waits out the delay, 1 fills the XP bar, 2 counts wins, 3 counts losses, 4 counts play
		/// time; any later value does nothing.
		/// </summary>
		private int _animationState;

		private TextBlock _progressTextBlock;
		private StyledTextBlock _wins;
		private StyledTextBlock _losses;
		private StyledTextBlock _time;

		/// <summary>
		/// One second passes before the XP bar starts filling.
		/// </summary>
		TimeSpan _animationDelay = TimeSpan.FromSeconds(1.0);

		private readonly Control _rootControl;

		private StarParticleEffect _starEffect;

		/// <summary>
		/// True while a stat block's bounce-in runs, so the next stage waits for it.
		/// </summary>
		private bool _animationInProgress;

		/// <summary>
		/// Set to null if playing it throws.
		/// </summary>
		private SoundEffectInstance _earnXpSoundEffect;
		#endregion
	}
}
