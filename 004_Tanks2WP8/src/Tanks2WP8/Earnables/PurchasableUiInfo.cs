/*
 * A static table gives each store purchasable its main sprite from the "Store" sheet, plus a small
 * sprite for the coin, box and gold items. The static constructor fills the table once, before the
 * class is first used, so that sheet must be available by then. GetInfo only indexes into the
 * table.
 */
using System.Collections.Generic;
using Tanks2WP8.Menus;
using Tanks2Engine.Earnables;
using Tanks2WP8.Core.Sprites;

namespace Tanks2WP8.Earnables
{
  /// <summary>
  /// connects a purchasable to a sprite
  /// </summary>
  public class PurchasableUiInfo : UiInfo
  {
    /// <summary>
    /// Holds one entry per purchasable that has store art; eight entries are added below.
    /// </summary>
    private static readonly Dictionary<Purchasable, PurchasableUiInfo> Info;

    static PurchasableUiInfo()
    {
      Info = new Dictionary<Purchasable, PurchasableUiInfo>();

      // The sheet is fetched once here, so every entry's sprites come from the same sheet
      // instance.
      SpriteSheet storeSheet = SpriteSheet.GetSheet("Store");

      // The first three entries set only Sprite, so their SmallSprite stays null; callers must
      // check before drawing it.
      Info[Purchasable.TurnOffAds] = new PurchasableUiInfo
      {
        Sprite = storeSheet.GetSprite("RemoveAds")
      };
      Info[Purchasable.CamoUnits] = new PurchasableUiInfo
      {
        Sprite = storeSheet.GetSprite("CamoUnits")
      };
      Info[Purchasable.EarnXpFaster] = new PurchasableUiInfo
      {
        Sprite = storeSheet.GetSprite("XP10X")
      };
      Info[Purchasable.GoldCoins] = new PurchasableUiInfo
      {
        Sprite = storeSheet.GetSprite("GoldCoins"),
        SmallSprite = storeSheet.GetSprite("GoldCoinsSmall")
      };
      Info[Purchasable.MysteryBox] = new PurchasableUiInfo
      {
        Sprite = storeSheet.GetSprite("MysteryBox"),
        SmallSprite = storeSheet.GetSprite("MysteryBoxSmall")
      };
      Info[Purchasable.GoldBar] = new PurchasableUiInfo
      {
        Sprite = storeSheet.GetSprite("GoldBar"),
        SmallSprite = storeSheet.GetSprite("GoldBarSmall")
      };
      Info[Purchasable.GoldChest] = new PurchasableUiInfo
      {
        Sprite = storeSheet.GetSprite("GoldChest"),
        SmallSprite = storeSheet.GetSprite("GoldChestSmall")
      };
      Info[Purchasable.GoldTreasure] = new PurchasableUiInfo
      {
        Sprite = storeSheet.GetSprite("GoldTreasure"),
        SmallSprite = storeSheet.GetSprite("GoldTreasureSmall")
      };
    }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for a purchasable that was not added in
    /// the static constructor.
    /// </summary>
    public static PurchasableUiInfo GetInfo(Purchasable purchasable)
    {
      return Info[purchasable];
    }

    public Sprite SmallSprite { get; private set; }
  }
}
