/*
 * Empty base class that every action class here derives from; each subtype adds its own payload
 * properties.
 */
namespace NetworkTypes.Actions
{
    public class GameAction
    {
        public GameAction() { }
    }
}
