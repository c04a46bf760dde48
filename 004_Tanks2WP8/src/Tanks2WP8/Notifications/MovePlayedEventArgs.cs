/*
 * Event data that carries the GUID of the game in which a move was played.
 */
using System;

namespace Tanks2WP8.Notifications
{
    public class MovePlayedEventArgs : EventArgs
    {
        public Guid GameId { get; set; }
    }
}
