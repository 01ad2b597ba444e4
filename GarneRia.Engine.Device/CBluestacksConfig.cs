/*
 * Groups string values under string keys, with each key holding a set, so adding the same value
 * twice for one key keeps it once. Add creates a key's set on first use. The indexer returns a
 * copy of that set, or a single "N/A" entry for an unknown key.
 */
using System.Collections.Generic;
using System.Linq;

namespace GarneRia.Engine.Device
{
    public class CBluestacksConfig
    {
        private readonly Dictionary<string, HashSet<string>> _dictionary;

        public CBluestacksConfig()
        {
            _dictionary = new Dictionary<string, HashSet<string>>();
        }

        /**
         * Add an entry to the dictionary.
         */
        public void Add(string key, string value)
        {
            if(!_dictionary.ContainsKey(key))
            {
                _dictionary.Add(key, new HashSet<string>());
            }

            _dictionary[key].Add(value);
        }

        /**
         * Get a list of options by its key.
         */
        public IReadOnlyList<string> this[string key]
        {
            get
            {
                if (_dictionary.ContainsKey(key))
                {
                    // ToArray copies the set, so later Add calls do not change a list already
                    // returned.
                    return _dictionary[key].ToArray();
                }
                else
                {
                    // A missing key still yields a non-null list, so callers need no null check.
                    return ["N/A"];
                }
            }
        }
    }
}
