/*
 * Bundles the screen, HUD, map control, turn builder and modal dialog that scripts work with, plus
 * a call to advance to the next turn.
 */
using MelneLor.Controls;
using Tanks2WP8.GameUI;

using Tanks2Engine.Game;

namespace Tanks2WP8.Tutorial
{
    public interface IScriptContext
    {
        ControlBasedScreen Screen { get; }
        HudControl HudControl { get; }
        MapControl MapControl { get; }
        TurnBuilder TurnBuilder { get; }
        ModalDialog Dialog { get; }
        void AdvanceToNextTurn();
    }
}
