using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using Tanks2Engine.Earnables;
using Tanks2Engine.Utilities;
using Tanks2WP8.Platform;

namespace Tanks2WP8.Android
{
    /// <summary>
    /// Keeps the settings as JSON in "settings.txt" in the personal folder, written by SaveChanges;
    /// the data files sit beside it. Shipped content is read through MonoGame's TitleContainer,
    /// which opens the app's Assets on Android.
    /// </summary>
    public class AndroidSettings : ISettings
    {
        [JsonProperty]
        private readonly Dictionary<Guid, DateTime> _lastMessageReadTimes = new Dictionary<Guid, DateTime>();

        public AndroidSettings()
        {
            try
            {
                if (File.Exists(SettingsPath))
                    JsonConvert.PopulateObject(File.ReadAllText(SettingsPath), this);
            }
            catch (Exception e)
            {
                // Unreadable settings are logged and the defaults are used.
                Logger.Instance.LogUnexpectedException("AndroidSettings", e);
            }

            // The device id is made on the first run and kept from then on.
            if (DeviceId == Guid.Empty)
            {
                DeviceId = Guid.NewGuid();
                SaveChanges();
            }
        }

        [JsonProperty]
        public Guid DeviceId { get; private set; }
        public Guid? UserId { get; set; }

        public string EmailAddress { get; set; }

        public string DisplayName { get; set; }

        public bool PlaySounds { get; set; } = true;
        public bool PlayMusic { get; set; } = true;
        public bool ShouldPromptForAge { get; set; }
        public bool MultiplayerTooltipShown { get; set; }
        public bool TutorialShown { get; set; }

        public bool NotificationsAreEnabled { get; set; }
        public bool ShouldPromptForNotifications { get; set; } = true;
        public bool ShouldPromptForReview { get; set; } = true;

        public int PreferredMapIndex { get; set; }
        public int PreferredEnemyIndex { get; set; }
        public int PreferredHeroIndex { get; set; }
        public int PreferredActivePerkIndex { get; set; }
        public int PreferredPassivePerkIndex { get; set; }
        public int PreferredSkinIndex { get; set; }

        public int CachedXp { get; set; }
        public int CachedCoins { get; set; }
        public List<DurablePurchase> CachedDurables { get; set; } = new List<DurablePurchase>();

        /// <summary>
        /// 0 on a fresh install.
        /// </summary>
        public int VersionLastRun { get; set; }

        public void SaveChanges()
        {
            // Saves come from the game thread and from tasks, so one writes at a time.
            lock (_lastMessageReadTimes)
            {
                try
                {
                    File.WriteAllText(SettingsPath, JsonConvert.SerializeObject(this));
                }
                catch (Exception e)
                {
                    Logger.Instance.LogUnexpectedException("AndroidSettings.SaveChanges", e);
                }
            }
        }

        /// <summary>
        /// DateTime.MinValue for a game whose messages were never read.
        /// </summary>
        public DateTime GetLastMessageReadTime(Guid gameId)
        {
            lock (_lastMessageReadTimes)
            {
                DateTime time;
                return _lastMessageReadTimes.TryGetValue(gameId, out time) ? time : DateTime.MinValue;
            }
        }

        public void SetLastMessageReadTime(Guid gameId, DateTime time)
        {
            lock (_lastMessageReadTimes)
            {
                _lastMessageReadTimes[gameId] = time;
            }
        }

        public Task<StreamReader> GetLocalContent(string path)
        {
            return Task.Run(() => new StreamReader(TitleContainer.OpenStream(path)));
        }

        /// <summary>
        /// Null when the file does not exist yet; the callers check.
        /// </summary>
        public Task<StreamReader> GetDataFileStreamReader(string name)
        {
            return Task.Run(() =>
                {
                    var path = Path.Combine(DataPath, name);
                    return File.Exists(path) ? new StreamReader(path) : null;
                });
        }

        /// <summary>
        /// Creates the file, or empties the one there.
        /// </summary>
        public Task<StreamWriter> GetDataFileStreamWriter(string name)
        {
            return Task.Run(() => new StreamWriter(Path.Combine(DataPath, name)));
        }

        static string DataPath
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal); }
        }

        static string SettingsPath
        {
            get { return Path.Combine(DataPath, "settings.txt"); }
        }
    }
}
