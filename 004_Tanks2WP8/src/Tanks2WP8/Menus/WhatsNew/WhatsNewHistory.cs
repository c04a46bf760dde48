/*
 * Holds the newest release-notes version number and the entries that WhatsNewPopup lists.
 */
using System;

namespace Tanks2WP8.Menus.WhatsNew
{
    public static class WhatsNewHistory
    {
        public static readonly int LatestVersion = 10;
        /// <summary>
        /// Entries must be ordered newest first, because the popup stops at the first entry that is
        /// not newer.
        /// </summary>
        public static readonly WhatsNewInfo[] WhatsNew= new[] {
            new WhatsNewInfo
            {
                NewInVersion = 10,
                Title = "Version 1.1",
                Description = new[]
                {
                    "AI difficulty modes (easy, normal, hard, and insane!)", "Bug fixes"
                }
            }
        };
    }
}
