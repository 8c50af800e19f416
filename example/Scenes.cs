/*
 * Builds the race and garage scenes in code. Each builder creates objects with Make and fills
 * their fields where a scene file would. BuildRace makes the HUD, the shared world (road,
 * triggers, wall, upgrades, the car prefab in the repository), ads, the arena when online, and a
 * GameManager with a follow camera. BuildGarage makes the same world with a car-show camera and AI
 * waypoints instead of a HUD. BuildHud creates one child per public GuiInGame field and then moves
 * the children into their panels.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CarGame;
using UnityEngine;

/// <summary>
/// The scenes the scripts expect, built in code and filled as a scene file would fill them. Art is
/// left out: renderers and materials are blank placeholders.
/// </summary>
public static class Scenes
{
    public const string Race = "race";
    public const string Garage = "garage";
    public const string Menu = "menu";
    /// <summary>
    /// The name of the only car prefab. Host instantiates it by this name, and Settings falls back
    /// to the first prefab's name.
    /// </summary>
    public const string CarName = "G6";

    // Which HUD objects sit inside which panel.
    static readonly Dictionary<string, string[]> panels = new Dictionary<string, string[]>
    {
        { "loadingScreenObject", new[] { "loadingIndicatorSprite", "loadingBarSprite" } },
        { "controlsObjContainer", new[] { "pauseButtonWidget", "closeButtonWidget", "cameraButtonWidget", "nitroWidget", "flipWidget", "steerButtons", "pedals", "steeringWheel" } },
        { "menuContainer", new[] { "resumeButtonWidget", "resumeButtonLabel", "restartButtonWidget", "menuButtonWidget", "optionsButtonWidget", "soundButtonSprite", "soundOffSprite", "leaderboardButtonSprite", "achievementsButtonSprite" } },
        { "timerObject", new[] { "timerLabel" } },
        { "confirmationContainer", new[] { "confirmationTitle", "confirmationDescription", "confirmationOkButton", "confirmationCancelButton" } },
        { "messageBoxContainer", new[] { "messageBoxTitleLabel", "messageBoxDescriptionLabel", "messageBoxCloseButton" } },
        { "raceCompleteOptionsContainer", new[] { "raceCompletePointsLabel", "raceCompleteTimeUpLabel", "raceCompleteContainerRaceTimeLabel", "raceCompleteContainerDistanceLabel", "raceCompleteContainerRankingLabel", "raceCompleteMenuSprite", "raceCompleteRestartSprite" } },
        { "sessionCompleteContainer", new[] { "newSessionLabel", "sessionCompleteDistanceLabel", "sessionCompleteRankingLabel", "sessionCompletePointsLabel", "sessionCompleteLeaderboardLabel", "sessionCompleteMenuSprite" } },
        { "buttonOptionsPanel", new[] { "controlTypeToggle", "controlTypeLabel", "musicToggle", "musicLabel", "duelsToggle", "duelsLabel", "optionsCloseSprite" } },
        { "duelPanel", new[] { "playerStatusContainer" } },
        { "playerStatusContainer", new[] { "playerStatusBackground", "playerStatusName", "duelButtonSprite", "profileButtonSprite", "playerStatusCloseButton" } },
        { "duelStatusContainer", new[] { "duelStatusLabel", "myDuelScoreLabel", "opponentDuelScoreLabel" } },
        { "connectionLostDialog", new[] { "connectionLostOkSprite" } },
    };

    /// <summary>
    /// Deactivated only after parenting. Report then prints these objects only when they first
    /// appear.
    /// </summary>
    static readonly string[] hiddenAtStart =
    {
        "loadingScreenObject", "menuContainer", "confirmationContainer", "messageBoxContainer", "buttonOptionsPanel",
        "connectionLostDialog", "playerStatusContainer", "duelStatusContainer", "countdownLabel", "bonusLabel",
        "driftLabel", "driftScorePopUp", "duelResultLabel", "remoteCarUIReference",
    };

    /// <summary>
    /// Parents without keeping the world position, then sets the local position, so the position is
    /// relative to the parent or to the world when there is none.
    /// </summary>
    public static GameObject Make(string name, Transform parent = null, Vector3 position = default(Vector3))
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        return go;
    }

    public static T Make<T>(string name, Transform parent = null, Vector3 position = default(Vector3)) where T : Component
    {
        return Make(name, parent, position).AddComponent<T>();
    }

    static Renderer Body(string name, Transform parent, params string[] materials)
    {
        var renderer = Make<Renderer>(name, parent);
        // One new material per name, in the order given; CarG6Behaviour.matIndex 1 refers to the
        // second entry, "BrakeLights".
        renderer.sharedMaterials = Array.ConvertAll(materials, m => new Material(m));
        return renderer;
    }

    static T Trigger<T>(string name, Transform parent, Vector3 position) where T : Component
    {
        T t = Make<T>(name, parent, position);
        // Adds a trigger collider to the new object; Host's cross and near commands deliver these
        // colliders.
        t.gameObject.AddComponent<Collider>().isTrigger = true;
        return t;
    }

    /// <summary>The race scene: `single` is a time attack, `plus` the online race.</summary>
    public static void BuildRace(bool online)
    {
        BuildHud();
        BuildWorld();
        var ads = Make<AdmobHandler>("Ads");
        ads.bannerId = "banner-ad";
        ads.interstitialId = "interstitial-ad";
        // Only the online race gets the arena.
        if (online) Make<MultiplayerArena>("MultiplayerArena");

        var manager = Make<GameManager>("GameManager");
        var followCamera = Make<Camera>("FollowCamera", null, new Vector3(0, 3, -8));
        // The follow camera sits 6 m behind and 2.5 m above its target.
        manager._TPC = followCamera.gameObject.AddComponent<SmoothFollowCS>();
        manager._TPC.distance = 6f;
        manager._TPC.height = 2.5f;
        manager._TireMark = Make<EVP.TireMarksRenderer>("TireMarks");
    }

    /// <summary>The garage car show: no HUD, the car driven by CarShowAI and filmed by CarShow.</summary>
    public static void BuildGarage()
    {
        BuildWorld();
        Make<GameManager>("GameManager");

        var showCamera = Make<Camera>("ShowCamera", null, new Vector3(0, 3, -10));
        var show = Make<CarShow>("CarShow");
        // Host's garage status reads this follower's parent, enabled flag and field of view.
        show.mMehaniczeskiKomeraSled = showCamera.gameObject.AddComponent<SmoothFollowCS>();
        // Added switched off.
        showCamera.gameObject.AddComponent<CamFollowFov>().enabled = false;
        // Two fixed mounts, shown for 5 s and 4 s.
        show.showList = new[]
        {
            new ShowCameraData { cameraMode = ShowCameraData.CameraMode.FixedFov, cameraMount = Make("GarageCorner", null, new Vector3(25, 4, 25)).transform, duration = 5f },
            new ShowCameraData { cameraMode = ShowCameraData.CameraMode.Fixed, cameraMount = Make("GarageCeiling", null, new Vector3(0, 12, 20)).transform, duration = 4f },
        };

        var ai = Make<CarShowAI>("CarShowAI");
        ai.modelFX = Make("ModelFX", ai.transform);
        // With the start at the origin, the waypoints are three corners of a 40 m square.
        ai.nextWayPoints = new[]
        {
            Make("WayPoint1", null, new Vector3(0, 0, 40)).transform,
            Make("WayPoint2", null, new Vector3(40, 0, 40)).transform,
            Make("WayPoint3", null, new Vector3(40, 0, 0)).transform,
        };
    }

    static void BuildWorld()
    {
        var road = Make<RoadDefinition>("Road");
        road._StartPoint = Make("StartPoint", road.transform).transform;
        // Two starting slots, 8 m apart at x = ±4.
        road._StartPoints = new[]
        {
            Make("StartPoint1", road.transform, new Vector3(-4, 0, 0)).transform,
            Make("StartPoint2", road.transform, new Vector3(4, 0, 0)).transform,
        };
        road.startLineBack = Trigger<Transform>("StartLineBack", road.transform, new Vector3(0, 0, -2)).gameObject;
        road.startLinePass = Trigger<Transform>("StartLinePass", road.transform, new Vector3(0, 0, 2)).gameObject;
        road.goalLine = Trigger<Transform>("GoalLine", road.transform, new Vector3(0, 0, 0)).gameObject;
        road._roadDefinitions = new List<TimeCheck>();
        // Three checkpoints at z = 100, 200 and 300, each with checkTime 10; the "cross" command
        // picks them by index 0–2.
        for (int i = 0; i < 3; i++)
        {
            TimeCheck check = Trigger<TimeCheck>("Checkpoint" + i, road.transform, new Vector3(0, 0, 100 * (i + 1)));
            check.checkTime = 10f;
            road._roadDefinitions.Add(check);
        }
        road._spawnTimeList = new List<float> { 1.0f, 0.8f, 0.5f };
        road._lastStartTime = 60f;
        // The object that Host's "hit" command collides with.
        Make<Collider>("Wall", null, new Vector3(10, 0, 50));

        var upgrades = Make<UpgradeManager>("UpgradeManager");
        // "Red" matches the color in the prefab's initialExpansions.
        upgrades.items = new List<CarGame.UpgradeItem>
        {
            new CarGame.UpgradeItem { name = "Red", mainColor = Color.red, subColor = new Color(1f, 0.5f, 0.5f) },
            new CarGame.UpgradeItem { name = "Blue", mainColor = Color.blue, subColor = new Color(0.5f, 0.5f, 1f) },
            new CarGame.UpgradeItem { name = "Black", mainColor = Color.black, subColor = Color.white },
        };

        var repository = Make<CarRepository>("CarRepository");
        // The only prefab, so the first car name falls back to "G6".
        repository.carPrefabs = new List<GameObject> { BuildCar() };
    }

    /// <summary>The car prefab, an asset: copied by CarRepository, never run itself.</summary>
    static GameObject BuildCar()
    {
        GameObject car = Make(CarName);
        Transform t = car.transform;
        car.AddComponent<Rigidbody>();
        car.AddComponent<Collider>();
        car.AddComponent<PhotonView>();
        var controller = car.AddComponent<EVP.VehicleController>();
        // Four wheels; only the last two drive.
        controller.wheels = new[] { new EVP.Wheel(), new EVP.Wheel(), new EVP.Wheel { drive = true }, new EVP.Wheel { drive = true } };
        car.AddComponent<EVP.VehicleAudio>();
        car.AddComponent<EVP.VehicleTireEffects>();
        car.AddComponent<NetEntity>();

        var expansion = car.AddComponent<CarExpansion>();
        expansion.car = Body("Body", t, "Paint", "BrakeLights");
        // The same comma-separated key=value form that Settings keeps per car.
        expansion.initialExpansions = "color=Red,lp=DRIFT 1";
        expansion.numberTextLabel = Make<UILabel>("Plate", t, new Vector3(0, 0.4f, -2.2f));
        expansion.numberTextMainLabel = Make<UILabel>("PlateFront", t, new Vector3(0, 0.4f, 2.2f));

        var roar = car.AddComponent<RoarCar>();
        roar.steeringWheelTrf = Make("SteeringWheel", t, new Vector3(-0.4f, 1f, 0.5f)).transform;
        roar.rpmIndicator = Make<Indicator>("RpmGauge", t);
        // The RPM gauge runs to 7000 and the speed gauge to 300.
        roar.rpmIndicator.maxValue = 7000f;
        roar.rpmIndicator.needle = Make("Needle", roar.rpmIndicator.transform).transform;
        roar.speedIndicator = Make<Indicator>("SpeedGauge", t);
        roar.speedIndicator.maxValue = 300f;
        roar.speedIndicator.needle = Make("Needle", roar.speedIndicator.transform).transform;
        roar.tireSmoke = Make("TireSmoke", t);
        roar.azimuthTrf = Make("Azimuth", t, new Vector3(0, 0.5f, 0)).transform;
        roar.wheels = Make("Wheels", t);
        roar.wheelsLow = Make("WheelsLow", t);
        roar.observerCamera = Make<Camera>("ObserverCamera", t, new Vector3(0, 1.2f, -0.2f));
        roar.colliders = Make("Colliders", t);
        roar.explode = Make("Explode", t);
        roar.particles = Make("Particles", t);
        // The particles start inactive; AutoDeactivate sits on that object as its one clone.
        roar.particles.SetActive(false);
        roar.particleClones = new[] { roar.particles.AddComponent<AutoDeactivate>() };
        roar.hitAudio = Make<AudioSource>("HitAudio", t);
        // A trigger at the car's origin; Host's "near" command sends colliders to it.
        roar.nearMissDetector = Trigger<NearMissDetector>("NearMiss", t, Vector3.zero);
        roar.leftSignal = Make("LeftSignal", t, new Vector3(-0.8f, 0.6f, -2.1f));
        roar.rightSignal = Make("RightSignal", t, new Vector3(0.8f, 0.6f, -2.1f));

        var fixedMount = Make("ShowMountFixed", t, new Vector3(3, 1, 3));
        Make<Camera>("MountCamera", fixedMount.transform);
        var fovMount = Make("ShowMountFov", t, new Vector3(-6, 2, 8));
        // The show cycles between follow (6 s), fixed (4 s) and fixed-FOV (4 s) shots; the fixed
        // mount carries its own camera.
        roar.showCameraList = new[]
        {
            new ShowCameraData { cameraMode = ShowCameraData.CameraMode.Follow, followTarget = car, distance = 6f, height = 2f, duration = 6f },
            new ShowCameraData { cameraMode = ShowCameraData.CameraMode.Fixed, cameraMount = fixedMount.transform, duration = 4f },
            new ShowCameraData { cameraMode = ShowCameraData.CameraMode.FixedFov, cameraMount = fovMount.transform, duration = 4f },
        };

        var lights = car.AddComponent<CarG6Behaviour>();
        lights.car = expansion.car;
        // Index 1 is the "BrakeLights" material made by Body.
        lights.matIndex = 1;
        lights.flare = Make<LensFlare>("TailLight", t, new Vector3(0, 0.6f, -2.2f));
        lights.flare_addition = Make<LensFlare>("TailLight2", t, new Vector3(0, 0.6f, -2.2f));
        lights.flare_addition_light = Make<LensFlare>("HeadLight", t, new Vector3(0, 0.6f, 2.2f));
        lights.flare_additions = Make<LensFlare>("HeadLight2", t, new Vector3(0, 0.6f, 2.2f));

        var drift = car.AddComponent<CarGame.DriftCar>();
        drift.car = roar;
        drift.turbine = Make("Turbine", t);
        drift.pulley = Make("Pulley", t);
        // Seven gear speeds, from 0 up to 400.
        drift.gearSpeeds = new[] { 0f, 40f, 80f, 130f, 190f, 260f, 400f };

        Engine.MakeAsset(car);
        return car;
    }

    static void BuildHud()
    {
        var ui = Make("UIRoot");
        Make<UICamera>("UICamera", ui.transform);
        var hud = Make<GuiInGame>("Hud", ui.transform);
        var objects = new Dictionary<string, GameObject>();

        // Each public field gets a child object named after it. A component-typed field gets that
        // component, other fields get the object itself, and tweener fields are skipped here and
        // filled below.
        foreach (FieldInfo field in typeof(GuiInGame).GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            GameObject go = Make(field.Name, hud.transform);
            objects[field.Name] = go;
            Type type = field.FieldType;
            if (type == typeof(UITweener)) continue;
            if (typeof(Component).IsAssignableFrom(type) && type != typeof(Transform))
            {
                Component c = go.AddComponent(type);
                field.SetValue(hud, c);
            }
            else
            {
                field.SetValue(hud, go);
            }
            // Widgets and plain objects forward GUI events; sprites also get button feedback.
            if (typeof(UIWidget).IsAssignableFrom(type) || type == typeof(GameObject))
            {
                go.AddComponent<GuiEventForwarder>();
                if (type == typeof(UISprite)) go.AddComponent<ButtonFeedback>();
            }
        }

        // The menu slides in from x = -1280 to the origin while fading in, both over 0.3 s.
        hud.menuSlideTween = objects["menuContainer"].AddComponent<TweenTransform>();
        hud.menuFadeTween = objects["menuContainer"].AddComponent<TweenAlpha>();
        var slide = (TweenTransform)hud.menuSlideTween;
        slide.from = Make("MenuOut", hud.transform, new Vector3(-1280, 0, 0)).transform;
        slide.to = Make("MenuIn", hud.transform).transform;
        ((TweenAlpha)hud.menuFadeTween).from = 0f;
        slide.duration = hud.menuFadeTween.duration = 0.3f;
        // The drift popup rises 120 units and fades to 0 over 1 s.
        var popup = hud.driftScorePopUp.gameObject;
        var rise = popup.AddComponent<TweenTransform>();
        rise.from = Make("PopupFrom", hud.transform).transform;
        rise.to = Make("PopupTo", hud.transform, new Vector3(0, 120, 0)).transform;
        var fade = popup.AddComponent<TweenAlpha>();
        fade.to = 0f;
        rise.duration = fade.duration = 1f;
        // The session timer label blinks down to alpha 0.2.
        var sessionBlink = hud.sessionTimeLabel.gameObject.AddComponent<TweenAlpha>();
        sessionBlink.to = 0.2f;
        // Every tween starts disabled, so nothing animates until the game enables it.
        foreach (UITweener tween in new UITweener[] { slide, hud.menuFadeTween, rise, fade, sessionBlink }) tween.enabled = false;

        // Steer sprites sit 100 units right and left of the buttons, turning grey while pressed.
        hud.steerButtons.rightSprite = Make<UISprite>("Right", hud.steerButtons.transform, new Vector3(100, 0, 0));
        hud.steerButtons.leftSprite = Make<UISprite>("Left", hud.steerButtons.transform, new Vector3(-100, 0, 0));
        hud.steerButtons.normalColor = Color.white;
        hud.steerButtons.pressedColor = new Color(0.5f, 0.5f, 0.5f);
        // Host reaches these by paths such as "pedals.gasButton".
        hud.pedals.gasButton = Make<GuiEventForwarder>("Gas", hud.pedals.transform);
        hud.pedals.brakeButton = Make<GuiEventForwarder>("Brake", hud.pedals.transform);
        hud.pedals.driftButton = Make<GuiEventForwarder>("Drift", hud.pedals.transform);
        hud.indicator.maxValue = 7000f;
        hud.indicator.needle = Make("Needle", hud.indicator.transform).transform;
        // The new wheel object replaces the dictionary entry, so the panel loop moves it into
        // controlsObjContainer.
        var wheel = Make<SteeringWheel>("steeringWheel", hud.transform);
        wheel.wheel = Make<UISprite>("Wheel", wheel.transform).gameObject;
        objects["steeringWheel"] = wheel.gameObject;

        // The remote-car tag template, with its press target and name label; it starts hidden.
        var remote = objects["remoteCarUIReference"];
        var tag = remote.AddComponent<RemoteCarUI>();
        tag.remoteCarEvent = Make<GuiEventForwarder>("Tag", remote.transform);
        tag.nameLabel = Make<UILabel>("Name", remote.transform);

        // Runs after every object exists. playerStatusContainer goes into duelPanel and also gets
        // its own children, and local positions are kept.
        foreach (var panel in panels)
            foreach (string child in panel.Value)
                objects[child].transform.SetParent(objects[panel.Key].transform, false);
        // Hiding comes last, so the objects are hidden inside their panels.
        foreach (string name in hiddenAtStart) objects[name].SetActive(false);
    }
}
