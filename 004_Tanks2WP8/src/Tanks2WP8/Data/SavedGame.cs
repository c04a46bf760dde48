/*
 * Bundles a game summary, two state strings, a list of action strings and an AI skill level into
 * one object.
 */
using Tanks2Engine.AI;
using NetworkTypes;
using System.Collections.Generic;

namespace Tanks2WP8.Data
{
    public class SavedGame
    {
        public GameSummary Summary { get; set; }
        public string PreviousState { get; set; }
        public List<string> PreviousActions { get; set; }
        public string CurrentState { get; set; }
        public AiSkillLevel SkillLevel { get; set; }
    }
}
