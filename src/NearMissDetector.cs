using UnityEngine;
using System;

/// <summary>
/// A trigger around the car: raises onCollide when another car enters it.
/// </summary>
public class NearMissDetector : MonoBehaviour
{
    public event Action onCollide;

    void OnTriggerEnter(Collider other)
    {
        RoarCar otherCar = other.GetComponentInParent<RoarCar>();
        if (null != otherCar && otherCar != GetComponentInParent<RoarCar>() && null != onCollide)
        {
            onCollide();
        }
    }
}
