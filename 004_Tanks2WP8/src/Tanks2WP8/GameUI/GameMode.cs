/*
 * Fifteen modes for the in-game UI, covering moving, action selection, buying, submitting,
 * playback of local or opponent moves, AI play and overlay screens. A variable of this type holds
 * one mode at a time. ReadyToMove is zero and so is the default.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelneLor.Controls;
using Tanks2WP8.Core.Misc;
using Tanks2WP8.Core.Sprites;
using Tanks2Engine.Actions;
using Tanks2Engine.Game;
using Tanks2Engine.Units;

namespace Tanks2WP8.GameUI
{
    public enum GameMode
    {
        ReadyToMove,
        MovingUnit,
        SelectingAction,
        BuyingUnit,
        GameOver,
        OtherPlayersMove,
        SubmittingMove,
        PlayingLocalSimulation,
        PlayingOpponentMoves,
        ShowingGameOptions,
        ShowingMessaging,
        SelectingActivePerkDetails,
        ShowingEnemyDetails,
        AiPlaying,
        PlayingForMe
    }
}
