/*
 * Builds the in-game menu popover. It shows a coin total with a button to buy more coins, then a
 * column of buttons that depends on the match. On the player's own turn it offers redo turn, play
 * for me and resign, plus boost power against an AI. Against a named human opponent it adds view
 * enemy info. A running y cursor stacks the buttons and sizes the container. Each action button
 * closes the popover and raises its event, but only when a handler is attached and, where needed,
 * the purchase succeeds. Update polls the coin balance every frame.
 */
using System;
using Microsoft.Xna.Framework;
using MelneLor;
using MelneLor.Controls;
using MelneLor.Misc;
using Tanks2Engine.Earnables;
using Tanks2Engine.Game;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Earnables;
using Tanks2WP8.Menus;
using Tanks2WP8.Menus.Store;
using TextBlock = MelneLor.Controls.TextBlock;

namespace Tanks2WP8.GameUI
{
	public class GameOptionsControl : PopoverControl
	{
		private readonly TextBlock _coinTotalText;
		private readonly NineGrid _coinTotalContainer;
		private readonly SpriteControl _addCoinsButton;
		private  MenuButton _boostPower;
		private int _coinTotal; //keep cointotal here and compare each frame so we don't need to create an event.
		/// <summary>
		/// These coins are added only to the displayed total, giving 50 in tutorial mode and 0
		/// otherwise. They are never spent.
		/// </summary>
		private int _fakeCoins;
		public event EventHandler RedoTurn;
		public event EventHandler PlayForMe;
		public event EventHandler Resign;
		public event EventHandler BoostPower;

		public GameOptionsControl(
			ControlBasedScreen screen, 
			TurnBuilder turnBuilder, 
			int opponentIndex, 
			string opponentName, 
			int opponentWins,
			int opponentLosses,
			int opponentTimePlayedInSeconds,
			bool isPlayerTurn,
			bool isAiOpponent,
			bool isTutorialMode)
			: base(screen, isPlayerTurn)
		{
			var popoverSheet = SpriteSheet.GetSheet("Popover");

			var colHeader = new TextBlock(screen, this, "MENU", FontSize.Large, Constants.UIConstants.TextColor);
			colHeader.RelativePositionInVixels = new Vector2(90, 55);

			// y is the vertical layout cursor, and each added button moves it down by the button's
			// height plus an 18-vixel gap.
			float y = 180;

			_coinTotal = EarnableManager.Instance.Coins;
			_fakeCoins = isTutorialMode ? 50 : 0;
			var ribbonContainer = new NineGrid(Screen, this, SpriteSheet.GetSheet("Barracks").GetSprite("RibbonContainer"));
			_coinTotalContainer = new NineGrid(Screen, this, SpriteSheet.GetSheet("Menus").GetSprite("CoinTotal"));

			var coinTotalSprite = new SpriteControl(Screen, this, SpriteSheet.GetSheet("Menus").GetSprite("LargeCoins"));
			var addCoinSprite = new SpriteControl(Screen, this, SpriteSheet.GetSheet("Menus").GetSprite("CoinAdd"));
			addCoinSprite.IsButton = true;
            _addCoinsButton = addCoinSprite;

			coinTotalSprite.RelativePositionInVixels = new Vector2(40, y-30);
			// The ribbon starts at the horizontal centre of the coin icon, so the icon overlaps
			// its left end. The icon itself sits 30 vixels above the ribbon.
			ribbonContainer.RelativePositionInVixels = new Vector2(coinTotalSprite.RelativePositionInVixels.X + 0.5f * coinTotalSprite.WidthInVixels, y);
			ribbonContainer.HeightInVixels = coinTotalSprite.HeightInVixels * 0.8f;
			ribbonContainer.WidthInVixels = 650;
			// Centres the coin container vertically within the ribbon.
			_coinTotalContainer.RelativePositionInVixels = new Vector2(ribbonContainer.RelativePositionInVixels.X, ribbonContainer.RelativePositionInVixels.Y + ribbonContainer.HeightInVixels*0.5f - _coinTotalContainer.HeightInVixels*0.5f);

			_coinTotalText = new TextBlock(Screen, _coinTotalContainer, GameOptionHelpers.ToUIString(_coinTotal + _fakeCoins), FontSize.Medium, Constants.UIConstants.TextColor);
			_coinTotalText.RelativePositionInVixels =
				new Vector2(65+50 , 5 + _coinTotalText.Parent.HeightInVixels /2 - _coinTotalText.HeightInVixels /2);

			//add button event
			_addCoinsButton.Clicked += (s, e) =>
			{
				var popup = new StoreCoinRefillPopup(screen);
			}; 
			// This needs to run after the text and the add-coins button exist, because it sizes
			// the container from the text and then places the button.
			UpdateCoinTotal();
			y += ribbonContainer.HeightInVixels + 30;

			PurchasableInfo info;
			MenuButton button;
			if (isPlayerTurn)
			{
				info  = PurchasableInfo.GetInfo(Purchasable.RedoTurn);
				button = new MenuButton(screen,this,info);

				button.RelativePositionInVixels = new Vector2(82, y);
				// Redo turn is enabled only when at least one action has been played this turn.
				button.IsEnabled = turnBuilder.Game.ActionsPlayed.Count > 0;
				var buyCoins = button;
				buyCoins.Clicked += (object sender, TimedEventArgs args) =>
				{
					// In tutorial mode redo never fires, because the check skips the purchase
					// entirely.
					if (!isTutorialMode && PurchaseHandler.HandlePurchase(Screen, Purchasable.RedoTurn))
					{
						if (RedoTurn != null)
						{
							Close();
							RedoTurn(this, EventArgs.Empty);
						}
					}
				};
				y += buyCoins.HeightInVixels + 18;

				info = PurchasableInfo.GetInfo(Purchasable.PlayTurnForMe);
				button = new MenuButton(screen, this, info);
				button.RelativePositionInVixels = new Vector2(82, y);
				button.IsEnabled = true;
				var playForMe = button;
				playForMe.Clicked += (object sender, TimedEventArgs args) =>
				{
					if (!isTutorialMode && PurchaseHandler.HandlePurchase(Screen, Purchasable.PlayTurnForMe))
					{
						if (PlayForMe != null)
						{
							Close();
							PlayForMe(this, EventArgs.Empty);
						}
					}
				};

				y += playForMe.HeightInVixels + 18;

				if (isAiOpponent)
				{
					info = PurchasableInfo.GetInfo(Purchasable.BoostPower);
					// _boostPower exists only when isPlayerTurn and isAiOpponent are both true.
					// EnterTutorialMode dereferences it, so it expects that configuration.
					_boostPower = new MenuButton(screen,this,info);
					_boostPower.RelativePositionInVixels = new Vector2(82,y);
					_boostPower.Clicked += (object sy, TimedEventArgs ey) =>
					{
				        // This is the reverse of the other buttons: in tutorial mode the purchase
				        // is skipped and boost fires directly, while outside it boost fires only
				        // when the purchase succeeds.
				        if (isTutorialMode || PurchaseHandler.HandlePurchase(Screen, Purchasable.BoostPower))
				        {
				            if (BoostPower != null)
				            {
				                Close();
				                BoostPower(this, EventArgs.Empty);
				            }
				        }
					};
					y += _boostPower.HeightInVixels + 18;
				}
			}

			// Enemy info is offered only for human opponents with a non-empty name.
			if (!String.IsNullOrEmpty(opponentName) && !isAiOpponent)
			{
				button = new MenuButton(screen, this, "VIEW ENEMY INFO");
				button.RelativePositionInVixels = new Vector2(82, y);

				var infoButton = button;
				infoButton.Clicked += (s, e) =>
				{
					var playerCard = new PlayerCardControl(screen, opponentName, opponentWins, opponentLosses, opponentTimePlayedInSeconds, opponentIndex, turnBuilder, false);
				};
				y += infoButton.HeightInVixels + 18;
			}
			if (isPlayerTurn)
			{
				button = new MenuButton(screen, this, "RESIGN");
				button.RelativePositionInVixels = new Vector2(82, y);
				button.IsEnabled = true;
				var resign = button;
				resign.Clicked += (object sy, TimedEventArgs ey) =>
				{
					// In tutorial mode pressing resign does nothing. Otherwise a confirmation
					// dialog opens, and Resign is raised only when its action button is pressed.
					if (!isTutorialMode)
					{
						var resignDialog = new DialogPopup(screen, "RESIGN", "Are you sure you want to resign?", "RESIGN", true);
						resignDialog.ActionPressed += (u, uu) =>
						{
							if (Resign != null)
							{
								Close();
								Resign(this, EventArgs.Empty);
							}
						};
					}
				};
				y += resign.HeightInVixels + 18;
			}

			// The container height is the final cursor position plus 72 vixels of bottom padding,
			// so it grows with the number of buttons added.
			_container.HeightInVixels = y + 72;
		}

	    /// <summary>
	    /// Locks the menu for the tutorial by disabling the close and add-coins buttons, dimming
	    /// add-coins to half opacity, hiding the mask and highlighting the boost button.
	    /// </summary>
	    public void EnterTutorialMode()
	    {
            _closeButton.IsEnabled = false;
            _boostPower.IsHighlighted = true;
	        _mask.IsVisible = false;
            _addCoinsButton.IsEnabled = false;
            _addCoinsButton.Opacity = 0.5f;

	    }

	    private void UpdateCoinTotal()
		{
			_coinTotalText.Text = GameOptionHelpers.ToUIString(_coinTotal + _fakeCoins);
			// The container width follows the text: its X offset plus its width plus 5 vixels. A
			// longer number therefore widens the container.
			_coinTotalContainer.WidthInVixels = _coinTotalText.RelativePositionInVixels.X + _coinTotalText.WidthInVixels + 5;

			// Places the add-coins button 10 vixels right of the container and centres it
			// vertically on it. For example, an 80-vixel button beside a 60-vixel container sits
			// 10 vixels higher.
			_addCoinsButton.RelativePositionInVixels = new Vector2(_coinTotalContainer.RelativePositionInVixels.X + _coinTotalContainer.WidthInVixels+ 10,
				_coinTotalContainer.RelativePositionInVixels.Y - (_addCoinsButton.HeightInVixels - _coinTotalContainer.HeightInVixels)/2);
		}

		public override void Update(GameTime gameTime)
		{
			// Relayout happens only when the balance changes, such as after a purchase from the
			// refill popup.
			if (_coinTotal != EarnableManager.Instance.Coins)
			{
				_coinTotal = EarnableManager.Instance.Coins;
				UpdateCoinTotal();
			}
			base.Update(gameTime);


		}
	}
}
