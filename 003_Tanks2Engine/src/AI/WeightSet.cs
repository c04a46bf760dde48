/*
 * Holds named double weights parsed from "key=value" lines, read with the invariant culture; a
 * later duplicate key overwrites an earlier one. GetWeight is a plain dictionary lookup, so an
 * unknown key throws KeyNotFoundException. Mutate returns a randomly perturbed copy and leaves
 * this set unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Tanks2Engine.Utilities;

namespace Tanks2Engine.AI
{
    public class WeightSet
    {
        private readonly Dictionary<string, double> _weights = new Dictionary<string, double>();

        public WeightSet(IEnumerable<string> weightData)
        {
            foreach (var line in weightData)
            {
                // Blank lines and lines starting with '#' are skipped.
                if (string.IsNullOrWhiteSpace(line) || line[0] == '#')
                    continue;
                // Nothing is trimmed, so spaces around '=' become part of the key or the value. A
                // line without '=' throws when kvp[1] is read.
                var kvp = line.Split('=');
                _weights[kvp[0]] = Double.Parse(kvp[1], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Splits the text only on Environment.NewLine before parsing line by line.
        /// </summary>
        public WeightSet(string weights)
            : this(weights.Split(new[] { Environment.NewLine }, StringSplitOptions.None))
        {
        }

        private WeightSet()
        {
        }

        /// <summary>
        /// Values above 0.5 are mirrored to 1−v, so the noise acts on their distance from the
        /// nearer end, 0 or 1. Mirrored values below 0.1 are replaced by NextDouble()·0.11; others
        /// are scaled by 0.9 + 0.2·NextDouble(), then mirrored back. Example: 0.8 becomes 0.2, is
        /// scaled, then becomes 1 minus the result.
        /// </summary>
        public WeightSet Mutate()
        {
            var rand = new FastRandom();
            var newSet = new WeightSet();

            foreach (var kvp in _weights)
            {
                var val = kvp.Value;
                var needsFlip = val > 0.5;
                if (needsFlip)
                {
                    val = 1 - val;
                }
                if (val < 0.1)
                {
                    val = rand.NextDouble()*0.11;
                }
                else
                {
                    val = val*(0.9 + 0.2*rand.NextDouble());
                }

                if (needsFlip)
                {
                    val = 1 - val;
                }
                newSet._weights[kvp.Key] = val;
            }

            return newSet;
        }

        public double GetWeight(string key)
        {
            return _weights[key];
        }
    }

}
