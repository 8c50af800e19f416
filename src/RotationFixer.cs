using UnityEngine;

/// <summary>
/// Copies the target's world rotation every frame but never its position.
/// </summary>
public class RotationFixer : MonoBehaviour {

	public Transform target;	// 차량의 transform으로 할당한다.(inspector 창에서)

	// Update 는 한 프레임에 한번씩 호출 됨.
	void Update ()
    {
		if ( null != target )
        {
			transform.eulerAngles = target.eulerAngles;
		}
	}
}
