/*
 * Tests the services around a race. It covers Settings kept by the garage and HUD, DataSystem
 * parsing, SecureValue round trips, cloud save events, achievement and leaderboard reports, and
 * banner and interstitial ad visibility. Games() resets what the PlayGamesPlatform instance has
 * recorded. Race() drives a fresh "single" Host through scripted command lines. The tests share
 * static state (Settings, PlayerPrefs, the platform instance and service events), so the
 * assembly-wide attribute makes them run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Bradalin;
using GoogleMobileAds.Api;
using GooglePlayGames;
using UnityEngine;
using Xunit;
using CarGame;

public class ServicesTests
{
    /// <summary>
    /// A short forward drive and coast, followed by Play.Lap three times; the time-attack tests run
    /// this as a whole race.
    /// </summary>
    static readonly string[] Laps = new[] { "move 20 5", "wait 2", "move 20 0", "wait 1" }
        .Concat(Play.Lap).Concat(Play.Lap).Concat(Play.Lap).ToArray();

    /// <summary>
    /// Clearing the recorded achievements, scores and screens means each test sees only the reports
    /// it caused.
    /// </summary>
    static PlayGamesPlatform Games()
    {
        PlayGamesService.Initialize();
        var games = PlayGamesPlatform.Instance;
        games.Achievements.Clear();
        games.Scores.Clear();
        games.ScreensShown.Clear();
        return games;
    }

    /// <summary>
    /// Output goes to TextWriter.Null, and an extra half-second wait lets the last command settle;
    /// with no lines it just starts a session, as the fresh-start check uses it.
    /// </summary>
    static Host Race(params string[] lines)
    {
        var host = new Host("single", TextWriter.Null);
        host.Start();
        foreach (string line in lines.Concat(new[] { "wait 0.5" })) host.Execute(line);
        return host;
    }

    [Fact]
    public void SettingsKeptByTheGarageAndTheHudSurviveASaveAndAFreshStart()
    {
        // Opens the garage before the race, which leaves the G6 selection and config checked
        // below.
        new Play("garage", "wait 0.5");
        // Pauses, flips the control type, music and duels toggles, closes options, resumes with
        // Escape, then runs the laps so money and user time are earned.
        Race(new[] { "wait 3.5", "tap C", "tap P", "press optionsButtonWidget", "press controlTypeToggle", "press musicToggle",
                     "press duelsToggle", "press optionsCloseSprite", "tap Escape", "wait 3.5" }.Concat(Laps).ToArray());
        int money = Settings.getMoney(), userTime = Settings.getUserTime();
        Assert.True(money > 0 && userTime > 0);

        // Reloading from the file proves the earned values were written out, not just held in
        // memory.
        PlayerPrefs.FilePath = PlayerPrefs.FilePath;
        Assert.Equal(new[] { money, userTime }, new[] { Settings.getMoney(), Settings.getUserTime() });
        Assert.Equal("G6", PlayerPrefs.GetString("carName", null));
        Assert.Equal("color=Red,lp=DRIFT 1", Settings.getCarConfig("G6"));
        // A fresh session must pick up the saved options: the follow camera, the toggled labels
        // and a muted listener because music is off.
        Race();
        var hud = GuiInGame.Instance;
        Assert.Equal("FollowCamera", GameManager.Instance.PlayingCamera.name);
        Assert.Equal(new[] { "Tilt", "Off", "Off" }, new[] { hud.controlTypeLabel.text, hud.musicLabel.text, hud.duelsLabel.text });
        Assert.Equal(0f, AudioListener.volume);
    }

    [Fact]
    public void ParseReplacesTheEarlierStateSkipsEntriesThatDoNotSplitAndThrowsOnARepeatedTag()
    {
        Play.FreshSettings();
        Settings.setMoney(40);
        Settings.setInventory(new List<string> { "horn", "nitro" });
        // A plain round trip first, so the later parse has earlier state to replace.
        DataSystem.Parse(DataSystem.ToBytes());
        Assert.Equal(new[] { 40, 2 }, new[] { DataSystem.Money, DataSystem.ItemCount });

        Settings.setInventory(new List<string> { "x" });
        // Entries are tag:value pairs joined by "!". After this parse, money is 750 and the item
        // count is 0, so nothing from the first parse carries over. Apply then writes user time 9
        // from tag 11 and leaves the "x" inventory set beforehand.
        DataSystem.Parse(Encoding.UTF8.GetBytes("11:" + SecureValue.Encrypt(9) + "!5:zz!6:" + SecureValue.Encrypt("a") + ":b!7:"));
        Assert.Equal(new[] { 750, 0 }, new[] { DataSystem.Money, DataSystem.ItemCount });
        DataSystem.Apply();
        PlayerPrefs.FilePath = PlayerPrefs.FilePath;
        Assert.Equal(new[] { 750, 9 }, new[] { Settings.getMoney(), Settings.getUserTime() });
        Assert.Equal(new List<string> { "x" }, Settings.getInventory());

        // A tag that appears twice throws instead of letting the later value win.
        Assert.Throws<ArgumentException>(() => DataSystem.Parse(Encoding.UTF8.GetBytes("11:a!11:b")));
    }

    [Fact]
    public void SecureValuesComeBackAndAValueThatDoesNotDecryptGivesTheDefault()
    {
        Assert.Equal(-42, SecureValue.Decrypt(SecureValue.Encrypt(-42), 0));
        Assert.Equal(3.25f, SecureValue.Decrypt(SecureValue.Encrypt(3.25f), 0f));
        Assert.Equal(new List<int> { 1, -2, 3 }, SecureValue.DecryptIntList(SecureValue.Encrypt(new List<int> { 1, -2, 3 })));
        Assert.Equal(new List<string> { "a", "b c" }, SecureValue.DecryptStringList(SecureValue.Encrypt(new List<string> { "a", "b c" })));

        // Dropping the first three characters breaks the ciphertext, so the given default 7 comes
        // back.
        Assert.Equal(7, SecureValue.Decrypt(SecureValue.Encrypt(12345).Substring(3), 7));
        // A string's ciphertext read as a float also falls back to the default.
        Assert.Equal(1.5f, SecureValue.Decrypt(SecureValue.Encrypt("abc"), 1.5f));
        Assert.Equal("none", SecureValue.Decrypt(SecureValue.Encrypt(""), "none"));
    }

    [Fact]
    public void CloudSaveAndLoadCompleteSignedInButBothFailSignedOut()
    {
        Games();
        PlayGamesService.SignIn();
        Play.FreshSettings();
        var events = new List<string>();
        // Each handler records its event name, so the order of the list shows which event fired
        // for each call.
        Action saved = () => events.Add("saved"), loaded = () => events.Add("loaded"), failed = () => events.Add("failed");
        PlayGamesService.SaveCompleted += saved;
        PlayGamesService.LoadCompleted += loaded;
        PlayGamesService.Failed += failed;
        try
        {
            PlayGamesService.Save();
            PlayGamesService.Load();
            PlayGamesService.SignOut();
            PlayGamesService.Save();
            PlayGamesService.Load();
            // Signed in, Save and Load each complete; signed out, both raise Failed instead.
            Assert.Equal(new[] { "saved", "loaded", "failed", "failed" }, events);
        }
        finally
        {
            PlayGamesService.SaveCompleted -= saved;
            PlayGamesService.LoadCompleted -= loaded;
            PlayGamesService.Failed -= failed;
            PlayGamesService.SignIn();
        }
    }

    [Fact]
    public void ATimeAttackSignsInReportsItsScoreAndUserTimeAchievementAndTheHudOpensThePlatformScreens()
    {
        var games = Games();
        games.SignOut();
        // Starting a race while signed out signs the player in; the pause menu's two buttons open
        // the platform screens in the order pressed.
        var play = new Play("single", "wait 3.5", "tap P", "press leaderboardButtonSprite", "press achievementsButtonSprite", "tap Escape", "wait 3.5");
        Assert.True(games.IsAuthenticated());
        Assert.Equal(new[] { "leaderboard", "achievements" }, games.ScreensShown);

        // User time is set before the run; afterwards exactly one achievement is reported, at 100
        // percent, and the score posted equals the car's total.
        Settings.setUserTime(9998);
        play.Run(Laps);
        Assert.Equal(100.0, games.Achievements.Single(a => a.Key == "YOUR_ACHIEVEMENT_ID_2").Value);
        Assert.Single(games.Achievements);
        Assert.Equal(new[] { (long)play.Car.GetTotalScore() }, games.Scores.Single().Value);
    }

    [Fact]
    public void OnlineDriftsReportTheTierTheyReachAndTheSessionItsScoreOnlyWhileSignedIn()
    {
        var games = Games();
        // Two drifts of different length report the ID_5 and ID_4 tiers, in that order.
        var play = new Play("plus", "wait 3.5", "move 10 4", "wait 2", "move 10 0", "wait 1", "move 20 5", "wait 2.6", "move 20 0", "wait 1");
        Assert.Equal(new[] { "YOUR_ACHIEVEMENT_ID_5", "YOUR_ACHIEVEMENT_ID_4" }, games.Achievements.Keys);

        // A longer drift while signed out reports nothing; after signing in, the same drift adds
        // the ID_3 tier.
        games.SignOut();
        play.Run("move 30 10", "wait 3.9", "move 30 0", "wait 1");
        Assert.Equal(2, games.Achievements.Count);
        PlayGamesService.SignIn();
        play.Run("move 30 10", "wait 3.9", "move 30 0", "wait 1");
        Assert.Contains("YOUR_ACHIEVEMENT_ID_3", games.Achievements.Keys);

        Settings.setUserTime(49998);
        var clock = new ExitGames.Client.Photon.Hashtable(); // the room's session clock runs out
        // Moving the start back by SESSION_DURATION puts the session at its end on the next
        // update.
        clock["sessionStart"] = PhotonNetwork.time - MultiplayerArena.SESSION_DURATION;
        PhotonNetwork.room.SetCustomProperties(clock);
        play.Run("wait 0.5");
        // The expired session ends the round in Goal, adds ID_1 and posts the car's total score
        // once.
        Assert.Equal(GameManager.eRoundState.Goal, play.Game.RoundState);
        Assert.Equal(new[] { "YOUR_ACHIEVEMENT_ID_5", "YOUR_ACHIEVEMENT_ID_4", "YOUR_ACHIEVEMENT_ID_3", "YOUR_ACHIEVEMENT_ID_1" }, games.Achievements.Keys);
        Assert.Equal(new[] { (long)play.Car.GetTotalScore() }, games.Scores.Single().Value);
    }

    [Fact]
    public void TheBannerShowsOnPauseAndResultsHidesWhileRacingAndTheInterstitialShowsAfterTheFinishAndReloads()
    {
        var play = new Play("single", "wait 3.5");
        // Both ads are created and loaded by race start, and the banner stays hidden while racing.
        BannerView banner = BannerView.All.Single();
        InterstitialAd ad = InterstitialAd.All.Single();
        Assert.True(banner.IsLoaded && ad.IsLoaded());
        Assert.False(banner.IsShown);
        play.Run("tap P");
        Assert.True(banner.IsShown);
        play.Run("tap Escape", "wait 3.5");
        Assert.False(banner.IsShown);

        int shown = ad.TimesShown;
        // On the results screen the banner shows at once, but the interstitial waits; 0.3 s later
        // it shows once and is loaded again for next time.
        play.Run(Laps.Concat(new[] { "wait 1.3" }).ToArray());
        Assert.True(banner.IsShown);
        Assert.Equal(shown, ad.TimesShown);
        play.Run("wait 0.3");
        Assert.Equal(shown + 1, ad.TimesShown);
        Assert.True(ad.IsLoaded());
    }
}
