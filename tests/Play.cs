using System;
using System.IO;
using UnityEngine;

/// <summary>
/// A run of the example's host on a fresh state: its own settings file, an empty Photon room and
/// no keys held. Script lines are the example's commands.
/// </summary>
public sealed class Play
{
    /// <summary>One lap: the car enters the back line, then the pass line, then the goal.</summary>
    public static readonly string[] Lap = { "cross back", "wait 0.1", "cross pass", "wait 0.1", "cross goal" };

    public readonly StringWriter Output = new StringWriter();
    public readonly Host Host;

    public Play(string mode, params string[] script)
    {
        FreshSettings();
        PhotonServer.Reset();
        Time.timeScale = 1f;
        Host = new Host(mode, Output);
        Host.Start();
        Run(script);
    }

    public static void FreshSettings()
    {
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
    }

    public Play Run(params string[] lines)
    {
        foreach (string line in lines) Host.Execute(line);
        return this;
    }

    public RoarCar Car { get { return Host.Car; } }
    public GameManager Game { get { return GameManager.Instance; } }
    public GuiInGame Hud { get { return GuiInGame.Instance; } }
    public string Text { get { return Output.ToString(); } }
}
