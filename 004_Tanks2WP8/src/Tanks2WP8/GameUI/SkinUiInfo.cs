/*
 * Builds the skin choices for the selector UI: a default tank skin, and a camouflage skin that
 * stays locked until the CamoUnits durable purchase is owned. GetSkinSelectorItems wraps each
 * choice in a SelectorItem whose Value is the Skin and keeps the full info in UiInfo.
 */
using System.Collections.Generic;
using Tanks2Engine.Earnables;
using Tanks2Engine.Units;
using Tanks2WP8.Earnables;
using Tanks2WP8.Menus;

namespace Tanks2WP8.GameUI
{
    public class SkinUiInfo : UiInfo
    {
        public Skin Skin { get; private set; }

        public static List<SkinUiInfo> GetSkins()
        {
            // Checked on every call, so the lock state reflects ownership at the moment the list
            // is built.
            var hasCamo = EarnableManager.Instance.HasDurable(DurablePurchase.CamoUnits);
            var items = new List<SkinUiInfo>();
            items.Add(new SkinUiInfo()
            {
                Name = "Default",
                Skin = Skin.Default,
                Sprite = UnitUI.GetUI(UnitType.Tank, UnitUIMode.Outline, true).Sprite,
            });

            items.Add(new SkinUiInfo()
            {
                Name = "Camo",
                Skin = Skin.Camouflage,
                Locked = !hasCamo,
                Sprite = UnitUI.GetUI(UnitType.Tank, UnitUIMode.Outline, Skin.Camouflage, true).Sprite,
                Purchase = Purchasable.CamoUnits,
            });

            return items;
        }

        public static List<SelectorItem> GetSkinSelectorItems()
        {
            var all = GetSkins();
            var items = new List<SelectorItem>();
            foreach (var info in all)
            {
                // Each SelectorItem carries the Skin as its Value, so selecting an item yields the
                // skin directly.
                items.Add(new SelectorItem() { Name = info.Name, UiInfo = info, Sprite = info.Sprite, Value = info.Skin });
            }
            return items;
        }
    }
}
