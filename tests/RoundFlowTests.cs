/*
 * Plays whole rounds through the test host and checks the round states, timers, pause and options
 * panels, cameras and scene loads, and what Settings and the Google Play scores hold afterwards.
 * Racing starts past the 3.2 s countdown, and each test drives the host with script commands and
 * widget presses. Rewards and options reach the saved settings, which each Play points at a new
 * temporary file.
 */
using System.IO;
using Bradalin;
using UnityEngine;
using Xunit;

public class RoundFlowTests
{
    static Play Racing(string mode = "single")
    {
        // 3.2 s is when the countdown has finished and the round is Playing.
        return new Play(mode, "wait 3.2");
    }

    [Fact]
    public void TimeAttackCountsDownHoldingTheCarThenPlaysUntilTimeRunsOut()
    {
        var play = new Play("single", "wait 0.5");
        Assert.Equal(GameManager.eRoundState.Ready, play.Game.RoundState);
        // During the countdown the car is held with a full brake at the origin.
        Assert.Equal(1f, play.Car.GetBrakeInput());
        Assert.Equal("3", play.Hud.countdownLabel.text);
        Assert.Equal(Vector3.zero, play.Car.transform.position);

        play.Run("wait 2.7");
        Assert.Equal(GameManager.eRoundState.Playing, play.Game.RoundState);
        Assert.Equal(3, play.Hud.beep.timesPlayed);
        Assert.Equal(1, play.Hud.bing.timesPlayed);
        // At 3.2 s three beeps and one bing have played, and time attack starts with 60 s.
        Assert.Equal(60f, play.Game.TA_TotalStartTime);

        play.Run("wait 56");
        Assert.Equal(GameManager.eRoundState.Playing, play.Game.RoundState);
        play.Run("wait 4");
        // At 59.2 s the round is still Playing. By 63.2 s time has run out, the time-up label
        // shows and no money is paid.
        Assert.Equal(GameManager.eRoundState.Goal, play.Game.RoundState);
        Assert.True(play.Hud.raceCompleteTimeUpLabel.gameObject.activeInHierarchy);
        Assert.Equal(0, Settings.getMoney());
    }

    [Fact]
    public void PauseShowsTheMenuAndResumingRunsTheCountdownAgain()
    {
        var play = Racing().Run("tap P");
        Assert.Equal(GameManager.eRoundState.Paused, play.Game.RoundState);
        // Pausing stops time by setting the time scale to 0.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("GAME PAUSED", play.Hud.pausedLabel.text);

        play.Run("press restartButtonWidget", "tap Escape");
        Assert.False(play.Hud.confirmationContainer.activeSelf);
        // Escape first closes the open restart confirmation, leaving the game paused. A second
        // Escape resumes into a new 3-count countdown.
        Assert.Equal(GameManager.eRoundState.Paused, play.Game.RoundState);

        play.Run("tap Escape");
        Assert.Equal(GameManager.eRoundState.Ready, play.Game.RoundState);
        Assert.Equal(3, play.Game.Countdown);
        play.Run("wait 3.1", "press pauseButtonWidget", "press resumeButtonWidget", "wait 3.1");
        Assert.Equal(GameManager.eRoundState.Playing, play.Game.RoundState);
    }

    [Fact]
    public void ThreeLapsFinishTheRoundWithItsResultsStarsAndUserTime()
    {
        Play.FreshSettings();
        var play = Racing().Run("move 15 6", "wait 2", "move 15 0.5", "wait 0.5").Run(Play.Lap).Run(Play.Lap).Run(Play.Lap);
        float total = play.Car.GetTotalScore();
        Assert.True(total > 1000f);
        Assert.Equal(GameManager.eRoundState.Goal, play.Game.RoundState);
        // Finishing three laps pays a tenth of the truncated total score as money and posts the
        // total to the Google Play scores under the "" key.
        Assert.Equal((int)(total / 10f), Settings.getMoney());
        Assert.Equal((int)play.Car.GetAchievementHighVelocityTime(), Settings.getUserTime());
        Assert.Equal(string.Format("+{0}", (int)total), play.Hud.raceCompletePointsLabel.text);
        Assert.Equal("1", play.Hud.raceCompleteContainerRankingLabel.text);
        Assert.Equal(string.Format("{0} m", (int)play.Car.GetMileage()), play.Hud.raceCompleteContainerDistanceLabel.text);
        Assert.Equal(CarGame.Utility.FormatTime(play.Game.PlayTime), play.Hud.raceCompleteContainerRaceTimeLabel.text);
        Assert.Contains((long)total, GooglePlayGames.PlayGamesPlatform.Instance.Scores[""]);

        play.Run("wait 1");
        Assert.True(play.Car.GetComponent<Rigidbody>().isKinematic);
        // One second after the finish the car's rigidbody is kinematic and held with a full brake.
        Assert.Equal(1f, play.Car.GetBrakeInput());
    }

    [Fact]
    public void CheckpointsAddTheirTimeOnlyInOrderScaledByTheSpawnTimeList()
    {
        var play = Racing();
        float start = play.Game.TA_TotalStartTime;
        play.Run("cross checkpoint 1");
        Assert.Equal(start, play.Game.TA_TotalStartTime);
        play.Run("cross checkpoint 0", "cross checkpoint 1", "cross checkpoint 2");
        // Checkpoint 1 first adds nothing. Passing 0, 1 and 2 in order adds 30 s in all, and 0
        // again adds 8 s more.
        Assert.Equal(start + 30f, play.Game.TA_TotalStartTime, 3);
        play.Run("cross checkpoint 0");
        Assert.Equal(start + 38f, play.Game.TA_TotalStartTime, 3);
    }

    [Fact]
    public void CameraKeyAndButtonSwitchCamerasAndSaveTheMode()
    {
        var play = Racing();
        Assert.True(play.Car.observerCamera.gameObject.activeSelf);
        play.Run("tap C");
        Assert.False(play.Car.observerCamera.gameObject.activeSelf);
        // After tap C the third-person camera follows the car's azimuth transform, and the item
        // mode is OFF.
        Assert.Equal(play.Game._TPC.GetComponent<Camera>(), play.Game.PlayingCamera);
        Assert.Equal(play.Car.azimuthTrf, play.Game._TPC.target);
        Assert.Equal(GameManager.eGameITEM_MODE.OFF, Settings.getGameItemMode());
        play.Run("press cameraButtonWidget");
        Assert.Equal(play.Car.observerCamera, play.Game.PlayingCamera);
        Assert.Equal(GameManager.eGameITEM_MODE.ON, Settings.getGameItemMode());
    }

    [Fact]
    public void OptionsAreSavedOnlyWhenThePanelCloses()
    {
        var play = Racing().Run("press pauseButtonWidget", "press optionsButtonWidget", "press musicToggle", "press controlTypeToggle", "press duelsToggle");
        Assert.Equal("Off", play.Hud.musicLabel.text);
        Assert.Equal("Tilt", play.Hud.controlTypeLabel.text);
        Assert.Equal(0f, AudioListener.volume);
        // Toggles change the labels and volume at once, but no settings file is written while the
        // panel is open.
        Assert.False(File.Exists(PlayerPrefs.FilePath));
        play.Run("press optionsCloseSprite");
        PlayerPrefs.FilePath = PlayerPrefs.FilePath;
        Assert.Equal(0f, Settings.getVolume());
        Assert.Equal(Settings.AccelControl.Tilt, Settings.getAccelControl());
        Assert.False(Settings.getDuelsEnabled());
    }

    [Fact]
    public void RestartAndMenuLoadTheirSceneBehindTheLoadingBarAndF1TakesAScreenshot()
    {
        var play = Racing().Run("tap F1", "move 10 0", "wait 0.1", "press restartButtonWidget");
        // F1 writes a screenshot file, which the test then deletes.
        Assert.True(File.Exists(Application.lastScreenshot));
        File.Delete(Application.lastScreenshot);
        Assert.Equal("Restart", play.Hud.confirmationTitle.text);
        GuiInGame before = play.Hud;
        play.Run("press confirmationOkButton");
        Assert.True(play.Hud.loadingBarSprite.gameObject.activeInHierarchy);
        // After the restart is confirmed, the loading bar shows and is wider than 64. By 0.2 s a
        // new HUD instance exists and the round is back in Ready.
        Assert.True(play.Hud.loadingBarSprite.width > 64);
        play.Run("wait 0.2");
        Assert.NotSame(before, play.Hud);
        Assert.Equal(GameManager.eRoundState.Ready, play.Game.RoundState);

        play.Run("wait 3.2", "press menuButtonWidget", "press confirmationOkButton", "wait 0.2");
        Assert.Equal("menu", Application.loadedLevelName);
    }
}
