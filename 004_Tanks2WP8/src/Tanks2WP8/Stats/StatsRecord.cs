/*
 * One set of play time, win and loss totals, which StatsManager sums and stores.
 */
using System;

namespace Tanks2WP8.Stats
{
    public class StatsRecord
    {
        public StatsRecord()
        {
        }

        public TimeSpan TimePlayed { get; set; }

        public int Wins { get; set; }

        public int Losses { get; set; }
    }
}
