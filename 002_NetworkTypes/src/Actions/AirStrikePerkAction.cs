/*
 * Game action subtype whose only payload is one Target map position.
 */
namespace NetworkTypes.Actions
{
    public class AirStrikePerkAction : GameAction
    {
        public AirStrikePerkAction() { }
        public MapPosition Target { get; set; }
    }
}
