// Stand-in for the vehicle physics package (EVP): the vehicle's inputs and settings as fields, its
// wheels, and a gear and engine rpm simulated from the car's speed. It moves nothing: the host
// plays the physics through the Rigidbody.
using System;
using UnityEngine;

namespace EVP
{
    [Serializable]
    public class Wheel
    {
        public bool drive;
        public float radius = 0.35f;
        public float sidewayFrictionFactor = 1f;
    }

    public class WheelData
    {
        public Wheel wheel;
        public float angularVelocity;
    }

    public class VehicleController : MonoBehaviour
    {
        public float steerInput;
        public float throttleInput;
        public float brakeInput;
        public float handbrakeInput;
        public float maxSpeedForward = 27.8f;
        public float forceCurveShape = 0.5f;
        public float aeroDownforce = 1f;
        public float tireFriction = 1f;
        public bool espEnabled;
        public float espRatio = 0.5f;
        public Wheel[] wheels = new Wheel[0];
        public WheelData[] wheelData = new WheelData[0];

        void Awake()
        {
            wheelData = Array.ConvertAll(wheels, w => new WheelData { wheel = w });
        }

        void FixedUpdate()
        {
            Rigidbody body = GetComponent<Rigidbody>();
            float ahead = body == null ? 0f : Vector3.Dot(body.velocity, transform.forward);
            // Each wheel spins as if it rolls without slip at the body's forward speed, so driven
            // and free wheels turn alike. Unlike the package's physics, angularVelocity never
            // shows wheelspin or lockup.
            foreach (WheelData data in wheelData) data.angularVelocity = ahead / data.wheel.radius;
        }
    }

    /// <summary>Reports a simulated gear (negative when reversing) and rpm from the car's speed.</summary>
    public class VehicleAudio : MonoBehaviour
    {
        public float[] gearTopSpeeds = { 10f, 18f, 27f, 37f, 50f };
        public float idleRpm = 800f;
        public float maxRpm = 6500f;
        public int simulatedGear { get; private set; }
        public float simulatedEngineRpm { get; private set; }

        void Update()
        {
            Rigidbody body = GetComponent<Rigidbody>();
            float ahead = body == null ? 0f : Vector3.Dot(body.velocity, transform.forward);
            float speed = Mathf.Abs(ahead);
            if (speed < 0.5f)
            {
                simulatedGear = 0;
                simulatedEngineRpm = idleRpm;
                return;
            }
            int gear = 0;
            while (gear < gearTopSpeeds.Length - 1 && speed > gearTopSpeeds[gear]) gear++;
            float low = gear == 0 ? 0f : gearTopSpeeds[gear - 1];
            float band = Mathf.Clamp01((speed - low) / (gearTopSpeeds[gear] - low));
            simulatedGear = ahead < 0f ? -1 : gear + 1;
            simulatedEngineRpm = idleRpm + (maxRpm - idleRpm) * band;
        }
    }

    public class TireFxData { }

    public class VehicleTireEffects : MonoBehaviour
    {
        public TireFxData[] FxData = new TireFxData[0];
    }

    public class TireMarksRenderer : MonoBehaviour { }
}
