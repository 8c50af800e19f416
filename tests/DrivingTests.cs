/*
 * Drives a single race through the test host's script commands and held keys, then checks the
 * car's pedals, steering, drift friction, scoring and gauges. Race prepends the 3.2 s countdown
 * wait, Keys holds or releases keyboard keys, and Touch sends OnPress to GUI widgets. Pedals steps
 * one extra host frame after a command before reading the car's throttle and brake. Keys stay held
 * across later commands until Input.ReleaseAll clears them.
 */
using System;
using System.Linq;
using Bradalin;
using UnityEngine;
using Xunit;

public class DrivingTests
{
    /// <summary>
    /// Builds a single-mode run whose script starts with a 3.2 s wait, so the given commands run
    /// after the countdown ends.
    /// </summary>
    static Play Race(params string[] script)
    {
        return new Play("single", new[] { "wait 3.2" }.Concat(script).ToArray());
    }

    /// <summary>
    /// Holds or releases each key through Input.SetKey; a key stays down across later commands
    /// until it is released or Input.ReleaseAll runs.
    /// </summary>
    static void Keys(bool down, params KeyCode[] keys)
    {
        foreach (KeyCode k in keys) Input.SetKey(k, down);
    }

    /// <summary>
    /// Sends OnPress with the given state to each widget's GameObject, acting as a touch that
    /// begins or ends.
    /// </summary>
    static void Touch(bool down, params Component[] touched)
    {
        foreach (Component c in touched) c.gameObject.SendMessage("OnPress", down);
    }

    static void Pedals(Play p, string move, float throttle, float brake)
    {
        // The extra Host.Frame lets the car pick up the input after the command; both pedals are
        // then compared to 3 decimal places.
        p.Run(move).Host.Frame();
        Assert.Equal(throttle, p.Car.GetThrottleInput(), 3);
        Assert.Equal(brake, p.Car.GetBrakeInput(), 3);
    }

    [Fact]
    public void ArrowsAndSpaceDriveSteerAndDriftOnlyAfterTheCountdown()
    {
        var p = new Play("single", "wait 0.1");
        var vc = p.Car.GetComponent<EVP.VehicleController>();
        Keys(true, KeyCode.UpArrow, KeyCode.LeftArrow, KeyCode.Space);
        // At 1.1 s the countdown is still running, so the held up arrow gives no throttle and the
        // brake stays at 1.
        Pedals(p, "wait 1", 0f, 1f);
        // At 3.6 s the round is running: up gives 0.7 throttle, left gives full -1 steer, and held
        // Space drops the rear wheels' side friction to 0.3.
        p.Run("wait 2.5");
        Assert.Equal(0.7f, vc.throttleInput, 3);
        Assert.Equal(-1f, vc.steerInput);
        Assert.Equal(0.3f, vc.wheels[2].sidewayFrictionFactor);
        Input.ReleaseAll();
        p.Run("wait 0.5");
        Assert.Equal(0f, vc.throttleInput);
        Assert.Equal(0f, vc.steerInput);
        Assert.Equal(1f, vc.wheels[3].sidewayFrictionFactor);
    }

    [Fact]
    public void SteeringMovesAtItsRatesHoldsUnderBothArrowsAndCentres()
    {
        var p = Race();
        var car = p.Car;
        float dt = Time.deltaTime;
        Keys(true, KeyCode.LeftArrow);
        p.Host.Frame();
        // Steering moves at 2.5 per second, so one frame with left held gives -2.5·dt.
        Assert.Equal(-2.5f * dt, car.GetSteeringAngle(), 4);
        p.Run("wait 0.4");
        // After 0.4 s, 2.5·0.4 = 1, so the angle reaches the -1 limit, and the wheel model then
        // shows 70 degrees.
        Assert.Equal(-1f, car.GetSteeringAngle());
        Assert.Equal(70f, car.steeringWheelTrf.localEulerAngles.z, 2);
        Keys(true, KeyCode.RightArrow);
        p.Run("wait 0.2");
        // With both arrows held the angle does not move.
        Assert.Equal(-1f, car.GetSteeringAngle());
        Keys(false, KeyCode.LeftArrow);
        p.Host.Frame();
        // With only right held, one frame moves the angle back at 9.5 per second.
        Assert.Equal(-1f + 9.5f * dt, car.GetSteeringAngle(), 4);
        Input.ReleaseAll();
        p.Host.Frame();
        // The change from the previous frame is 3·dt, the rate for centring with no key held; 0.5
        // s at 3 per second covers the rest of the way to 0.
        Assert.Equal(-1f + 12.5f * dt, car.GetSteeringAngle(), 4);
        p.Run("wait 0.5");
        Assert.Equal(0f, car.GetSteeringAngle());
        p.Run("tap C");
        Keys(true, KeyCode.LeftArrow);
        p.Run("wait 0.2");
        // After tap C the held left arrow no longer moves the angle.
        Assert.Equal(0f, car.GetSteeringAngle());
    }

    [Fact]
    public void BrakeReversesSlowSpeedUpBrakesRollingBackEmergencyStopOverrides()
    {
        var p = Race();
        Keys(true, KeyCode.DownArrow);
        // Below a forward speed between 1.5 and 1.6, the down arrow turns from braking into
        // reversing at -0.6 throttle.
        Pedals(p, "move 1.6 0", 0f, 1f);
        Pedals(p, "move 1.5 0", -0.6f, 0f);
        Input.ReleaseAll();
        Keys(true, KeyCode.UpArrow);
        // The up arrow mirrors it: it brakes while rolling back at 1.6 and drives forward at 0.7
        // at 1.5.
        Pedals(p, "move -1.6 0", 0f, 1f);
        Pedals(p, "move -1.5 0", 0.7f, 0f);
        Pedals(p, "move 5 3", 1f, 0f);
        p.Car.SetEmergencyStop(0.5f);
        // An emergency stop of 0.5 replaces the throttle with a 0.5 brake. A value of 0.1 leaves
        // full throttle.
        Pedals(p, "wait 0", 0f, 0.5f);
        p.Car.SetEmergencyStop(0.1f);
        Pedals(p, "wait 0", 1f, 0f);
        p.Car.OnStop();
        // OnStop brakes fully for one frame, and the throttle comes back on the next frame.
        Pedals(p, "wait 0", 0f, 1f);
        Pedals(p, "wait 0", 1f, 0f);
    }

    [Fact]
    public void StuckCarReturnsToStartAfterTwoSecondsOnlyUnderAutoSteer()
    {
        var p = Race("move 10 0", "wait 0.6", "move 0 0", "wait 2.5");
        var t = p.Car.transform;
        // Without autoSteer the car, stopped for 2.5 s, stays where it is.
        Assert.True(t.position.z > 5f);
        p.Car.autoSteer = true;
        p.Run("move 10 0", "wait 0.5", "move 0.2 0", "wait 1.9");
        Assert.True(t.position.z > 10f);
        p.Run("wait 0.2");
        // With autoSteer, moving at only 0.2 for 1.9 s leaves the car in place. Another 0.2 s,
        // past 2 s, puts it back at z = 0.
        Assert.Equal(0f, t.position.z, 1);
    }

    [Fact]
    public void WonDriftShowsPopupAndSoundThenPointsWhenThePopupEnds()
    {
        var p = Race("move 20 5", "wait 0.6");
        var h = p.Hud;
        Assert.EndsWith("Drift", h.driftLabel.text);
        p.Run("move 20 0", "wait 0.1");
        // The popup shows the won drift's total as a truncated integer with a plus sign.
        string points = "+" + (int)p.Car.GetTotalScore();
        Assert.Equal(points, h.driftScorePopUp.text);
        Assert.Equal(Color.green, h.driftLabel.color);
        // Only the small drift sound has played, once.
        Assert.Equal(new[] { 1, 0, 0 }, new[] { h.driftSmall, h.driftMedium, h.driftLarge }.Select(a => a.timesPlayed));
        Assert.NotEqual(points, h.pointsLabel.text);
        p.Run("wait 1.5");
        // The points label picks up the drift only after the 1.5 s popup ends.
        Assert.Equal(points, h.pointsLabel.text);
        Assert.False(h.driftScorePopUp.gameObject.activeSelf);
    }

    [Fact]
    public void DriftStartsSidewaysEndsByGripClampOrHitAndNearMissDoublesIt()
    {
        var p = new Play("plus", "join Bob", "wait 3", "move 10 3.5", "wait 0.1", "move -10 5", "wait 0.1", "near Bob");
        var car = p.Car;
        Assert.Equal(RoarCar.State.Run, car.GetState());
        // The near pass on Bob before any drift does not show the bonus label.
        Assert.False(p.Hud.bonusLabel.gameObject.activeSelf);
        p.Run("move 10 -5").Host.Frame();
        Assert.Equal(RoarCar.State.Drifting, car.GetState());
        p.Host.Frame();
        // At speed 10 the score after this frame is 125·10/300·(2 + dt), about 8.33 plus the
        // frame's share.
        Assert.Equal(125f * 10f / 300f * (2f + Time.deltaTime), car.GetScore(), 1);
        p.Run("move 10 1", "wait 0.2");
        float score = car.GetScore();
        p.Run("near Bob");
        // A near miss during a drift doubles the running score and shows the bonus label.
        Assert.Equal(2 * score, car.GetScore());
        Assert.True(p.Hud.bonusLabel.gameObject.activeSelf);
        p.Run("move 10 0.9").Host.Frame();
        // With the sideways movement down to 0.9 the drift ends as won, and the bank is worth more
        // than twice the score read earlier.
        Assert.Equal(RoarCar.State.Win, car.GetState());
        float total = car.GetTotalScore();
        Assert.True(total > 2 * score);
        p.Run("move 10 5", "wait 0.2", "hit");
        // A hit during a drift loses it and zeroes the running score.
        Assert.Equal(RoarCar.State.Lose, car.GetState());
        Assert.Equal(0f, car.GetScore());
        p.Run("move 50 20");
        for (int i = 0; i < 60 && car.GetState() != RoarCar.State.Win; i++) p.Host.Frame();
        // The fast wide drift is allowed up to 60 frames to end as won, and it banks exactly
        // 25000.
        Assert.Equal(total + 25000f, car.GetTotalScore());
    }

    [Fact]
    public void LapCountsOnlyForBackThenPassBeforeGoalAndFinishesTheRound()
    {
        var p = Race("move 10 0", "cross goal", "cross pass", "wait 0.1", "cross back", "wait 0.1", "cross goal",
            "cross back", "cross pass", "cross goal");
        int index = -1;
        // Records the index of each checkpoint reported by onPassCheckpoint.
        p.Car.onPassCheckpoint += (c, i) => index = i;
        p.Run("cross checkpoint 2");
        Assert.Equal(2, index);
        // None of the crossings in the race script counted as a lap. Play.Lap, with its 0.1 s
        // waits, does count.
        Assert.Equal(0, p.Car.GetPassTimes());
        p.Run(Play.Lap);
        Assert.Equal(1, p.Car.GetPassTimes());
        Assert.Equal(GameManager.eRoundState.Playing, p.Game.RoundState);
        p.Run(Play.Lap);
        float second = Time.time;
        p.Run(Play.Lap);
        Assert.Equal(3, p.Car.GetPassTimes());
        // The third lap's time runs from the end of the second lap, which is read just after it.
        Assert.Equal(Time.time - second, p.Car.GetLapTime(), 3);
        Assert.Equal(GameManager.eRoundState.Goal, p.Game.RoundState);
        Keys(true, KeyCode.UpArrow);
        // Once the round reaches Goal, a held up arrow gives a full brake and no throttle.
        Pedals(p, "cross goal", 0f, 1f);
    }

    [Fact]
    public void HighSpeedTimeBanksAtFiftyAndHundredAndGaugesFollowTheCar()
    {
        // The moves straddle the 50 and 100 marks on the speed indicator's scale. It reads 100.2
        // at 23.2, so 11.5 and 23.1 sit just under and 11.6 and 23.2 just over.
        var p = Race("move 11.5 0", "wait 0.5", "move 11.6 0", "wait 1", "move 23.1 0", "wait 0.5", "move 23.2 0", "wait 1");
        var car = p.Car;
        Assert.Equal(100.2f, car.speedIndicator.value, 1);
        Assert.Equal(269.8f, car.speedIndicator.needle.localEulerAngles.z, 1);
        Assert.Equal(car.rpmIndicator.value, p.Hud.indicator.value);
        Assert.Equal(car.GetEngineRpm(), car.rpmIndicator.value);
        // The speed label reads 83 at 23.2, and the direction label shows gear 3.
        Assert.Equal("83", p.Hud.speedLabel.text);
        Assert.Equal("3", p.Hud.directionLabel.text);
        p.Run("move -5 0", "wait 0.1");
        Assert.Equal("R", p.Hud.directionLabel.text);
        // Time above 50 was 1 + 0.5 + 1 = 2.5 s, and time above 100 was 1 s, counted as 150 and 60
        // frames.
        Assert.Equal(150 * Time.deltaTime, car.GetAchievementHighVelocityTime(), 2);
        Assert.Equal(60 * Time.deltaTime, car.GetAchievementHighestHighVelocityTime(), 2);
        p.Run("move 12 0", "wait 1").Run(Play.Lap).Run(Play.Lap).Run(Play.Lap);
        Assert.True(car.GetAchievementHighVelocityTime() > 3.5f);
        // On finishing, the truncated high-speed time is saved as the user time.
        Assert.Equal((int)car.GetAchievementHighVelocityTime(), Settings.getUserTime());
    }

    [Fact]
    public void SteerButtonsAndPedalsFeedTheCarButtonsShowThePress()
    {
        var p = Race("press steerButtons.leftSprite 0.5");
        var h = p.Hud;
        Assert.True(p.Car.GetSteeringAngle() < -0.9f);
        p.Run("wait 1", "press steerButtons.rightSprite 0.5");
        Assert.True(p.Car.GetSteeringAngle() > 0.9f);
        GameObject pressed = null;
        // Captures the GameObject that GuiEventForwarder records as pressed at the moment the gas
        // button reports its press.
        h.pedals.gasButton._OnPressing += down => pressed = GuiEventForwarder.s_pressedGo;
        Touch(true, h.pedals.gasButton, h.pedals.driftButton, h.bonusSprite);
        Pedals(p, "move 10 0", 0.7f, 0f);
        Assert.Equal(h.pedals.gasButton.gameObject, pressed);
        Assert.Equal(1f, p.Car.GetComponent<EVP.VehicleController>().handbrakeInput);
        // A touched bonus sprite is tinted grey at 0.7 and goes back to white on release.
        Assert.Equal(new Color(0.7f, 0.7f, 0.7f), h.bonusSprite.color);
        Touch(false, h.pedals.gasButton, h.bonusSprite);
        Touch(true, h.pedals.brakeButton);
        Pedals(p, "wait 0", 0f, 1f);
        Assert.Equal(Color.white, h.bonusSprite.color);
    }

    [Fact]
    public void TiltSteersThroughBothSmoothersInsteadOfTheArrows()
    {
        var p = Race("tap C");
        Settings.setAccelControl(Settings.AccelControl.Tilt);
        p.Run("tilt 0.4").Host.Frame();
        // The first tilt frame gives 0.4/9·2/6, about 0.0148, and the angle then settles at twice
        // the tilt, 0.8.
        Assert.Equal(0.4f / 9f * 2f / 6f, p.Car.GetSteeringAngle(), 4);
        p.Run("wait 0.5");
        Assert.Equal(0.8f, p.Car.GetSteeringAngle(), 3);
        p.Run("tilt 0.7", "press steerButtons.leftSprite 0.5");
        // A tilt of 0.7 would give 1.4, so the angle stays at the limit of 1, and the left button
        // has no effect under tilt.
        Assert.Equal(1f, p.Car.GetSteeringAngle(), 3);
        p.Run("tilt 0.005", "wait 0.5");
        // A tilt of 0.005 leaves the angle at exactly 0.
        Assert.Equal(0f, p.Car.GetSteeringAngle());
    }

    [Fact]
    public void DraggingTheSteeringWheelTurnsItUpToItsLimit()
    {
        var p = Race("press steeringWheel", "drag steeringWheel 100 0", "drag steeringWheel 100 100");
        var w = UnityEngine.Object.FindObjectOfType<SteeringWheel>();
        // Dragging a quarter-turn counter-clockwise, from (100, 0) to (100, 100), gives -45 for
        // Angle and 45 on the wheel's z rotation.
        Assert.Equal(-45f, w.Angle, 3);
        Assert.Equal(45f, w.wheel.transform.localEulerAngles.z, 2);
        // Forty more drag points step 0.5 rad around the circle up to 20.5 rad, well past 540
        // degrees, so Angle stops at -540 and Value at -1.
        p.Run(Enumerable.Range(2, 40).Select(k => FormattableString.Invariant(
            $"drag steeringWheel {100 * Math.Cos(k * 0.5)} {100 * Math.Sin(k * 0.5)}")).ToArray());
        Assert.Equal(-540f, w.Angle);
        Assert.Equal(-1f, w.Value);
    }
}
