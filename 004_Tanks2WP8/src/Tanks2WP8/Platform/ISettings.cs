/*
 * One platform contract for per-device settings and caches. It covers identity (a fixed device id,
 * a nullable user id, email and display name), sound, prompt and tutorial flags, and preferred
 * selection indices. It also holds per-game last-read message times and cached xp, coins and
 * durable purchases. Async calls return readers for packaged content and readers or writers for
 * named data files; Tanks2Game reads map XML through GetLocalContent. Tanks2Game jumps to a game
 * from a launch parameter only when UserId has a value, and it gates theme music on PlayMusic.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Threading.Tasks;

using Tanks2Engine.Earnables;

namespace Tanks2WP8.Platform
{
    public interface ISettings
    {
        Guid DeviceId { get; }
        Guid? UserId { get; set; }

        string EmailAddress { get; set; }

        string DisplayName { get; set; }

        bool PlaySounds { get; set; }
        bool PlayMusic { get; set; }
        bool ShouldPromptForAge { get; set; }
        bool MultiplayerTooltipShown { get; set; }
        bool TutorialShown { get; set; }

        bool NotificationsAreEnabled { get; set; }
        bool ShouldPromptForNotifications { get; set; }
        bool ShouldPromptForReview { get; set; }
        
        int PreferredMapIndex { get; set; }
        
        int PreferredEnemyIndex { get; set; }
        int PreferredHeroIndex { get; set; }
        void SaveChanges();
        
        int PreferredActivePerkIndex { get; set; }
        int PreferredPassivePerkIndex { get; set; }

        int PreferredSkinIndex { get; set; }
        
        DateTime GetLastMessageReadTime(Guid gameId);
        void SetLastMessageReadTime(Guid gameId, DateTime time);

        int CachedXp { get; set; }
        int CachedCoins { get; set; }
        List<DurablePurchase> CachedDurables { get; set; }

        int VersionLastRun { get; set; }

        Task<StreamReader> GetLocalContent(string path);

        Task<StreamReader> GetDataFileStreamReader(string name);
        Task<StreamWriter> GetDataFileStreamWriter(string name);
    }
}
