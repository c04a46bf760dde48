/*
 * Shows a power boost. The title is shown for either side, and for the local player a 50-power orb
 * flies from the HUD settings button. Both are started rather than yielded, so the chain finishes
 * at once while they play on.
 */
using System.Collections.Generic;
using MelneLor.Animations;
using MelneLor.Controls;
using Tanks2WP8.Core.Misc;

namespace Tanks2WP8.GameUI.Simulations
{
    public class BoostPowerSimulation : AnimationChain
    {
        private readonly HudControl _hud;
        private readonly MapControl _map;
        protected readonly ControlBasedScreen _screen;
        private readonly bool _isEnemy;

        public BoostPowerSimulation(ControlBasedScreen screen, HudControl hud, MapControl map, bool isEnemy)
        {
            _screen = screen;
            _hud = hud;
            _map = map;
            _isEnemy = isEnemy;
        }

        protected override IEnumerable<IAnimation> Animations()
        {
            if (!_isEnemy)
                ScoreAnimations.CreateOrbAnimation(_hud.SettingsButton, _map, 50, _hud, true).Start();

            PerkAnimations.CreatePerkTitleAnimation(_screen, "POWER BOOST", _isEnemy).Start();

            yield break;
        }
    }
}
