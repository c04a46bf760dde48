/*
 * Tracks wins, losses and play time in three records: the last totals returned by the server, a
 * batch that is being uploaded, and local changes that have not been reported yet. The public
 * counters add up all three, so a value stays counted while it moves from one record to another.
 * The constructor loads the saved server and unreported records from a JSON file and then uploads.
 * Refresh, a one-minute play timer in Update, and each game result start further uploads on
 * background tasks. A shared _operationInProgress flag is set before each task and cleared after
 * it, and calls that find it set start no new task.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using Tanks2WP8.Networking;
using Tanks2WP8.Platform;

namespace Tanks2WP8.Stats
{
    /// <summary>
    /// The shape of stats.txt. It holds the server totals and the unreported changes; the batch
    /// being uploaded is not written.
    /// </summary>
    public class SavedStats
    {
        public SavedStats()
        {
            
        }

        public StatsRecord StatsFromServer { get; set; }

        public StatsRecord UnreportedStats { get; set; }
    }

    public class StatsManager
    {
        private StatsRecord _latestFromServer;
        private StatsRecord _beingUploaded;
        private StatsRecord _unreported;

        /// <summary>
        /// Set from construction until the first load and upload finish, so Refresh and
        /// RecordGameResult start no upload during that time.
        /// </summary>
        private bool _operationInProgress;
        /// <summary>
        /// Countdown to the next automatic refresh. Update lowers it and Refresh resets it to one
        /// minute.
        /// </summary>
        private TimeSpan _timeToSave = TimeSpan.FromMinutes(1);

        public StatsManager()
        {
            _latestFromServer = new StatsRecord();
            _beingUploaded = new StatsRecord();
            _unreported = new StatsRecord();
            _operationInProgress = true;

            Task.Run(async () =>
            {
                try
                {
                    await LoadData();
                    await UpdateStats(false);
                }
                catch
                {
                    
                }

                // Cleared even when the load or the upload throws, because the catch swallows the
                // exception.
                _operationInProgress = false;
            });
        }

        public static StatsManager Instance { get; set; }

        /// <summary>
        /// Example: 5 server wins, 1 win in the upload and 2 unreported wins give 7.
        /// </summary>
        public int Wins { get { return _latestFromServer.Wins + _beingUploaded.Wins + _unreported.Wins; } }

        public int Losses { get { return _latestFromServer.Losses + _beingUploaded.Losses + _unreported.Losses; } }

        public int TimePlayedInSeconds
        {
            // The sum is truncated to whole seconds by the cast.
            get { return (int)(_latestFromServer.TimePlayed.Add(_beingUploaded.TimePlayed).Add(_unreported.TimePlayed)).TotalSeconds; }
        }

        public void Refresh()
        {
            if (!_operationInProgress)
            {
                // Reset only when an upload actually starts. While one is running, the timer stays
                // negative and Update calls Refresh on every frame until it can start.
                _timeToSave = TimeSpan.FromMinutes(1);
                _operationInProgress = true;

                Task.Run(async () =>
                {
                    try
                    {
                        await UpdateStats(true);
                    }
                    catch
                    {

                    }

                    _operationInProgress = false;
                });
            }
        }

        public void Update(GameTime gameTime)
        {
            var deltaTime = gameTime.ElapsedGameTime;
            // A frame that took a second or more is skipped entirely, so long pauses add no play
            // time and do not move the timer.
            if (deltaTime.TotalSeconds < 1)
            {
                _unreported.TimePlayed = _unreported.TimePlayed.Add(gameTime.ElapsedGameTime);
                _timeToSave = _timeToSave.Subtract(gameTime.ElapsedGameTime);

                if (_timeToSave.TotalSeconds < 0)
                {
                    Refresh();
                }
            }
        }

        public void RecordGameResult(bool isWin)
        {
            if (isWin)
                _unreported.Wins++;
            else
                _unreported.Losses++;

            // Starts the same upload as Refresh but leaves the save timer alone. If an upload is
            // already running, this result waits in _unreported for the next one.
            if (!_operationInProgress)
            {
                _operationInProgress = true;
                Task.Run(async () =>
                {
                    try
                    {
                        await UpdateStats(true);
                    }
                    catch
                    {

                    }

                    _operationInProgress = false;
                });
            }

            if (isWin && PlatformDependencies.GameServices != null)
            {
                // Reports the combined win total, which includes wins the server has not confirmed
                // yet.
                PlatformDependencies.GameServices.ReportWins(Wins);
            }
        }

        private async Task LoadData()
        {
            try
            {
                using (var reader = await PlatformDependencies.Settings.GetDataFileStreamReader("stats.txt"))
                {
                    if (reader != null)
                    {
                        var serializer = new JsonSerializer();

                        var savedStats = (SavedStats) serializer.Deserialize(reader, typeof (SavedStats));
                        // Replaces both in-memory records with the saved ones.
                        _latestFromServer = savedStats.StatsFromServer;
                        _unreported = savedStats.UnreportedStats;
                    }
                }
            }
            catch
            {
                
            }
        }

        private async Task SaveData()
        {
            try
            {
                using (var writer = await PlatformDependencies.Settings.GetDataFileStreamWriter("stats.txt"))
                {
                    if (writer != null)
                    {
                        var savedStats = new SavedStats()
                        {
                            StatsFromServer = _latestFromServer,
                            UnreportedStats = _unreported
                        };

                        var serializer = new JsonSerializer();
                        serializer.Serialize(writer, savedStats);
                    }
                }
            }
            catch
            {
                
            }
        }

        private async Task UpdateStats(bool alwaysSave)
        {
            // When alwaysSave is false, as in the constructor, the file is rewritten only after a
            // successful upload.
            var save = alwaysSave;

            if (PlatformDependencies.Settings.UserId != null)
            {
                try
                {
                    //Report the stats
                    _beingUploaded = _unreported;
                    // The pending changes move to _beingUploaded and a fresh _unreported is
                    // started. Results recorded during the await go into the new record, and the
                    // totals count each value once.
                    _unreported = new StatsRecord();

                    // The record the server returns replaces the stored server totals, and the
                    // uploaded batch is then cleared.
                    _latestFromServer = await NetworkOperations.UpdateStats(PlatformDependencies.Settings.UserId.Value,
                        _beingUploaded);
                    _beingUploaded = new StatsRecord();
                    save = true;
                }
                catch
                {
                    // When the upload fails, the batch is merged back into _unreported together
                    // with anything recorded during the attempt, so the next upload sends it
                    // again. Example: a batch of 2 wins plus 1 win recorded meanwhile leaves 3
                    // unreported wins.
                    _unreported.TimePlayed = _unreported.TimePlayed.Add(_beingUploaded.TimePlayed);
                    _unreported.Wins += _beingUploaded.Wins;
                    _unreported.Losses += _beingUploaded.Losses;
                    _beingUploaded = new StatsRecord();
                }
            }

            if (save)
                await SaveData();
        }
    }
}
