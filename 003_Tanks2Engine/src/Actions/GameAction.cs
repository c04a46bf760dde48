namespace Tanks2Engine.Actions
{
    using System.Collections.Generic;
    using Tanks2Engine.Game;
    using Tanks2Engine.Objectives;
    using Tanks2Engine.Perks;
    using Tanks2Engine.Units;

    /// <summary>
    /// One step of a turn. ApplyAction changes the game through the TurnBuilder and adds the action
    /// to the game's ActionsPlayed, the list a turn submits and replays.
    /// </summary>
    public abstract class GameAction
    {
        public void ApplyAction(TurnBuilder turnBuilder)
        {
            Apply(turnBuilder);
            turnBuilder.Game.ActionsPlayed.Add(this);
        }

        /// <summary>
        /// Actions hold only values, so a member-wise copy is a full copy.
        /// </summary>
        public GameAction Clone()
        {
            return (GameAction)MemberwiseClone();
        }

        protected abstract void Apply(TurnBuilder turnBuilder);

        /// <summary>
        /// Active perks are paid with the current player's power.
        /// </summary>
        protected static void SpendPower(TurnBuilder turnBuilder, ActivePerk perk)
        {
            turnBuilder.Game.PlayerStats[turnBuilder.CurrentPlayer].Power -= ActivePerkInfo.GetCost(perk);
        }

        /// <summary>
        /// Applies damage, heals, flags, deaths and kill earnings; an enemy unit killed earns its
        /// killer Destroy (a wall is no unit kill). attacker is null for an air strike, which takes
        /// no return fire.
        /// </summary>
        protected static void ApplyCombatResults(TurnBuilder turnBuilder, Unit attacker, IEnumerable<CombatResult> results)
        {
            var game = turnBuilder.Game;
            foreach (var result in results)
            {
                result.Defender.Hp -= result.DamageToDefender;
                result.Defender.Flags |= result.FlagsSetOnDefender;
                if (result.DefenderKilled)
                {
                    game.Units.Remove(result.Defender);
                    AddEarnings(game, result.EarningsOnDefender);
                    if (result.Defender.Owner == turnBuilder.OtherPlayer)
                        game.TriggerGameObjective(turnBuilder.CurrentPlayer, GameObjective.Destroy);
                }

                if (attacker != null)
                {
                    attacker.Hp -= result.DamageToAttacker;
                    if (result.AttackerKilled)
                    {
                        game.Units.Remove(attacker);
                        AddEarnings(game, result.EarningsOnAttacker);
                        game.TriggerGameObjective(result.Defender.Owner, GameObjective.Destroy);
                    }
                }
            }
        }

        private static void AddEarnings(GameData game, Earnings earnings)
        {
            for (int player = 0; player < 2; player++)
            {
                game.PlayerStats[player].Power += earnings.Power[player];
                game.PlayerStats[player].Money += earnings.Money[player];
            }
        }
    }
}
