/*
 * Aims the camera at the playing car and narrows the field of view as the car gets farther away,
 * resetting it to 60 when disabled.
 */
using UnityEngine;

public class CamFollowFov : MonoBehaviour 
{
    private Camera mCamera;
	
	void Awake ()
	{
        mCamera = GetComponent<Camera>();
	}
	
	void Update () 
	{
        if (null == GameManager.Instance.PlayingCar)
            return;

        Transform target = GameManager.Instance.PlayingCar.transform;
        transform.LookAt(target);
        
        // Recomputes the zoom only on even frames; LookAt still runs every frame.
        if (Time.frameCount % 2 == 0)
        {
            float distance = Vector3.Distance(transform.position, target.position);
            // The field of view is 500 divided by the distance: 10 units gives 50 degrees, 5 units
            // gives 100.
            mCamera.fieldOfView = 1.0f / distance * 500.0f;
        }
	}	

    void OnDisable()
    {
        // CarShow turns this component off when it leaves its FixedFov mode, and this resets the
        // camera to a normal view.
        mCamera.fieldOfView = 60.0f;
    }
}
