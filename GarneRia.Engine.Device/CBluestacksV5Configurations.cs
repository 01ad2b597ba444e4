/*
 * Keeps options for each named device, plus one shared store for general options.
 * AddInstanceOptions creates a device's store the first time that name is written. The two-key
 * indexer reads only per-device options and passes the key lookup down to that device's store.
 */
using System.Collections.Generic;
using System.Linq;

namespace GarneRia.Engine.Device
{
    /**
     * Bluestacks configuration.
     */
    public class CBluestacksV5Configurations
    {
        public const string General = "General";

        /**
         * The first-level dictionary (device name).
         * The second-level dictionary (key-value).
         */
        private readonly Dictionary<string, CBluestacksConfig> _dictionary;

        /**
         * General options.
         */
        private readonly CBluestacksConfig _generalOptions;

        public CBluestacksV5Configurations()
        {
            _dictionary = new Dictionary<string, CBluestacksConfig>();
            _generalOptions = new CBluestacksConfig();
        }

        /**
         * Get a list of device names.
         */
        public IReadOnlyList<string> Devices
        {
            get
            {
                // ToList copies the names, so the returned list does not grow as devices are added
                // later.
                return _dictionary.Keys.ToList();
            }
        }

        public void AddInstanceOptions(string name, string key, string value)
        {
            GetConfigByName(name).Add(key, value);
        }

        public void AddGeneralOptions(string name, string key, string value)
        {
            // General options all go into one store shared by every device.
            _generalOptions.Add(key, value);
        }

        public IReadOnlyList<string> this[string name, string key]
        {
            get
            {
                // Reading an unknown device returns "N/A" without creating an entry. For a known
                // device with an unknown key, the inner indexer also returns "N/A". For example,
                // after AddInstanceOptions("A","k","v"), this["A","k"] gives ["v"] and
                // this["B","k"] gives ["N/A"].
                if (!_dictionary.ContainsKey(name))
                {
                    return ["N/A"];
                }
                else
                {
                    return _dictionary[name][key];
                }
            }
        }

        /// <summary>
        /// Get-or-create: only writes go through here, so only AddInstanceOptions adds names to
        /// Devices.
        /// </summary>
        private CBluestacksConfig GetConfigByName(string name)
        {
            if (!_dictionary.ContainsKey(name))
            {
                _dictionary.Add(name, new CBluestacksConfig());
            }
            return _dictionary[name];
        }
    }
}
