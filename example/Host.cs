/*
 * Runs the game headless from a script: the constructor registers a builder for each scene, Start
 * picks the game mode and loads the first scene, and then each script line goes to Execute.
 * Execute turns one line into simulated input and steps frames through Wait and Frame. Frame
 * advances the engine, moves every non-kinematic car by its velocity and calls Report. Report
 * prints only what changed since the last print, using the shown and counts dictionaries as
 * memory, and adds a status line once per second of game time. Start must run before the first
 * Execute.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using GoogleMobileAds.Api;
using UnityEngine;

/// <summary>
/// The host's part of the engine: it loads the scene, runs frames at 60 a second, plays the
/// physics (a body moves by its velocity; in the garage the car's inputs drive it), feeds the
/// player's input from script lines, and reports what the game shows.
/// </summary>
public class Host
{
    /// <summary>
    /// One of "single", "plus" or "garage" (Program rejects anything else); it picks the game mode,
    /// the first scene, whether Drive runs and which parts Report and Status print.
    /// </summary>
    readonly string mode;
    readonly TextWriter output;
    /// <summary>
    /// The last value printed for each key, so Show prints a key only when it changes; a null value
    /// means hidden.
    /// </summary>
    readonly Dictionary<string, string> shown = new Dictionary<string, string>();
    /// <summary>
    /// The last count seen for each source (an AudioSource, an ad, the sent-RPC list, the
    /// PlayerPrefs type); Count prints only when the count rises above it.
    /// </summary>
    readonly Dictionary<object, int> counts = new Dictionary<object, int>();
    /// <summary>
    /// Starts at -1 so the first Report prints a status line even at time 0.
    /// </summary>
    int lastSecond = -1;

    /// <summary>
    /// Labels that change nearly every frame: Report prints only whether they are visible, and
    /// Status adds their text once a second.
    /// </summary>
    static readonly HashSet<string> fastLabels = new HashSet<string>
    {
        "speedLabel", "directionLabel", "timerLabel", "sessionTimeLabel", "driftLabel", "myDuelScoreLabel", "loadingBarSprite", "loadingIndicatorSprite",
    };

    public Host(string mode, TextWriter output)
    {
        this.mode = mode;
        this.output = output;
        // The builder reads mode each time the race scene is built, so "plus" adds the online
        // arena.
        Engine.Scenes[Scenes.Race] = () => Scenes.BuildRace(mode == "plus");
        Engine.Scenes[Scenes.Garage] = Scenes.BuildGarage;
        Engine.Scenes[Scenes.Menu] = null;
    }

    public void Start()
    {
        // Clears any held key before the first scene loads.
        Input.ReleaseAll();
        // single becomes TimeAttack, plus becomes KartRace, and any other mode (garage) becomes
        // Story.
        GameManager.GameMode = mode == "single" ? GameManager.eGameSubMode.TimeAttack
                             : mode == "plus" ? GameManager.eGameSubMode.KartRace : GameManager.eGameSubMode.Story;
        // Keeps a name that is already set and fills in "You" only when it is empty.
        if (string.IsNullOrEmpty(PhotonNetwork.playerName)) PhotonNetwork.playerName = "You";
        Engine.LoadScene(mode == "garage" ? Scenes.Garage : Scenes.Race);
        // Records a baseline so RPCs sent and settings saved before the first Report are not
        // printed as new.
        counts[PhotonServer.Sent] = PhotonServer.Sent.Count;
        counts[typeof(PlayerPrefs)] = SavedAt();
    }

    /// <summary>
    /// Null while no GameManager exists; commands that use it then throw, and Program prints the
    /// error for that line.
    /// </summary>
    public RoarCar Car { get { return GameManager.Instance == null ? null : GameManager.Instance.PlayingCar; } }

    public void Execute(string line)
    {
        // Everything after '#' is ignored, and the rest splits on any whitespace, so "hold W+A 1.5
        // # turn" gives ["hold", "W+A", "1.5"].
        int hash = line.IndexOf('#');
        string[] w = (hash >= 0 ? line.Substring(0, hash) : line).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // Blank and comment-only lines run no frame and print nothing.
        if (w.Length == 0) return;
        switch (w[0])
        {
            case "wait": Wait(Number(w[1])); break;
            // The keys are joined with '+'. All of them go down, stay down for the wait, then go
            // up, and one more frame lets the game see the release. "hold UpArrow+LeftArrow 2"
            // holds both keys for 120 frames.
            case "hold":
                float seconds = Number(w[2]);
                KeyCode[] keys = Array.ConvertAll(w[1].Split('+'), Key);
                foreach (KeyCode k in keys) Input.SetKey(k, true);
                Wait(seconds);
                foreach (KeyCode k in keys) Input.SetKey(k, false);
                Frame();
                break;
            // One frame with the key down, then one frame with it up.
            case "tap":
                KeyCode key = Key(w[1]);
                Input.SetKey(key, true);
                Frame();
                Input.SetKey(key, false);
                Frame();
                break;
            // The optional third word holds the press for that many seconds before release.
            case "press": Press(Resolve(w[1]), w.Length > 2 ? Number(w[2]) : 0f); break;
            case "drag":
                GameObject dragged = Resolve(w[1]);
                // The offset (w[2], w[3]) is local to the dragged widget and is turned into a
                // world position for the touch; OnDrag then goes with a zero delta to the nearest
                // handler.
                UICamera.currentTouch.pos = dragged.transform.TransformPoint(new Vector3(Number(w[2]), Number(w[3]), 0));
                Receiver(dragged, "OnDrag").SendMessage("OnDrag", new Vector2(0, 0));
                Frame();
                break;
            // Only the x axis is set; the tilt stays until the next tilt command, and no frame
            // runs here.
            case "tilt": Input.acceleration = new Vector3(Number(w[1]), 0, 0); break;
            case "move":
                // Velocity in the car's own axes: forward speed w[1], sideways speed w[2]. Frame
                // then moves the car by it every frame.
                Car.GetComponent<Rigidbody>().velocity = Car.transform.forward * Number(w[1]) + Car.transform.right * Number(w[2]);
                break;
            // "goal", "back" and "pass" name the start and goal lines; any other word takes
            // checkpoint number w[2] (0 when absent), so "cross check 2" is the third checkpoint.
            case "cross": Car.gameObject.SendMessage("OnTriggerEnter", Line(w[1], w.Length > 2 ? (int)Number(w[2]) : 0)); break;
            case "hit": Car.gameObject.SendMessage("OnCollisionEnter", new Collision(Named("Wall").GetComponent<Collider>())); break;
            // The remote car's collider enters the local car's near-miss trigger.
            case "near": Car.nearMissDetector.gameObject.SendMessage("OnTriggerEnter", Remote(w[1]).GetComponent<Collider>()); break;
            case "join": Join(w[1]); break;
            case "leave": PhotonServer.Leave(Player(w[1])); break;
            case "send":
                // The field is parsed by its enum name and the value is truncated to an int.
                Car.GetNetEntity().SendRaceData(Player(w[1]).ID, (NetEntity.DataField)Enum.Parse(typeof(NetEntity.DataField), w[2]), (int)Number(w[3]));
                break;
            case "score": SetProperty(w[1], "score", (int)Number(w[2])); break;
            case "state": SetProperty(w[1], "state", (int)Enum.Parse(typeof(NetEntity.State), w[2])); break;
            // First throws when no remote tag belongs to a player of that name.
            case "select": Press(FindObjects<RemoteCarUI>().First(ui => ui.getNetEntityReference().getOwner().name == w[1]).remoteCarEvent.gameObject, 0f); break;
            case "kick": PhotonServer.DropConnection(DisconnectCause.DisconnectByServerLogic); break;
            // Program catches this and prints it with the line number.
            default: throw new ArgumentException("unknown command " + w[0]);
        }
        // Prints the effect of commands that run no frame, such as tilt, move and cross. Lines
        // after a frame cost nothing extra, because Show and Count print only changes.
        if (Time.frameCount > 0) Report();
    }

    /// <summary>
    /// Invariant culture, so "0.5" parses the same in any locale.
    /// </summary>
    static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
    /// <summary>
    /// Case-insensitive, so "space" gives KeyCode.Space.
    /// </summary>
    static KeyCode Key(string s) { return (KeyCode)Enum.Parse(typeof(KeyCode), s, true); }
    static T[] FindObjects<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectsOfType<T>(); }
    /// <summary>
    /// First throws when no object has that name.
    /// </summary>
    static GameObject Named(string name) { return FindObjects<GameObject>().First(g => g.name == name); }
    static PhotonPlayer Player(string name) { return PhotonServer.FindPlayer(name); }
    static RoarCar Remote(string name) { return FindObjects<NetEntity>().First(e => e.getOwner().name == name).GetComponent<RoarCar>(); }

    static Collider Line(string which, int index)
    {
        RoadDefinition road = RoadDefinition.Instance;
        // Any word other than the three line names picks from the checkpoint list by index.
        GameObject line = which == "goal" ? road.goalLine : which == "back" ? road.startLineBack
                        : which == "pass" ? road.startLinePass : road._roadDefinitions[index].gameObject;
        return line.GetComponent<Collider>();
    }

    /// <summary>A path of field names from the HUD (GuiInGame), such as "pedals.gasButton", or an object's name.</summary>
    static GameObject Resolve(string path)
    {
        // Starts at the HUD. Each dotted part is a field (public or private) of the current value;
        // if there is no such field, the part is taken as the name of a scene object.
        // "pedals.gasButton" reads GuiInGame.pedals and then its gasButton.
        object current = GuiInGame.Instance;
        foreach (string part in path.Split('.'))
        {
            FieldInfo field = current == null ? null : current.GetType().GetField(part, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            current = field != null ? field.GetValue(current) : Named(part);
        }
        // A component is turned into its GameObject; any other non-GameObject value makes the cast
        // throw.
        return current is Component ? ((Component)current).gameObject : (GameObject)current;
    }

    // The object the touch lands on: the nearest one, from the touched widget up, that handles the message.
    static GameObject Receiver(GameObject touched, string message)
    {
        // Walks from the widget up through its parents and stops at the first object with a
        // MonoBehaviour that declares the method; if none does, the widget itself is used.
        for (Transform t = touched.transform; t != null; t = t.parent)
        {
            foreach (MonoBehaviour mb in t.gameObject.GetComponents<MonoBehaviour>())
                if (mb.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null) return t.gameObject;
        }
        return touched;
    }

    void Press(GameObject touched, float seconds)
    {
        GameObject receiver = Receiver(touched, "OnPress");
        // The touch sits at the widget's world position, and the press goes to the handler found
        // by Receiver.
        UICamera.currentTouch.pos = touched.transform.position;
        receiver.SendMessage("OnPress", true);
        // A frame between press and release lets the game see the button held at least once.
        Frame();
        if (seconds > 0f) Wait(seconds);
        receiver.SendMessage("OnPress", false);
        Frame();
    }

    void Join(string name)
    {
        // Registers the player on the server first, so its ID exists before the car is tied to it.
        PhotonPlayer player = PhotonServer.Join(name);
        // The other player's car, which its own client creates in the room.
        GameObject car = CarRepository.GetInstance().GetInstantiateCarGameObject(Scenes.CarName);
        // Giving the car's view the new player's ID makes it a remote car, not the local one.
        car.GetComponent<PhotonView>().ownerId = player.ID;
        car.GetComponent<RoarCar>().autoSteer = false;
        // Cars are spaced 6 m apart by ID: player 2 stands at (12, 0, -10).
        car.transform.position = new Vector3(6 * player.ID, 0, -10);
    }

    static void SetProperty(string name, string key, int value)
    {
        var properties = new ExitGames.Client.Photon.Hashtable();
        properties[key] = value;
        Player(name).SetCustomProperties(properties);
    }

    public void Wait(float seconds)
    {
        // Seconds are rounded to whole frames: 1.5 s at 60 frames a second is 90 frames, and 0.01
        // s rounds to 1. The loop stops early once quit is requested.
        for (int i = 0, n = (int)Math.Round(seconds / Engine.FrameTime); i < n && !Application.quitRequested; i++) Frame();
    }

    public void Frame()
    {
        string scene = Application.loadedLevelName;
        // A change in GameManager instance is what marks a scene swap.
        GameManager before = GameManager.Instance;
        Engine.Frame();
        if (GameManager.Instance != before)
        {
            // A scene has just loaded: its scripts start on the next frame.
            Print("scene " + scene + " unloaded, " + Application.loadedLevelName + " loaded");
            return;
        }
        foreach (RoarCar car in FindObjects<RoarCar>())
        {
            Rigidbody body = car.GetComponent<Rigidbody>();
            // Kinematic bodies stay where the game put them.
            if (body.isKinematic) continue;
            if (mode == "garage") Drive(car, body);
            // Moves the car by its velocity; in the garage, Drive sets that velocity first.
            car.transform.position += body.velocity * Time.deltaTime;
        }
        Report();
    }

    // The garage has no player: the physics turns the car's inputs into motion.
    static void Drive(RoarCar car, Rigidbody body)
    {
        var vc = car.GetComponent<EVP.VehicleController>();
        // Keeps only the forward part of the velocity.
        float ahead = Vector3.Dot(body.velocity, car.transform.forward);
        // Throttle adds 6 m/s², brake takes 8 m/s², clamped to 0–12 m/s, so the car never
        // reverses. At 10 m/s with full throttle, one 1/60 s frame gives 10.1.
        ahead = Mathf.Clamp(ahead + (vc.throttleInput * 6f - vc.brakeInput * 8f) * Time.deltaTime, 0f, 12f);
        // Full lock turns on a circle of 5 m.
        car.transform.rotation = car.transform.rotation * Quaternion.Euler(0, vc.steerInput * ahead / 5f * Mathf.Rad2Deg * Time.deltaTime, 0);
        // Velocity follows the new heading, so no sideways slide builds up.
        body.velocity = car.transform.forward * ahead;
    }

    void Print(string text)
    {
        // Game time padded to 7 characters with 2 decimals: 3.5 s prints as "[   3.50]".
        output.WriteLine(string.Format(CultureInfo.InvariantCulture, "[{0,7:F2}] {1}", Time.time, text));
    }

    void Count(object key, int now, string text)
    {
        int before;
        // A missing key reads as 0.
        counts.TryGetValue(key, out before);
        if (now > before) Print(text);
        // Stored even when lower, so a drop becomes the new baseline.
        counts[key] = now;
    }

    void Show(string key, string value)
    {
        string before;
        shown.TryGetValue(key, out before);
        // A key never shown and now null prints nothing, so objects hidden from the start stay
        // silent.
        if (before == value) return;
        // Null prints "- key" (hidden), empty prints "+ key" (shown, no text), and anything else
        // prints "key: value" on one line.
        if (value == null) Print("- " + key);
        else Print(value == string.Empty ? "+ " + key : key + ": " + value.Replace("\n", " | "));
        shown[key] = value;
    }

    /// <summary>Prints what changed: state, countdown, panels and labels, sounds, ads, services.</summary>
    public void Report()
    {
        GameManager gm = GameManager.Instance;
        Show("scene", Application.loadedLevelName);
        // The round state, countdown and camera come only in the race.
        if (gm != null && mode != "garage")
        {
            Show("state", gm.RoundState.ToString());
            Show("countdown", gm.Countdown.ToString());
            Show("camera", gm.PlayingCamera == null ? "none" : gm.PlayingCamera.name);
        }
        GuiInGame hud = GuiInGame.Instance;
        if (hud != null && hud.gameObject.activeInHierarchy)
        {
            foreach (FieldInfo f in typeof(GuiInGame).GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                object v = f.GetValue(hud);
                GameObject go = v is Component ? ((Component)v).gameObject : v as GameObject;
                // Skips fields that hold no object, audio sources (their plays are counted below)
                // and the remote-car tag template.
                if (go == null || v is AudioSource || f.Name == "remoteCarUIReference") continue;
                bool visible = go.activeInHierarchy;
                string text = v is UILabel ? ((UILabel)v).text : string.Empty;
                // A hidden object prints as null, a fast label or a non-label as empty, and any
                // other label as its text.
                Show(f.Name, !visible ? null : fastLabels.Contains(f.Name) ? string.Empty : text);
            }
            // Remote tags are keyed by name and never reported hidden.
            foreach (RemoteCarUI ui in FindObjects<RemoteCarUI>()) Show("remote car " + ui.nameLabel.text, string.Empty);
        }
        foreach (AudioSource a in FindObjects<AudioSource>()) Count(a, a.timesPlayed, "sound " + a.name);
        foreach (BannerView b in BannerView.All) Show("banner", b.IsShown ? "shown" : "hidden");
        foreach (InterstitialAd ad in InterstitialAd.All) Count(ad, ad.TimesShown, "interstitial shown and closed");
        var games = GooglePlayGames.PlayGamesPlatform.Instance;
        if (games != null)
        {
            Show("signed in", games.IsAuthenticated().ToString());
            foreach (var a in games.Achievements) Show("achievement " + a.Key, a.Value.ToString(CultureInfo.InvariantCulture));
            foreach (var s in games.Scores) Show("leaderboard '" + s.Key + "'", string.Join(", ", s.Value));
            // When the list grows, only its last screen is named.
            Count(games.ScreensShown, games.ScreensShown.Count, "platform screen " + games.ScreensShown.LastOrDefault());
        }
        // When several RPCs go out between two reports, only the last one is printed.
        Count(PhotonServer.Sent, PhotonServer.Sent.Count, PhotonServer.Sent.Count == 0 ? "" : SentText(PhotonServer.Sent.Last()));
        Show("screenshot", Application.lastScreenshot);
        // A newer write time on the settings file means a save.
        Count(typeof(PlayerPrefs), SavedAt(), "settings saved");
        foreach (string error in Engine.Errors) Print("error " + error);
        // Each error is printed once.
        Engine.Errors.Clear();

        // Game time floored to whole seconds, so status prints once per second.
        int second = (int)Math.Floor(Time.time);
        if (second != lastSecond)
        {
            lastSecond = second;
            Print(Status());
        }
    }

    static int SavedAt()
    {
        // Ticks / 10000 gives milliseconds, wrapped to fit an int; a missing file counts as 0.
        return File.Exists(PlayerPrefs.FilePath) ? (int)(File.GetLastWriteTimeUtc(PlayerPrefs.FilePath).Ticks / 10000 % int.MaxValue) : 0;
    }

    static string SentText(PhotonServer.SentRpc rpc)
    {
        var p = rpc.parameters;
        // Reads parameter 1 as the data field and parameter 2 as the value.
        return string.Format("sent to {0}: {1} {2}", rpc.target == null ? "?" : rpc.target.name, (NetEntity.DataField)(int)p[1], p[2]);
    }

    string Status()
    {
        GameManager gm = GameManager.Instance;
        RoarCar car = Car;
        if (gm == null || car == null) return "no car";
        var vc = car.GetComponent<EVP.VehicleController>();
        string text = string.Format(CultureInfo.InvariantCulture,
            "car at {0} ahead {1:F1} lateral {2:F1} throttle {3:F1} brake {4:F1} steer {5:F2} state {6} drift {7:F0} total {8:F0} laps {9} mileage {10:F0}",
            car.transform.position, car.GetAhead(), car.GetLateral(), vc.throttleInput, vc.brakeInput, vc.steerInput,
            car.GetState(), car.GetScore(), car.GetTotalScore(), car.GetPassTimes(), car.GetMileage());
        // The garage adds the show camera: its parent mount, whether following is on, its field of
        // view and whether the observer camera is active.
        if (mode == "garage")
        {
            CarShow show = CarShow.GetInstance();
            Transform cam = show.mMehaniczeskiKomeraSled.transform;
            return text + string.Format(CultureInfo.InvariantCulture, " | show camera {0} follow {1} fov {2:F0} observer {3}",
                cam.parent == null ? "free" : "on " + cam.parent.name, show.mMehaniczeskiKomeraSled.enabled,
                cam.GetComponent<Camera>().fieldOfView, car.observerCamera.gameObject.activeSelf ? "on" : "off");
        }
        // Remaining time is added only in single mode.
        text = string.Format(CultureInfo.InvariantCulture, mode == "single" ? "{0} play {1:F1} remaining {2:F1}" : "{0} play {1:F1}", text, gm.PlayTime, gm.RemainingTime);
        GuiInGame hud = GuiInGame.Instance;
        if (hud != null)
        {
            foreach (string name in fastLabels)
            {
                var label = typeof(GuiInGame).GetField(name).GetValue(hud) as UILabel;
                // Adds the text of each visible fast label, with newlines flattened.
                if (label != null && label.gameObject.activeInHierarchy) text += " | " + name + " " + label.text.Replace("\n", " ");
            }
        }
        return text;
    }
}
