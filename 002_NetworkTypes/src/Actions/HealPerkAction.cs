/*
 * Game action with no payload; the subtype itself is the only information it carries.
 */
namespace NetworkTypes.Actions
{
    public class HealPerkAction : GameAction
    {
        public HealPerkAction() { }
    }
}
