/*
 * Game action holding a hero UnitType and three int selections: active perk, passive perk and
 * skin. If HeroType is never set, it reads as Scout, the first UnitType member.
 */
namespace NetworkTypes.Actions
{
    public class JoinGameAction : GameAction
    {
        public JoinGameAction() { }
        public UnitType HeroType { get; set; }
        public int ActivePerk { get; set; }
        public int PassivePerk { get; set; }
        public int Skin { get; set; }
    }
}
