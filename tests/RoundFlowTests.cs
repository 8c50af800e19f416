using UnityEngine;
using Xunit;

public class RoundFlowTests
{
    [Fact]
    public void TimeAttackCountsDownHoldingTheCarThenPlaysUntilTimeRunsOut()
    {
        var play = new Play("single", "wait 0.5");
        Assert.Equal(GameManager.eRoundState.Ready, play.Game.RoundState);
        Assert.Equal(1f, play.Car.GetBrakeInput());
        Assert.Equal("3", play.Hud.countdownLabel.text);

        play.Run("wait 2.5");
        Assert.Equal(GameManager.eRoundState.Playing, play.Game.RoundState);
        Assert.Contains("sound bing", play.Text);
        Assert.Equal(3, play.Hud.beep.timesPlayed);

        play.Run("wait 47");
        Assert.Equal(GameManager.eRoundState.Goal, play.Game.RoundState);
        Assert.Empty(Engine.Errors);
    }
}
