/*
 * Drives a turbo effect for a car from its speed and the throttle. Update samples speed in km/h.
 * Each FixedUpdate recomputes the boost scale and then runs UpdateBoost, which tracks the gear,
 * starts half-second shift pauses and moves boost toward a target. It then turns the turbine and
 * pulley and sets the pitch and volume of three looping audio sources. The fields speed, boost,
 * gear and shifting carry this state from one step to the next.
 */
using UnityEngine;

namespace CarGame {
  public class DriftCar : MonoBehaviour {
    public RoarCar car;
    public GameObject turbine;        //Turbine
    public GameObject pulley;         //Pulley
    public float maxBoost = 2.4f;
    /// <summary>
    /// Must be ascending and hold at least two entries. Gear i covers speeds from gearSpeeds[i] up
    /// to gearSpeeds[i+1].
    /// </summary>
    public float[] gearSpeeds;        //기어별 변속 속도.
    private float turboVolume = 1.0f;
    public AudioClip engineClip;
    public AudioClip turboClip;
    public AudioClip effectClip;

    private AudioSource engineSource;          //차량소리
    private AudioSource turboSource;           //터보소리
    private AudioSource effectSource;          //추가효과음
    /// <summary>
    /// Kept between 1 and maxBoost by UpdateBoost.
    /// </summary>
    private float boost = 1.0f;
    private float boostScale;
    private float shiftTimer;
    private float speed;
    private float enginePitch = 1.0f;
    private int gear = 1;
    private bool shifting;
    private Quaternion savedRotation;

    void Awake() {
      engineSource = this.gameObject.AddComponent<AudioSource>();
      engineSource.loop = true;
      engineSource.clip = engineClip;
      engineSource.volume = 0;
      engineSource.spatialBlend = 0.8f;
      engineSource.Play();

      turboSource = this.gameObject.AddComponent<AudioSource>();
      turboSource.loop = true;
      turboSource.clip = turboClip;
      turboSource.volume = turboVolume;
      turboSource.spatialBlend = 0.8f;
      turboSource.Play();

      effectSource = this.gameObject.AddComponent<AudioSource>();
      effectSource.loop = true;
      effectSource.clip = effectClip;
      effectSource.volume = 0.1f;
      effectSource.spatialBlend = 0.8f;

    }

    void Update() {
      // Rigidbody speed is in m/s, and multiplying by 3.6 gives km/h. For example, 10 m/s becomes
      // 36.
      speed = this.GetComponent<Rigidbody>().velocity.magnitude * 3.6f;
    }

    void FixedUpdate() {
      // This is (maxBoost-1)/100, the boost added per percent. With maxBoost 2.4 it is 0.014, so
      // 100 percent gives a boost of 2.4.
      boostScale = Percent(maxBoost - 1.0f, 1.0f);
      UpdateBoost();

      turbine.transform.localRotation = Quaternion.Euler(Mathf.Abs(speed) * -0.9f, -90, 0);
      // A boost of 1 gives the pulley 0 degrees and a boost of 2.4 gives it -98 degrees.
      pulley.transform.localRotation = Quaternion.Euler(boost * -70 + 70, -90, 0);

      UpdateSound();
    }

    private void UpdateSound() {

      //차량소리 SoundFrequency
      engineSource.pitch = enginePitch;

      // Engine volume follows speed only below 14 km/h (0.7*20). Above that it keeps its last
      // value.
      if( speed / 20 < 0.7 ) {
        engineSource.volume = speed / 20;
      }

      //터보소리 SoundFrequency
      turboSource.pitch = boost / 2;
      // Turbo volume rises by 0.05 per step toward boost. During a shift UpdateBoost lowers it
      // instead.
      if( shifting == false ) {
        if( turboSource.volume < boost ) {
          turboSource.volume += 0.05f;
        }
      }
    }

    float Percent( float max, float percent ){
      return max / 100 * percent;
    }

    /// <summary>
    /// Returns amount as a whole percent of max, truncated. For example, 15 of 40 gives 37.5, which
    /// becomes 37.
    /// </summary>
    float ToPercent( float amount, float max ) {
      return (int)(amount / ( max / 100 ));
    }

    void UpdateBoost() {
      float addValue = 0;
      float maxValue = 0;
      if( Input.GetAxis( "Vertical" ) > 0f ) {
        if( shifting == false ) {
          // Stops at the speed's band. With gearSpeeds {0,40,80,120} and speed 55, the loop ends
          // at i=1 with addValue 40 and maxValue 15. ToPercent then gives 37, and with boostScale
          // 0.014 the target is 1.518.
          for( int i = 0; i < gearSpeeds.Length - 1; i++ ) {
            addValue = gearSpeeds[i + 1] - gearSpeeds[i];
            maxValue = speed - gearSpeeds[i];

            // The index gear+1 stays in range because gear equals i, which is below Length-1.
            if( gear == i && speed >= gearSpeeds[gear + 1] ) {
              shifting = true;
            }

            if( speed < gearSpeeds[i + 1] ) {
              break;
            }
          }
          // Boost moves 10% of the way to the target on each step. Past the last threshold the
          // loop ends without breaking, and the percent can pass 100. For example, speed 150 in
          // the 80-120 band gives 175%, so the cap applies.
          boost = Mathf.Lerp(boost, 1 + ( boostScale * ToPercent( maxValue, addValue ) ), 0.1f);
          if( boost > maxBoost ) {
            boost = maxBoost;
          }
          shiftTimer = 0f;
        }
      }
      else {
        // Off throttle, boost decays toward 1 and gear is resynced to the current speed band.
        boost = Mathf.Lerp(boost, 1, 0.05f);
        for( int i = 0; i < gearSpeeds.Length - 1; i++ ) {
          gear = i;
          if( speed < gearSpeeds[i + 1] ) {
            break;
          }
        }
      }

      // During a shift, turbo volume falls to about 0.2 and boost eases toward 1. After 0.5 s the
      // gear advances. shiftTimer is reset only on throttle when no shift is running.
      if( shifting == true ) {

        if( turboSource.volume > 0.2 ) {
          turboSource.volume -= 0.05f;
        }
        boost = Mathf.Lerp(boost, 1, 0.01f);
        shiftTimer += Time.deltaTime;

        if( shiftTimer > 0.5 ) {
          shifting = false;
          gear += 1;
        }
      }

      if( boost < 1 ) {
        boost = 1;
      }

      // For example, at 50 km/h with boostScale 0.014 the pitch is 1+0.014*50 = 1.7.
      enginePitch = 1 + ( boostScale * ToPercent( speed, 100 ) );
    }
  }

}
