using Tanks2Engine.Earnables;
using Tanks2WP8.Core.Sprites;

namespace Tanks2WP8.Menus
{
    /// <summary>
    /// What a menu shows for one choosable or purchasable thing: its name, text and picture, and
    /// whether it is locked and which purchase unlocks it.
    /// </summary>
    public class UiInfo
    {
        public string Name { get; protected set; }

        public string Description { get; protected set; }

        public Sprite Sprite { get; protected set; }

        public bool Locked { get; protected set; }

        public Purchasable? Purchase { get; protected set; }
    }
}
