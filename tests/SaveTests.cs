/*
 * Checks that progress stored through Settings (money, inventory, per-car configs and user time)
 * survives DataSystem's byte encoding into a separate PlayerPrefs file. The test fills one
 * temporary prefs file and serializes it. It then switches to a second, empty file, parses and
 * applies the bytes, and reads every value back.
 */
using System.Collections.Generic;
using System.IO;
using Bradalin;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SaveTests
{
    [Fact]
    public void ProgressSurvivesTheSaveCodecIntoAFreshSettingsState()
    {
        // A new temp file with a GUID name keeps this run's prefs apart from other tests and
        // earlier runs.
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid() + ".json");
        Settings.setMoney(1234);
        Settings.setInventory(new List<string> { "horn", "lights" });
        // The plate holds non-ASCII text, a space and commas, so the config string must come back
        // unchanged.
        Settings.setCarConfig("G6", "color=red,horn=1,lp=12가 3456");
        Settings.setCarConfig("Mk2", "color=blue");
        Settings.setUserTime(777);

        byte[] bytes = CarGame.DataSystem.ToBytes();

        // Switching to a second fresh file before parsing means the asserts can only pass through
        // the bytes, and the zero-money check confirms the store starts empty.
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid() + ".json");
        Assert.Equal(0, Settings.getMoney());
        CarGame.DataSystem.Parse(bytes);
        CarGame.DataSystem.Apply();

        PlayerPrefs.FilePath = PlayerPrefs.FilePath; // read back what Apply saved
        Assert.Equal(1234, Settings.getMoney());
        Assert.Equal(new List<string> { "horn", "lights" }, Settings.getInventory());
        Assert.Equal("color=red,horn=1,lp=12가 3456", Settings.getCarConfig("G6"));
        Assert.Equal("color=blue", Settings.getCarConfig("Mk2"));
        Assert.Equal(777, Settings.getUserTime());
    }
}
