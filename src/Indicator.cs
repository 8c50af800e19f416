using UnityEngine;

/// <summary>
/// A gauge: its needle turns from 0 to maxAngle as value goes from 0 to maxValue.
/// </summary>
public class Indicator : MonoBehaviour
{
    public float value;
    public float maxValue = 1.0f;
    public float maxAngle = -270.0f;
    public Transform needle;

    void Update()
    {
        if (null != needle)
        {
            needle.localEulerAngles = new Vector3(0, 0, Mathf.Clamp01(value / maxValue) * maxAngle);
        }
    }
}
