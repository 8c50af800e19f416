/*
 * Reads and writes the player's settings through PlayerPrefs, each getter with its own default.
 * Each car's config is stored under its own key, and a newline-separated list of car names records
 * which cars have one. packCarConfigs joins all configs into one "carConfigs" string, and
 * unpackCarConfigs spreads them back to the per-car keys and rebuilds the name list. Nothing is
 * written to disk until save.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Bradalin
{
    /// <summary>
    /// The player's saved settings and progress, kept in PlayerPrefs. Setters change the stored
    /// value at once; save() writes it to disk.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Stored as an int, so the member order fixes the saved values: Tilt 0, OnScreen 1.
        /// </summary>
        public enum AccelControl
        {
            Tilt,
            OnScreen
        }

        /// <summary>
        /// Prefix for each car's own key: car G6 is stored under "carConfig.G6".
        /// </summary>
        private const string CarConfigPrefix = "carConfig.";
        private const string CarNamesKey = "carNames";
        /// <summary>
        /// Lists are stored as newline-joined strings.
        /// </summary>
        private static readonly char[] lineSeparator = new char[] { '\n' };

        public static float getVolume()
        {
            return PlayerPrefs.GetFloat("volume", 1.0f);
        }

        public static void setVolume(float volume)
        {
            PlayerPrefs.SetFloat("volume", volume);
        }

        public static AccelControl getAccelControl()
        {
            // Defaults to on-screen controls.
            return (AccelControl)PlayerPrefs.GetInt("accelControl", (int)AccelControl.OnScreen);
        }

        public static void setAccelControl(AccelControl control)
        {
            PlayerPrefs.SetInt("accelControl", (int)control);
        }

        public static bool getDuelsEnabled()
        {
            // Duels default to on; any stored value other than 1 reads as off.
            return PlayerPrefs.GetInt("duels", 1) == 1;
        }

        public static void setDuelsEnabled(bool enabled)
        {
            PlayerPrefs.SetInt("duels", enabled ? 1 : 0);
        }

        public static int getMoney()
        {
            return PlayerPrefs.GetInt("money", 0);
        }

        public static void setMoney(int money)
        {
            PlayerPrefs.SetInt("money", money);
        }

        public static List<string> getInventory()
        {
            // An unset or empty string gives an empty list, because empty entries are dropped.
            return new List<string>(PlayerPrefs.GetString("inventory", string.Empty).Split(lineSeparator, System.StringSplitOptions.RemoveEmptyEntries));
        }

        public static void setInventory(List<string> inventory)
        {
            PlayerPrefs.SetString("inventory", string.Join("\n", inventory.ToArray()));
        }

        public static int getUserTime()
        {
            return PlayerPrefs.GetInt("userTime", 0);
        }

        public static void setUserTime(int userTime)
        {
            PlayerPrefs.SetInt("userTime", userTime);
        }

        public static GameManager.eGameITEM_MODE getGameItemMode()
        {
            return (GameManager.eGameITEM_MODE)PlayerPrefs.GetInt("gameItemMode", (int)GameManager.eGameITEM_MODE.ON);
        }

        public static void setGameItemMode(GameManager.eGameITEM_MODE mode)
        {
            PlayerPrefs.SetInt("gameItemMode", (int)mode);
        }

        /// <summary>
        /// The selected car; until one is chosen, the first car in CarRepository.
        /// </summary>
        public static string getCarName()
        {
            string carName = PlayerPrefs.GetString("carName", string.Empty);
            // Falls back to the first prefab only when nothing is saved and the repository has
            // cars; the fallback is not stored, and with no repository the result is empty.
            if (string.IsNullOrEmpty(carName) && null != CarRepository.GetInstance() && CarRepository.GetInstance().carPrefabs.Count > 0)
            {
                carName = CarRepository.GetInstance().carPrefabs[0].name;
            }
            return carName;
        }

        public static void setCarName(string carName)
        {
            PlayerPrefs.SetString("carName", carName);
        }

        /// <summary>
        /// One car's expansions, e.g. "color=red,horn=1,lp=AB 123"; empty when none is saved.
        /// </summary>
        public static string getCarConfig(string carName)
        {
            return PlayerPrefs.GetString(CarConfigPrefix + carName, string.Empty);
        }

        public static void setCarConfig(string carName, string config)
        {
            List<string> carNames = getCarNames();
            // Each name is added to the list once, so repeated saves of one car leave no
            // duplicates.
            if (!carNames.Contains(carName))
            {
                carNames.Add(carName);
                PlayerPrefs.SetString(CarNamesKey, string.Join("\n", carNames.ToArray()));
            }
            PlayerPrefs.SetString(CarConfigPrefix + carName, config);
        }

        private static List<string> getCarNames()
        {
            return new List<string>(PlayerPrefs.GetString(CarNamesKey, string.Empty).Split(lineSeparator, System.StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// All cars' configs as one string, one "name\tconfig" line per car, as packCarConfigs left it.
        /// </summary>
        public static string getCarConfigs()
        {
            return PlayerPrefs.GetString("carConfigs", string.Empty);
        }

        public static void setCarConfigs(string carConfigs)
        {
            PlayerPrefs.SetString("carConfigs", carConfigs);
        }

        public static void packCarConfigs()
        {
            List<string> lines = new List<string>();
            // Only cars listed in the name index are packed: G6 with "color=Red" becomes
            // "G6\tcolor=Red".
            foreach (string carName in getCarNames())
            {
                lines.Add(carName + "\t" + getCarConfig(carName));
            }
            setCarConfigs(string.Join("\n", lines.ToArray()));
        }

        public static void unpackCarConfigs()
        {
            foreach (string line in getCarConfigs().Split(lineSeparator, System.StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = line.Split('\t');
                // Lines without exactly one tab are skipped. Each restored config goes through
                // setCarConfig, which also restores the name list.
                if (fields.Length == 2)
                {
                    setCarConfig(fields[0], fields[1]);
                }
            }
        }

        public static void save()
        {
            // Writes every change made through the setters above.
            PlayerPrefs.Save();
        }
    }
}
