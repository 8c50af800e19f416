/*
 * xUnit tests that load a scene through the Play harness, step it frame by frame, and check car
 * customisation and the show and follow cameras. Saved car configs are checked for how they dress
 * the car and whether horn and signals respond. The garage show tests drive its AI and camera
 * shots and check camera placement, damping, field of view and light brightness. Small helpers
 * advance level time, compare horizontal distances and orientations, and rewrite every show shot
 * so each camera test controls its timing.
 */
using System.Linq;
using Bradalin;
using CarGame;
using UnityEngine;
using Xunit;

public class CustomisationTests
{
    static void Until(Play p, float levelTime)
    {
        while (Time.timeSinceLevelLoad < levelTime) p.Host.Frame();
    }

    static float Flat(Vector3 a, Vector3 b)
    {
        // Distance in the XZ plane only, ignoring height; for example (0,5,0) to (3,1,4) gives 5.
        return new Vector2(a.x - b.x, a.z - b.z).magnitude;
    }

    static bool Same(Quaternion a, Quaternion b)
    {
        // Comparing both the forward and the up axes within half a degree fixes the whole
        // orientation, which one axis alone would not.
        return Vector3.Angle(a * Vector3.forward, b * Vector3.forward) < 0.5f && Vector3.Angle(a * Vector3.up, b * Vector3.up) < 0.5f;
    }

    static void Shots(Play p, ShowCameraData.CameraMode mode, Transform mount)
    {
        // Rewrites both the show's global shot list and the car's own list, so whichever shot runs
        // next uses this mode and mount. The 2-second duration is what the time checks in the
        // camera tests rely on.
        foreach (ShowCameraData d in CarShow.GetInstance().showList.Concat(p.Car.showCameraList))
        {
            d.cameraMode = mode;
            d.cameraMount = mount;
            d.followTarget = p.Car.gameObject;
            d.duration = 2f;
            d.heightDamping = 7f;
        }
    }

    [Fact]
    public void SavedConfigDressesTheRaceCarAndHornAndLightsPlayTheHitSoundAndSignals()
    {
        var p = new Play("single");
        // Stored before the first frames run, so the race car starts with this config.
        Settings.setCarConfig("G6", "color=Purple,horn=1,lights=1,lp=");
        p.Run("wait 0.1");
        CarExpansion ex = p.Car.GetCarExpansion();
        // With color=Purple stored, the test still expects red paint, a pink reflection and DRIFT
        // 1 on both plate labels.
        Assert.Equal(Color.red, ex.car.materials[0].GetColor("_Color"));
        Assert.Equal(new Color(1f, 0.5f, 0.5f), ex.car.materials[0].GetColor("_ReflectColor"));
        Assert.Equal("DRIFT 1", ex.numberTextLabel.text);
        Assert.Equal("DRIFT 1", ex.numberTextMainLabel.text);
        Assert.True(p.Hud.nitroWidget.gameObject.activeSelf);

        // With horn=1 and lights=1 stored, the hit sound counts one play and both signals turn on.
        p.Car.PlayHitAudio();
        p.Car.ShowSignals(true);
        Assert.Equal(1, p.Car.hitAudio.timesPlayed);
        Assert.True(p.Car.leftSignal.activeSelf && p.Car.rightSignal.activeSelf);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void GarageSavesTheInitialExpansionsWithHornAndLightsOffAndItemButtonsMarkWhatIsSaved()
    {
        var p = new Play("garage", "wait 0.1");
        // The initial save has no horn or lights entries, so the hit sound and signals below are
        // expected to stay off.
        Assert.Equal("color=Red,lp=DRIFT 1", Settings.getCarConfig("G6"));
        p.Car.PlayHitAudio();
        p.Car.ShowSignals(true);
        Assert.Equal(0, p.Car.hitAudio.timesPlayed);
        Assert.False(p.Car.leftSignal.activeSelf || p.Car.rightSignal.activeSelf);

        p.Car.GetCarExpansion().ApplyExpansion("color=Blue,lp=AB 12");
        Assert.Equal(Color.blue, p.Car.GetCarExpansion().car.materials[0].GetColor("_Color"));
        Assert.Equal("AB 12", p.Car.GetCarExpansion().numberTextMainLabel.text);

        var button = Scenes.Make<CarItemButton>("Item");
        button.selectSprite = Scenes.Make<UISprite>("Selected", button.transform);
        // Select is lazy, so this one shared button is reconfigured and read item by item only
        // when ToArray runs below.
        var marked = new[] { "color=Red", "color=Blue", "lp=" }.Select(item =>
        {
            button.itemConfig = item;
            button.UpdateSelectSprite();
            return button.selectSprite.gameObject.activeSelf;
        });
        // Only an item that matches a saved entry exactly is marked: "lp=" is not marked while the
        // saved plate is "lp=DRIFT 1".
        Assert.Equal(new[] { true, false, false }, marked.ToArray());
        // Once the saved config is empty, no item is marked.
        Settings.setCarConfig("G6", "");
        button.itemConfig = "color=Red";
        button.UpdateSelectSprite();
        Assert.False(button.selectSprite.gameObject.activeSelf);
    }

    [Fact]
    public void GarageShowFollowsTheCarThatTheAiDrivesToItsWaypointWithItsLightsDimmedByDistance()
    {
        var p = new Play("garage");
        CarShowAI ai = Object.FindObjectOfType<CarShowAI>();
        // Replaces the AI route with one waypoint at (-30,0,10).
        ai.nextWayPoints = new[] { Scenes.Make("West", null, new Vector3(-30, 0, 10)).transform };
        float nearest = 99f;
        while (Time.timeSinceLevelLoad < 5.5f)
        {
            p.Host.Frame();
            // Records the closest approach over the 5.5 seconds, because the car may pass the
            // waypoint rather than stop on it.
            nearest = Mathf.Min(nearest, Vector3.Distance(p.Car.transform.position, ai.nextWayPoints[0].position));
        }
        Assert.True(nearest < 7f);
        Assert.False(ai.modelFX.activeSelf);

        SmoothFollowCS cam = CarShow.GetInstance().mMehaniczeskiKomeraSled;
        Assert.True(cam.enabled);
        Assert.Null(cam.transform.parent);
        Assert.Equal(p.Car.transform, cam.target);
        // The show camera is expected to sit unparented, between 5.5 and 6.5 units from the car
        // horizontally.
        Assert.InRange(Flat(cam.transform.position, p.Car.transform.position), 5.5f, 6.5f);
        Assert.False(p.Car.observerCamera.gameObject.activeSelf);

        CarG6Behaviour lights = p.Car.GetComponent<CarG6Behaviour>();
        p.Run("wait 0.02");
        float square = (cam.transform.position - p.Car.transform.position).sqrMagnitude;
        // Brightness falls with squared distance: at a squared distance of 40 the flare expects
        // 0.025 and the additional light 0.375.
        Assert.Equal(1f / square, lights.flare.brightness, 0.002f);
        Assert.Equal(15f / square, lights.flare_addition_light.brightness, 0.02f);
        Assert.Equal(0f, lights.car.materials[1].GetFloat("_Intensity"));
        Assert.Equal(Color.red, lights.flare_addition.color);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ShowDropsTheDampingOnFollowAfterFollowRestoresItLaterAndFovShotsZoomOnTheCar()
    {
        var p = new Play("garage", "wait 0.02");
        SmoothFollowCS cam = CarShow.GetInstance().mMehaniczeskiKomeraSled;
        Shots(p, ShowCameraData.CameraMode.Follow, null);
        // At 3.6 s a new follow shot has started and damping is 1; by 3.9 s it is back to the
        // configured 7.
        Until(p, 3.6f);
        Assert.Equal(1f, cam.heightDamping);
        Until(p, 3.9f);
        Assert.Equal(7f, cam.heightDamping);

        Shots(p, ShowCameraData.CameraMode.FixedFov, p.Car.transform.Find("ShowMountFixed"));
        Until(p, 4.5f);
        float fov = cam.GetComponent<Camera>().fieldOfView;
        Assert.False(cam.enabled);
        // The field of view scales inversely with distance, so a camera 10 units away expects 50
        // degrees.
        Assert.Equal(500f / Vector3.Distance(cam.transform.position, p.Car.transform.position), fov, 1f);
        Assert.True(Vector3.Angle(cam.transform.forward, p.Car.transform.position - cam.transform.position) < 5f);

        Shots(p, ShowCameraData.CameraMode.Follow, null);
        Until(p, 6.5f);
        // Going back to a follow shot restores the 60-degree field of view.
        Assert.Equal(60f, cam.GetComponent<Camera>().fieldOfView);
    }

    [Fact]
    public void ObserverCameraIsOnOnlyForAFixedShotWhoseMountHoldsACamera()
    {
        var p = new Play("garage", "wait 0.02");
        Transform withCamera = p.Car.transform.Find("ShowMountFixed");
        Shots(p, ShowCameraData.CameraMode.Fixed, withCamera);
        Until(p, 2.5f);
        // Only a Fixed shot on a mount that holds a camera turns the observer camera on. FixedFov
        // and a bare mount leave it off.
        Assert.True(p.Car.observerCamera.gameObject.activeSelf);
        Shots(p, ShowCameraData.CameraMode.FixedFov, withCamera);
        Until(p, 4.5f);
        Assert.False(p.Car.observerCamera.gameObject.activeSelf);
        Shots(p, ShowCameraData.CameraMode.Fixed, Scenes.Make("BareMount", null, new Vector3(0, 9, 0)).transform);
        Until(p, 6.5f);
        Assert.False(p.Car.observerCamera.gameObject.activeSelf);
    }

    [Fact]
    public void FollowCameraTrailsBehindTheCarShakesBrieflyThenFollowsAndCanCopyARotation()
    {
        var p = new Play("single", "wait 3", "tap C", "move 10 0");
        SmoothFollowCS cam = p.Game._TPC;
        Transform car = p.Car.azimuthTrf;
        // The car faces +x, so the spot behind it differs from the car only in x and height.
        p.Car.transform.rotation = Quaternion.Euler(0, 90, 0);
        Until(p, 6.5f);
        // Expected trail point: 6 units behind and 2.5 units above the azimuth transform.
        Vector3 behind = car.position - p.Car.transform.forward * 6f + Vector3.up * 2.5f;
        Assert.True(Vector3.Distance(behind, cam.transform.position) < 0.3f);
        Assert.True(Vector3.Angle(cam.transform.forward, car.position - cam.transform.position) < 5f);

        cam.Shake();
        Vector3 origin = cam.transform.position;
        Until(p, 6.7f);
        // During the shake the camera stays within 0.21 units of where it was.
        Assert.True(Vector3.Distance(origin, cam.transform.position) <= 0.21f);
        Until(p, 6.9f);
        // By 6.9 s the camera is again 6 units behind the car and level with it in z.
        Assert.InRange(Flat(cam.transform.position, car.position), 5.9f, 6.1f);
        Assert.True(Mathf.Abs(cam.transform.position.z - car.position.z) < 0.3f);

        cam.rotationSource = Scenes.Make("Source").transform;
        cam.rotationSource.rotation = Quaternion.Euler(10, 20, 30);
        p.Run("wait 0.02");
        Assert.True(Same(cam.rotationSource.rotation, cam.transform.rotation));
    }

    [Fact]
    public void CarCameraKeepsItsHeightWithinTheLimitsAndRotationFixerCopiesOnlyTheRotation()
    {
        var p = new Play("single", "wait 0.02");
        Transform car = p.Car.transform;
        car.position = new Vector3(10, 2, 0);
        car.rotation = Quaternion.Euler(0, 90, 0);
        var high = Scenes.Make<CarCamera>("High", null, new Vector3(0, 20, 0));
        var low = Scenes.Make<CarCamera>("Low");
        var fixer = Scenes.Make<RotationFixer>("Fixer", null, new Vector3(1, 2, 3));
        high.Target = low.Target = fixer.target = car;
        high.Distance = low.Distance = 5f;
        high.Height = 3f;
        p.Run("wait 2");
        // Both cameras start at different heights and are expected to settle near y 3.34 and 3.14.
        // The high one sits at (5,3.34,0), 5 units behind a car at x 10 that faces +x.
        Assert.Equal(3.34f, high.transform.position.y, 0.01f);
        Assert.Equal(3.14f, low.transform.position.y, 0.01f);
        Assert.True(Vector3.Distance(new Vector3(5, 3.34f, 0), high.transform.position) < 0.05f);
        Assert.True(Same(car.rotation, high.transform.rotation));
        // The fixer copies the car's rotation but keeps its own position.
        Assert.Equal(new Vector3(1, 2, 3), fixer.transform.position);
        Assert.True(Same(car.rotation, fixer.transform.rotation));
    }
}
