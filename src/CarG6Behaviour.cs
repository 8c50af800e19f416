/*
 * Drives a car's brake and headlight effects each frame. UpdateLight first sets the brake material
 * intensity and the flare brightness and color from the brake and throttle input.
 * UpdateLightByDistance then divides each flare's brightness by the squared distance to a viewer.
 * Because of that division, the reset in UpdateLight must run first every frame, or the brightness
 * would keep shrinking frame after frame. It needs a RoarCar on the same object.
 */
using UnityEngine;

public class CarG6Behaviour : MonoBehaviour {
    public LensFlare flare;
    public LensFlare flare_addition;

    public LensFlare flare_addition_light;
    public LensFlare flare_additions;

    public Renderer car;
    public int matIndex;
    public float lightScale = 15.0f;
    public float forwardScale = 1.0f;
    private Material mat;
    public GameObject selectTarget;
    private RoarCar mRoarCar;

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start ()
	{
        // UpdateLight reads brake and throttle input from this component every frame.
        mRoarCar = GetComponent<RoarCar>();
        // 获得初始默认使用中材质
		mat = car.materials[matIndex];
	}

	/// <summary>
	/// Lates the update.
	/// </summary>
	void LateUpdate ()
	{
        UpdateLight();
        UpdateLightByDistance();
	}


	/// <summary>
	/// Chooses a viewer: selectTarget if set, otherwise CarShow's follow camera in Story mode,
	/// otherwise the playing camera. With no viewer it leaves the brightness unchanged.
	/// </summary>
	private void UpdateLightByDistance() {
        GameObject target = selectTarget;
        if (null == target) {
            if (GameManager.GameMode == GameManager.eGameSubMode.Story) {
                target = CarShow.GetInstance().mMehaniczeskiKomeraSled.gameObject;
            }
            else {
                if (null != GameManager.Instance && null != GameManager.Instance.PlayingCamera) {
                    target = GameManager.Instance.PlayingCamera.gameObject;
                }
            }
        }

		if (null == target)
			return;
		
		Vector3 relativePos = target.transform.position - transform.position;
		// Uses the squared distance, so brightness falls off as 1/d²: lightScale 15 at 3 units
		// gives 15 / 9 ≈ 1.67.
		float distance = relativePos.sqrMagnitude;
								
		if(null != flare) {
			flare.brightness /= distance;
		}
		if(null != flare_addition) {
			flare_addition.brightness /= distance;
		}
		
		if(null != flare_addition_light) {
			flare_addition_light.brightness /= distance;
		}
		if(null != flare_additions) {
			flare_additions.brightness /= distance;
		}
	}

	private void UpdateLight() {
		if (null != mat) {
			// The brake material glows at intensity 3 only while brake input is positive.
			if (mRoarCar.GetBrakeInput () > 0.0f) {
				mat.SetFloat ("_Intensity", 3.0f);
			} else {
				mat.SetFloat ("_Intensity", 0.0f);
			}
		}
		
		if(null != flare_addition_light) {
			// These two flares always start each frame at lightScale, whatever the input.
			flare_addition_light.brightness = lightScale;
		}
		
		if(null != flare_additions) {
			flare_additions.brightness = lightScale;
		}
		
		if(null != flare) {
			if(mRoarCar.GetBrakeInput () > 0) {
				flare.brightness = lightScale;
			}else {
				flare.brightness = forwardScale;
			}
		}
		
		if(null != flare_addition) {
			if(mRoarCar.GetBrakeInput () > 0) {
				flare_addition.brightness = lightScale;
			}else {
				flare_addition.brightness = forwardScale;
			}

            // A negative throttle input turns this flare white; zero or positive input keeps it
            // red.
            if (mRoarCar.GetThrottleInput() < 0)
            {
                flare_addition.color = Color.white;
            }
            else
            {
                flare_addition.color = Color.red;
            }
		}
	}
}
