/*
 * Reveals a newly bought unit. It hides the unit, scrolls the map to it, and then fades it in over
 * 300 ms while the spawn sound plays. When the current player matches playerIndex, the power
 * earned is also shown as an orb.
 */
using System.Collections.Generic;
using MelneLor.Animations;
using MelneLor.Sounds;
using Tanks2WP8.Core.Misc;

namespace Tanks2WP8.GameUI.Simulations
{
    public class BuyUnitSimulation : AnimationChain
    {
        private readonly MapControl _map;
        private readonly HudControl _hud;
        private readonly UnitControl _control;
        private readonly int _currentPlayer;
        private readonly int _playerIndex;
        private readonly int _powerEarned;

        public BuyUnitSimulation(UnitControl control, int currentPlayer, int playerIndex, int powerEarned, HudControl hud, MapControl map)
        {
            _control = control;
            _currentPlayer = currentPlayer;
            _playerIndex = playerIndex;
            _powerEarned = powerEarned;
            _hud = hud;
            _map = map;
        }

        protected override IEnumerable<IAnimation> Animations()
        {
            // The unit is hidden before the scroll so it does not appear before its fade-in
            // starts.
            _control.Opacity = 0;

            yield return AnimationHelpers.ScrollMapPositionOnScreen(_control.Position, _map);

            var animation = new List<IAnimation>();

            animation.Add(new UnitControlOpacityAnimation(_control, 0f, 1f, new System.TimeSpan(0, 0, 0, 0, 300)));

            SoundManager.Instance.PlayEffect("UnitSpawn");
            // The orb is shown only when _currentPlayer equals _playerIndex, and it is started
            // rather than added to the group.
            if (_currentPlayer == _playerIndex)
            {
                ScoreAnimations.CreateOrbAnimation(_control,
                    _map, _powerEarned, _hud, false)
                    .Start();
            }

            // The group holds only the fade. Yielding it makes the chain wait for the 300 ms fade.
            yield return new AnimationGroup(animation.ToArray());
        }
    }
}
