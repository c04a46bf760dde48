/*
 * Device storage for games keyed by game Guid: whole RoundState snapshots, plus partial action
 * lists saved and fetched per move number. The fetch, save and delete calls are asynchronous,
 * while Reset and LocalGames are synchronous. Tanks2Game calls Reset when game services sign in.
 */
using System;
using System.Collections.Generic;

using NetworkTypes;
using Tanks2WP8.GameUI;
using System.Threading.Tasks;
using Tanks2Engine.Actions;
using Tanks2Engine.Game;

namespace Tanks2WP8.Platform
{
    public interface ILocalGameStore
    {
        void Reset();

        List<GameSummary> LocalGames();

        Task<RoundState> FetchGame(Guid gameId);
        Task SaveGame(Guid gameId, RoundState roundState);
        Task DeleteGame(Guid gameId);

        Task<List<GameAction>> FetchPartialActions(Guid gameId, int moveNumber);
        Task SavePartialActions(Guid gameId, int moveNumber, 
            List<GameAction> actions);
        Task DeletePartialActions(Guid gameId);
    }
}
