/*
 * Game action with no payload; only its subtype tells it apart from the others.
 */
namespace NetworkTypes.Actions
{
    public class ChargePerkAction : GameAction
    {
        public ChargePerkAction() { }
    }
}
