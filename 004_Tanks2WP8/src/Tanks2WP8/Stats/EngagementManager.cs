using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Tanks2WP8.Platform;

namespace Tanks2WP8.Stats
{
    public class EngagementRecord
    {
        public EngagementRecord()
        {
        }

        public Guid? UserId { get; set; }

        public int OnlineTurns { get; set; }

        public int OfflineTurns { get; set; }
    }

    /// <summary>
    /// Counts the turns played by the signed-in user, online ones against people and offline ones
    /// against the computer, and saves them to engagement.txt after every turn.
    /// </summary>
    public class EngagementManager
    {
        private EngagementRecord _record = new EngagementRecord();

        public EngagementManager()
        {
            Refresh();
        }

        public static EngagementManager Instance { get; set; }

        /// <summary>
        /// Loads the saved counts in the background; counts saved for another user are dropped.
        /// </summary>
        public void Refresh()
        {
            var userId = PlatformDependencies.Settings.UserId;

            Task.Run(async () =>
            {
                EngagementRecord record = null;
                try
                {
                    using (var reader = await PlatformDependencies.Settings.GetDataFileStreamReader("engagement.txt"))
                    {
                        if (reader != null)
                        {
                            var serializer = new JsonSerializer();
                            record = (EngagementRecord)serializer.Deserialize(reader, typeof(EngagementRecord));
                        }
                    }
                }
                catch
                {

                }

                if (record == null || record.UserId != userId)
                {
                    record = new EngagementRecord { UserId = userId };
                }
                _record = record;
            });
        }

        public void RecordActivity(bool online)
        {
            // A user who signed in since the last load starts from zero.
            var record = _record;
            if (record.UserId != PlatformDependencies.Settings.UserId)
            {
                record = new EngagementRecord { UserId = PlatformDependencies.Settings.UserId };
                _record = record;
            }

            if (online)
                record.OnlineTurns++;
            else
                record.OfflineTurns++;

            Task.Run(async () =>
            {
                try
                {
                    using (var writer = await PlatformDependencies.Settings.GetDataFileStreamWriter("engagement.txt"))
                    {
                        if (writer != null)
                        {
                            var serializer = new JsonSerializer();
                            serializer.Serialize(writer, record);
                        }
                    }
                }
                catch
                {

                }
            });
        }
    }
}
