/*
 * Cycles a show camera through a list of camera setups, each held for its duration. The list is
 * the playing car's own setups followed by this object's showList, and it is rebuilt whenever the
 * playing car changes. Each switch turns on either the follow script (Follow), the FOV script
 * (FixedFov), or neither (Fixed), and Fixed modes attach the camera to a mount. After a switch the
 * next index is picked at random, and 1.7 seconds later the new entry's damping values are
 * applied. A static instance set in Awake lets other scripts reach the follow camera.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CarGame;

namespace CarGame {
	
	/// <summary>
	/// One step of the camera show: how the camera is driven, where it attaches or what it follows,
	/// and how long it stays.
	/// </summary>
	[System.Serializable]
	public class ShowCameraData {
		
		public enum CameraMode {
			
			Follow,
			
			Fixed,
			
			FixedFov
		}
		
		public ShowCameraData.CameraMode cameraMode;
		
		public GameObject followTarget;
		
		public float distance;
		
		public float height;
		
		public Transform cameraMount;
		
		/// <summary>
		/// Seconds this entry stays active before CarShow switches to another entry.
		/// </summary>
		public float duration = 9.0f;
		
		public float heightDamping = 4.0f;
		
		public float rotationDamping = 2.0f;
	}
}

public class CarShow : MonoBehaviour 
{
    public SmoothFollowCS mMehaniczeskiKomeraSled;
	
	public ShowCameraData[] showList;

    private int mtShowIndex;
    private float mtStartTime;

    private ShowCameraData mtShowState;
    private CamFollowFov cameraFollowfov;

    private RoarCar mRoarCar;

    private static CarShow mInstance;
    public static CarShow GetInstance() 
    {
        return mInstance;
    }
    private void SetInstance(CarShow instance) 
    {
        mInstance = instance;
    }

    void Awake()
    {
        // Set in Awake so other scripts' Start and Update calls can already reach this instance.
        SetInstance(this);
    }

	void Start ()
    {
        cameraFollowfov = mMehaniczeskiKomeraSled.GetComponent<CamFollowFov>();

        // Start builds the list and shows entry 0 before any Update runs, so mtShowState is set by
        // the time Update reads its duration.
        UpdateShowList();

        ShowNextCamera();

	}

    void Update()
    {
        // Starts as null, so the first Update with a playing car rebuilds the list to include that
        // car's cameras.
        if (mRoarCar != GameManager.Instance.PlayingCar) 
        {
            mRoarCar = GameManager.Instance.PlayingCar;
            UpdateShowList();
            // A start time of zero makes the duration check below switch as soon as Time.time
            // exceeds the current duration, and index 0 is then shown first.
            mtStartTime = 0f;
            mtShowIndex = 0;
        }

        if (Time.time - mtStartTime > mtShowState.duration)
        {
            ShowNextCamera();
        }      
    }

    private void UpdateShowList() 
    {
        //设置列表
        mtShowList.Clear();

        if (null == mRoarCar)
        {
            // With no playing car only this object's list is used; otherwise the car's setups come
            // first.
            mtShowList.AddRange(this.showList);
        }
        else 
        {
            mtShowList.AddRange(mRoarCar.showCameraList);
            mtShowList.AddRange(this.showList);
        }
    }

    List<ShowCameraData> mtShowList = new List<ShowCameraData>(); 

	private void ShowNextCamera () 
    {        
		ShowCameraData lastShowState = mtShowState;        
        // Applies the index chosen on the previous switch; the next index is picked randomly at
        // the end of this method.
        mtShowState = mtShowList[mtShowIndex];

        // Follow enables only the follow script and FixedFov enables only the FOV script; Fixed
        // leaves both off, so the camera simply rides its mount.
        mMehaniczeskiKomeraSled.enabled = mtShowState.cameraMode == ShowCameraData.CameraMode.Follow;
        cameraFollowfov.enabled = mtShowState.cameraMode == ShowCameraData.CameraMode.FixedFov;

		if(mtShowState.cameraMode == ShowCameraData.CameraMode.Follow) {
            // The camera is detached so the follow script moves it in world space.
            mMehaniczeskiKomeraSled.transform.parent = null;
            mMehaniczeskiKomeraSled.target = mtShowState.followTarget.transform;
            mMehaniczeskiKomeraSled.distance = mtShowState.distance;
            mMehaniczeskiKomeraSled.height = mtShowState.height;
			// When going from one follow shot to another, the damping is set to 1 for a softer
			// move; TimeDelay later restores the entry's own values.
			if(null != lastShowState && lastShowState.cameraMode == ShowCameraData.CameraMode.Follow)
			{
                mMehaniczeskiKomeraSled.heightDamping = 1f;
                mMehaniczeskiKomeraSled.rotationDamping = 1f;
			}
		} else if(mtShowState.cameraMode == ShowCameraData.CameraMode.Fixed || mtShowState.cameraMode == ShowCameraData.CameraMode.FixedFov) {
            // Fixed modes place the camera exactly on the mount, at zero local position and
            // rotation.
            mMehaniczeskiKomeraSled.transform.parent = mtShowState.cameraMount;
            mMehaniczeskiKomeraSled.transform.localPosition = Vector3.zero;
            mMehaniczeskiKomeraSled.transform.localEulerAngles = Vector3.zero;
		}

        if (null != mRoarCar) 
        {
            // Reports true only for Fixed mode with a mount that holds a Camera other than the
            // show camera itself.
            bool hasMainCamera = null != mtShowState.cameraMount && mtShowState.cameraMode == ShowCameraData.CameraMode.Fixed;
            if (hasMainCamera) 
            {
                Camera cam = mtShowState.cameraMount.GetComponentInChildren<Camera>();
                hasMainCamera = null != cam && cam.gameObject != mMehaniczeskiKomeraSled.gameObject;
            }
            mRoarCar.ShowObserverCamera(hasMainCamera);
        }

        // Random.Range with ints excludes the upper bound, so any entry can follow, including the
        // current one.
        mtShowIndex = Random.Range(0, mtShowList.Count);
        mtStartTime = Time.time;

        StartCoroutine(TimeDelay());       
	}

    IEnumerator TimeDelay()
    {
        yield return new WaitForSeconds(1.7f);

        // Uses whichever entry is current after the 1.7 second wait.
        mMehaniczeskiKomeraSled.heightDamping = mtShowState.heightDamping;
        mMehaniczeskiKomeraSled.rotationDamping = mtShowState.rotationDamping;

    }
}
