/*
 * Tests components outside the service layer: DriftCar turbo sound and turbine, ThrustController
 * modes, EquipItems, Damage equality and order, Utility helpers, and the car effect timer.
 * Build<T> loads an empty "test" scene with input released and normal time scale, and creates one
 * object carrying T, plus an optional setup. Drive sets the body's speed along its facing, holds
 * or releases throttle, runs the engine and checks that no errors were logged.
 */
using System;
using System.IO;
using System.Linq;
using Inventory;
using Propulsion;
using UnityEngine;
using Xunit;
using Utility = CarGame.Utility;

public class StandaloneTests
{
    /// <summary>
    /// Mixes field sizes and a string, so StructToBytes must handle padding and a reference field;
    /// the test expects 32 bytes.
    /// </summary>
    struct Sample
    {
        public int a;
        public float b;
        public short c;
        public double d;
        public string e;
    }

    /// <summary>
    /// t is assigned inside the scene-load callback, and setup runs there on the new object before
    /// the component is returned.
    /// </summary>
    static T Build<T>(Action<GameObject> setup = null) where T : Component
    {
        T t = null;
        Input.ReleaseAll();
        Time.timeScale = 1f;
        Engine.LoadScene("test", () =>
        {
            t = Scenes.Make<T>("Object");
            if (setup != null) setup(t.gameObject);
        });
        return t;
    }

    static void Drive(Rigidbody body, float kmh, bool throttle, float seconds)
    {
        // Divides by 3.6 to turn km/h into m/s; 150 km/h gives about 41.67 m/s.
        body.velocity = body.transform.forward * (kmh / 3.6f);
        Input.SetKey(KeyCode.UpArrow, throttle);
        Engine.Run(seconds);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void DriftCarBoostsInTheGearBandAndShiftsAtTheNextGear()
    {
        var play = new Play("single", "wait 3.5", "move 16.67 0", "wait 0.2");
        var drift = play.Car.GetComponent<CarGame.DriftCar>();
        AudioSource turbo = play.Car.GetComponents<AudioSource>()[1];
        Input.SetKey(KeyCode.UpArrow, true);
        play.Run("wait 1");
        // With throttle held, pitch settles in a narrow band and the turbine turns to a fixed
        // angle.
        Assert.InRange(turbo.pitch, 0.84f, 0.85f);
        Assert.InRange(drift.turbine.transform.localEulerAngles.x, 305.9f, 306.1f);

        play.Run("move 25 0", "wait 0.25");
        Assert.InRange(turbo.volume, 0.2f, 1.2f);
        play.Run("wait 1");
        Assert.InRange(turbo.volume, 1.2f, 1.4f);
        Assert.InRange(turbo.pitch, 0.63f, 0.65f);
        Input.SetKey(KeyCode.UpArrow, false);
    }

    [Fact]
    public void DriftCarGearFollowsTheSpeedOffThrottleAndBoostRelaxesAndIsCapped()
    {
        Rigidbody body = Build<Rigidbody>(go =>
        {
            var drift = go.AddComponent<CarGame.DriftCar>();
            drift.turbine = Scenes.Make("Turbine", go.transform);
            drift.pulley = Scenes.Make("Pulley", go.transform);
            // Custom gear speeds: 150 km/h lies between 130 and 190, and 500 is beyond the last
            // gear at 400.
            drift.gearSpeeds = new[] { 0f, 40f, 80f, 130f, 190f, 260f, 400f };
        });
        AudioSource turbo = body.GetComponents<AudioSource>()[1];
        Drive(body, 150, false, 0.1f);
        Drive(body, 150, true, 0.5f);
        Assert.True(turbo.volume > 1.4f);

        Drive(body, 500, false, 0.5f);
        // Off throttle above the top gear the pitch drops to 0.5–0.6, and full throttle there caps
        // it at 1.2.
        Assert.InRange(turbo.pitch, 0.5f, 0.6f);
        Drive(body, 500, true, 1.5f);
        Assert.Equal(1.2, turbo.pitch, 3);
        Input.ReleaseAll();
    }

    [Fact]
    public void ThrustBurstsOncePerPressAlongTheFacingBelowMaxSpeed()
    {
        var body = Build<Rigidbody>(go =>
        {
            // A 90-degree yaw makes forward point along +x, so the burst must follow the facing.
            go.transform.rotation = Quaternion.Euler(0, 90, 0);
            go.AddComponent<ThrustController>().mode = ThrustController.ThrustMode.Burst;
        });
        Input.SetKey(KeyCode.N, true);
        Engine.Run(0.5f);
        // Holding the key for 0.5 s still gives a single 10 m/s burst, with none on z.
        Assert.Equal(10f, body.velocity.x, 3);
        Assert.Equal(0f, body.velocity.z, 3);

        // Releasing the key for a frame lets the next press count as new; at 50 m/s that press
        // adds nothing.
        Input.SetKey(KeyCode.N, false);
        body.velocity = new Vector3(50, 0, 0);
        Engine.Frame();
        Input.SetKey(KeyCode.N, true);
        Engine.Frame();
        Assert.Equal(50f, body.velocity.x, 3);
        Input.ReleaseAll();
    }

    [Fact]
    public void ContinuousThrustAcceleratesWhileHeldUpToMaxSpeed()
    {
        var body = Build<Rigidbody>(go => go.AddComponent<ThrustController>().mode = ThrustController.ThrustMode.Continuous);
        Engine.Run(0.5f);
        // No key means no thrust; holding it adds 10 m/s per second until speed settles at about
        // 50.
        Assert.Equal(Vector3.zero, body.velocity);
        Input.SetKey(KeyCode.N, true);
        Engine.Run(1f);
        Assert.Equal(10f, body.velocity.z, 3);
        Engine.Run(10f);
        Assert.InRange(body.velocity.z, 50f, 50.2f);
        Input.ReleaseAll();
    }

    [Fact]
    public void EquipItemsEquipsKnownIdsWarnsAboutAnUnknownOneAndRemovesItself()
    {
        var error = new StringWriter();
        TextWriter before = Console.Error;
        // Console.Error is redirected to capture the warning about the unknown ID, and is restored
        // after one frame.
        Console.SetError(error);
        var equip = Build<EquipItems>(go =>
        {
            var db = Scenes.Make<ItemDatabase>("Items");
            db.items.Add(new ItemDefinition { id = 1, name = "Sword", minItemLevel = 5, maxItemLevel = 9 });
            db.items.Add(new ItemDefinition { id = 2, name = "Shield" });
            go.GetComponent<EquipItems>().itemIds = new[] { 1, 99, 2 };
        });
        GameObject hero = equip.gameObject;
        Engine.Frame();
        Console.SetError(before);
        var items = hero.GetComponent<Equipment>().equippedItems;
        // Known IDs are equipped in the given order and 99 is skipped. Sword's level stays within
        // its 5–9 bounds, while Shield, with no bounds set, lands in 1–50.
        Assert.Equal(new[] { 1, 2 }, items.Select(i => i.id));
        Assert.InRange(items[0].itemLevel, 5, 9);
        Assert.InRange(items[1].itemLevel, 1, 50);
        Assert.Contains("Can't resolve the item ID of 99", error.ToString());
        // After its frame, EquipItems has removed itself from the object.
        Assert.Null(hero.GetComponent<EquipItems>());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void EquipItemsDrawsAllTwelveQualitiesAndBothLevelBoundsIntoExistingEquipment()
    {
        var equipment = Build<Equipment>(go =>
        {
            var db = Scenes.Make<ItemDatabase>("Items");
            for (int i = 0; i < 120; i++) db.items.Add(new ItemDefinition { id = i, minItemLevel = 3, maxItemLevel = 4 });
            go.AddComponent<EquipItems>().itemIds = Enumerable.Range(0, 120).ToArray();
        });
        // A fixed seed makes 120 draws repeatable; all 12 qualities appear, and both 3 and 4 show
        // that the upper level bound is reachable.
        UnityEngine.Random.InitState(8);
        Engine.Frame();
        // Only one Equipment exists, so the existing one was filled rather than a second one
        // added.
        Assert.Single(equipment.GetComponents<Equipment>());
        Assert.Equal(12, equipment.equippedItems.Select(i => i.quality).Distinct().Count());
        Assert.Equal(new[] { 3, 4 }, equipment.equippedItems.Select(i => i.itemLevel).Distinct().OrderBy(l => l));
    }

    [Fact]
    public void DamageOfEqualAmountIsEqualWhateverThePlayerAndRanksBeforeNull()
    {
        PhotonServer.Reset();
        var ann = new Damage(PhotonServer.Join("Ann"), 20);
        var bob = new Damage(PhotonServer.Join("Bob"), 20);
        // Equality, hash and comparison depend only on the amount, not the player.
        Assert.True(ann.Equals((object)bob));
        Assert.Equal(ann.GetHashCode(), bob.GetHashCode());
        Assert.Equal(0, ann.CompareTo(bob));
        Assert.False(ann.Equals((Damage)null));
        Assert.False(ann.Equals("Ann"));
        // A null Damage sorts after any real one.
        Assert.True(ann.CompareTo(null) < 0);
    }

    [Fact]
    public void FindNearestPointSkipsPointsOutsideTheHeightAndGivesMinusOneForNone()
    {
        var points = new[] { new Vector3(0, 4, 0), new Vector3(10, 0, 0), new Vector3(3, 0, 4) }.ToList();
        // Distances from the origin are 4, 10 and 5, so index 0 wins with no limit. A height limit
        // of 3 excludes the point at y=4, leaving index 2.
        Assert.Equal(0, Utility.FindNearestPoint(points, Vector3.zero));
        Assert.Equal(2, Utility.FindNearestPoint(points, Vector3.zero, 3f));
        // When every point is excluded, or the list is empty, the result is -1.
        Assert.Equal(-1, Utility.FindNearestPoint(points, new Vector3(0, 100, 0), 5f));
        Assert.Equal(-1, Utility.FindNearestPoint(new System.Collections.Generic.List<Vector3>(), Vector3.zero));
    }

    [Fact]
    public void FormatTimeModAndStructBytesFollowTheirRules()
    {
        // 75.456 s gives 1 minute, 15 s and 45 hundredths; 0.999 shows 99 hundredths, so the
        // fraction is truncated rather than rounded.
        Assert.Equal("01:15:45", Utility.FormatTime(75.456f));
        Assert.Equal("00:00:99", Utility.FormatTime(0.999f));
        // Mod stays in 0..4 for negative input: -1 gives 4 and -10 gives 0.
        Assert.Equal(4, Utility.Mod(-1, 5));
        Assert.Equal(0, Utility.Mod(-10, 5));
        Assert.Equal(2, Utility.Mod(7, 5));

        var sample = new Sample { a = -7, b = 1.5f, c = 300, d = Math.PI, e = "plate" };
        byte[] bytes = Utility.StructToBytes(sample);
        Assert.Equal(32, bytes.Length);
        object back = new Sample();
        Utility.BytesToStruct(bytes, ref back);
        Assert.Equal(sample, (Sample)back);
    }

    [Fact]
    public void CarEffectHidesItselfOneSecondAfterEachShow()
    {
        var play = new Play("single", "wait 3.5");
        GameObject effect = play.Car.particles;
        // Two cycles show that the one-second hide timer starts again on each show.
        for (int shown = 0; shown < 2; shown++)
        {
            effect.SetActive(true);
            play.Run("wait 0.9");
            Assert.True(effect.activeSelf);
            play.Run("wait 0.2");
            Assert.False(effect.activeSelf);
        }
    }
}
