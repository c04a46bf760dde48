/*
 * Keeps one shared registry of loaded maps keyed by canonical name and hands out copies of them. A
 * name may carry a '*' followed by one digit per variation group; lookups use only the part before
 * the '*', and GetMapByCanonicalName applies the digits as a variation selection on the copy. The
 * other methods translate between UI names, canonical names and names tied to rule-set versions,
 * so older names still find a map.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tanks2Engine.Maps
{
    public class MapManager
    {
        private static readonly MapManager _instance = new MapManager();
        public static MapManager Instance
        {
            get { return _instance; }
        }

        private readonly Dictionary<string, Map> _maps = new Dictionary<string, Map>();

        public void AddMapByCanonicalName(string name, Map map)
        {
            // A second map added under the same name replaces the first.
            _maps[name] = map;
        }

        public string GetBaseName(string name)
        {
            // Drops the '*' suffix, then a trailing 'V' plus one digit, so "BoomTownV2*10" becomes
            // "BoomTown".
            name = name.Split('*')[0];
            if (name.Length > 2 && name[name.Length - 2] == 'V' && char.IsDigit(name[name.Length - 1]))
            {
                name = name.Substring(0, name.Length - 2);
            }

            return name;
        }

        public string ConvertToCanonicalName(string mapName, int ruleSetVersion)
        {
            // The rule-set version picks a map revision: Boom Town gives BoomTown below 2,
            // BoomTownV2 at 2 and BoomTownV3 above; the other listed names switch to their V2 form
            // from version 4.
            if (mapName == "Boom Town")
            {
                if (ruleSetVersion < 2)
                {
                    return "BoomTown";
                }
                else if (ruleSetVersion == 2)
                {
                    return "BoomTownV2";
                }
                else
                {
                    return "BoomTownV3";
                }
            }
            if (mapName == "Coarse" && ruleSetVersion >= 4)
            {
                return "CoarseV2";
            }
            if (mapName == "Less Traveled" && ruleSetVersion >= 4)
            {
                return "LessTraveledV2";
            }
            if (mapName == "Mt. Doom" && ruleSetVersion >= 4)
            {
                return "MtDoomV2";
            }
            if (mapName == "Oasis" && ruleSetVersion >= 4)
            {
                return "OasisV2";
            }
            if (mapName == "Port Of Call" && ruleSetVersion >= 4)
            {
                return "PortOfCallV2";
            }
            if (mapName == "The Wind" && ruleSetVersion >= 4)
            {
                return "TheWindV2";
            }

            // Failing those, a name that is already canonical comes back unchanged, then the first
            // stored map whose UI name matches gives its canonical name, and an unknown name is
            // returned as given.
            if (MapExistsByCanonicalName(mapName))
            {
                return mapName;
            }

            foreach (var map in _maps.Values)
            {
                if (map.UiName == mapName)
                {
                    return map.CanonicalName;
                }
            }

            return mapName;
        }

        public string ConvertToUiName(string mapName)
        {
            // Falls back to the input when no map matches; finding a match builds a full copy just
            // to read its name.
            var map = GetMapByCanonicalName(mapName);
            if (map != null)
            {
                return map.UiName;
            }

            return mapName;
        }

        public bool MapExistsByCanonicalName(string name)
        {
            // Only the part before the first '*' is checked, so "Oasis*12" exists whenever "Oasis"
            // does.
            var split = name.Split('*');
            return _maps.ContainsKey(split[0]);
        }

        public Map GetMapByCanonicalName(string name)
        {
            var split = name.Split('*');
            var mapName = split[0];

            // Handle old map names
            if (mapName == "PortOfCall")
            {
                mapName = "PortOfCallV2";
            }
            
            if (!_maps.ContainsKey(mapName))
            {
                return null;
            }

            // The stored map is cloned so variations and cell changes on the copy never reach the
            // registry. Each character after '*' becomes one group index; for example "Oasis*102"
            // selects variations 1, 0 and 2. A name with more than one '*' gets no selection
            // applied.
            var map = _maps[mapName].Clone();
            if (split.Length == 2)
            {
                map.SetVariations(split[1].ToCharArray().Select(c => c - '0').ToList());
            }

            // Don't change the canonical name because it may have a modifier, and we want to remember that we are using
            // the modified version
            map.CanonicalName = name;
            return map;
        }

        public IEnumerable<string> MapNames
        {
            // Returns a snapshot of the keys, so maps added later do not change a list already
            // handed out.
            get { return _maps.Keys.ToList(); }
        }
    }
}
