/*
 * Three store categories: Sale, Coins and Unlocks, with Sale as the default.
 */
using Microsoft.Xna.Framework;

namespace Tanks2WP8.Menus.Store
{
    public enum StoreType
    {
        Sale,
        Coins,
        Unlocks
    }
}
