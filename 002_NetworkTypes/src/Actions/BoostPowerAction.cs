/*
 * Game action with no payload, so its runtime type is the whole message.
 */
namespace NetworkTypes.Actions
{
    public class BoostPowerAction : GameAction
    {
        public BoostPowerAction() { }
    }
}
