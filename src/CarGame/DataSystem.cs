/*
 * Reads and writes a save payload whose entries are "tag:data" pairs joined by "!". Parse fills a
 * tag-to-data table and reads Money and ItemCount from it without touching Settings. Apply later
 * pushes the stored entries into Settings and saves, so Parse must run first. ToBytes builds the
 * same format back from the current Settings.
 */
using System.Collections.Generic;
using Bradalin;

namespace CarGame {

  public static class DataSystem {

    public static int Money { get { return money; } private set { money = value; } }
    public static int ItemCount { get { return itemCount; } private set { itemCount = value; } }

    private static int money = 0;
    private static int itemCount = 0;
    /// <summary>
    /// Keeps each entry's data exactly as it appears in the payload. Parse fills it and Apply reads
    /// it, decoding only when it applies.
    /// </summary>
    private static Dictionary<string, string> values = new Dictionary<string, string>();

    public static bool Parse(byte[] bytes) {

      // Clearing first keeps entries from an earlier payload out of Apply. A tag repeated within
      // one payload makes Dictionary.Add throw, so Parse does not return.
      values.Clear();
      Money = 0;
      ItemCount = 0;

      string sb = System.Text.Encoding.UTF8.GetString(bytes);
      string[] rawData = sb.Split(new string[] { "!" }, System.StringSplitOptions.RemoveEmptyEntries);
      foreach (string raw in rawData) {
        // "5:xyz" yields tag "5" and data "xyz". Pieces like "5:" or "a:b:c" do not split into
        // exactly two parts and are dropped without error.
        string[] parsedData = raw.Split(new string[] { ":" }, System.StringSplitOptions.RemoveEmptyEntries);
        if (parsedData.Length == 2) {
          string tag = parsedData[0];
          string data = parsedData[1];

          if (tag == "5") {
            Money = SecureValue.Decrypt(data, 750);
          }
          else if (tag == "6") {
            List<string> inventory = SecureValue.DecryptStringList(data);
            ItemCount = inventory.Count;
          }
          values.Add(tag, data);
        }
      }

      // Returns true even when no entry was usable.
      return true;
    }
    /// <summary>
    /// Tags other than 5, 6, 7 and 11 are ignored. Settings.save runs even when the table is empty.
    /// </summary>
    public static void Apply() {

      foreach (KeyValuePair<string, string> data in values) {
        if (data.Key == "5") {
          Settings.setMoney(SecureValue.Decrypt(data.Value, 750));
        }
        else if (data.Key == "6") {
          Settings.setInventory(SecureValue.DecryptStringList(data.Value));
        }
        else if (data.Key == "7") {
          Settings.setCarConfigs(SecureValue.Decrypt(data.Value, string.Empty));
          // Unpacking runs only after the new config string has been set.
          Settings.unpackCarConfigs();
        }
        else if (data.Key == "11") {
          Settings.setUserTime(SecureValue.Decrypt(data.Value, 0));
        }
      }
      Settings.save();
    }

    /// <summary>
    /// Writes the tags in the fixed order 5, 6, 7, 11 with "!" between them and none at the end,
    /// which matches the split that Parse does.
    /// </summary>
    public static byte[] ToBytes() {

      System.Text.StringBuilder combinedString = new System.Text.StringBuilder();

      combinedString.AppendFormat("{0}:{1}",
                                  "5",
                                  SecureValue.Encrypt(Settings.getMoney()));
      combinedString.Append("!");
      combinedString.AppendFormat("{0}:{1}",
                                  "6",
                                  SecureValue.Encrypt(Settings.getInventory()));
      combinedString.Append("!");
      // Packing runs before getCarConfigs is read, so the string that is written reflects the
      // current configs.
      Settings.packCarConfigs();
      combinedString.AppendFormat("{0}:{1}",
                                  "7",
                                  SecureValue.Encrypt(Settings.getCarConfigs()));
      combinedString.Append("!");
      combinedString.AppendFormat("{0}:{1}",
                                  "11",
                                  SecureValue.Encrypt(Settings.getUserTime()));
      string data = combinedString.ToString();

      return System.Text.Encoding.UTF8.GetBytes(data);

    }

  }

}
