/*
 * Plays the end-of-turn score effects for the local player: one city animation for each occupied
 * city, then an orb animation for the power earned and a money animation, all anchored on the HUD
 * play button. The chain itself yields no animations. Each effect is started immediately as a side
 * effect while the iterator runs, so nothing happens until the chain enumerates Animations().
 */
using System.Collections.Generic;
using MelneLor.Animations;
using Tanks2Engine.Game;
using Tanks2Engine.Maps;

namespace Tanks2WP8.GameUI
{
	public class EndOfTurnSimulation : AnimationChain
	{
		private readonly MapControl _map;
		private readonly EndTurnData _endTurnData;
		private readonly MelneLor.Controls.ControlBasedScreen _screen;
		private readonly HudControl _hud;
		private readonly int _currentPlayer;
		private readonly int _playerIndex;

		public EndOfTurnSimulation(
			EndTurnData endTurnData,
			MelneLor.Controls.ControlBasedScreen screen,
			MapControl map,
			int currentPlayer,
			int playerIndex,
			HudControl hud)
		{
			_endTurnData = endTurnData;
			_screen = screen;
			_map = map;
			_currentPlayer = currentPlayer;
			_playerIndex = playerIndex;
			_hud = hud;
		}

		protected override IEnumerable<IAnimation> Animations()
		{
			// Effects only play when the player whose turn ended is the player at this index;
			// otherwise the iterator finishes at once with no effects.
			if (_currentPlayer == _playerIndex)
			{
				foreach (MapPosition cityPos in _endTurnData.CitiesOccupied)
				{
					var worldCoord = _map.GetCellPositionInVixels(cityPos);
					// The animation is started here rather than yielded, so all city animations
					// run alongside each other and alongside the orb and money animations.
					ScoreAnimations.CreateCityAnimation(worldCoord, _map, _hud, false).Start();
				}

				ScoreAnimations.CreateOrbAnimation(_hud.PlayButton, _map, _endTurnData.PowerEarned, _hud, true).Start();
				// The start point is the play button's centre in vixels, shifted by (-55, -100).
				// For example, a button at (800, 400) that is 100 by 60 vixels has its centre at
				// (850, 430), so the money animation starts at (795, 330).
				ScoreAnimations.CreateMoneyAnimation(new Microsoft.Xna.Framework.Vector2(-55, -100) + _hud.ResolutionProvider.PixelToVixel(_hud.PlayButton.AbsolutePositionInPixels) + 0.5f * new Microsoft.Xna.Framework.Vector2(_hud.PlayButton.WidthInVixels, _hud.PlayButton.HeightInVixels), _map, _hud, true).Start();
			}
			// Yielding nothing leaves the chain empty and lets it finish straight away, while the
			// animations started above keep running.
			yield break;
		}
	}
}
