/*
 * Turns the config string that Settings.getCarConfig stores for a car into a key to value
 * dictionary. The string is read as comma-separated key=value entries.
 */
using System.Collections.Generic;
using Bradalin;

namespace CarGame
{
    public static class PlayerCarConfig
    {
        private static readonly char[] entrySeparator = new char[] { ',' };
        private static readonly char[] keyValueSeparator = new char[] { '=' };

        /// <summary>
        /// The car's saved expansions as key to value, or null when the car has none saved.
        /// </summary>
        public static Dictionary<string, string> GetCarSettings(string carName)
        {
            string config = Settings.getCarConfig(carName);
            if (string.IsNullOrEmpty(config))
            {
                return null;
            }

            Dictionary<string, string> settings = new Dictionary<string, string>();
            // Empty pieces are dropped, so "a=1,,b=2" gives two entries, and a config of only
            // commas gives an empty dictionary rather than null.
            foreach (string entry in config.Split(entrySeparator, System.StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = entry.Split(keyValueSeparator, System.StringSplitOptions.RemoveEmptyEntries);
                // Entries without both parts, such as "a", "a=" or "=5", are skipped. Text after a
                // second '=' is dropped, so "a=1=2" gives a → 1.
                if (fields.Length >= 2)
                {
                    // Assigning through the indexer means a repeated key keeps its last value
                    // instead of throwing.
                    settings[fields[0]] = fields[1];
                }
            }
            return settings;
        }
    }
}
