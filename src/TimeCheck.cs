using UnityEngine;

/// <summary>
/// Holds an inspector-set check time, default 20, and a public counter.
/// </summary>
public class TimeCheck : MonoBehaviour
{
    public float checkTime = 20.0f;    // 체크 시간
    public int count = 0;

    // Use this for initialization
    void Start()
    {

    }

}
