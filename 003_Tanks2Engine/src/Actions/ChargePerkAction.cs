namespace Tanks2Engine.Actions
{
    using Tanks2Engine.Perks;

    /// <summary>
    /// Multiplies the move range of the current player's units for the rest of the turn.
    /// </summary>
    public class ChargePerkAction : TurnPerkAction
    {
        public ChargePerkAction()
            : base(ActivePerk.Charge)
        {
        }
    }
}
