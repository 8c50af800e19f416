using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The road of the race scene: start points, the start and goal lines, the checkpoints and the
/// times a time attack starts with and gains at them.
/// </summary>
public class RoadDefinition : MonoBehaviour
{
    public Transform _StartPoint;
    public Transform[] _StartPoints;
    public GameObject goalLine;
    public GameObject startLineBack;
    public GameObject startLinePass;
    public List<TimeCheck> _roadDefinitions;
    public List<float> _spawnTimeList;
    public float _lastStartTime = 60.0f;

    public static RoadDefinition Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }
}
