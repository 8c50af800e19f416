using UnityEngine;

/// <summary>
/// Chase camera. It trails the target by distance, damps height and yaw separately, and can shake
/// briefly.
/// </summary>
public class SmoothFollowCS : MonoBehaviour
{
    // The target we are following
    public Transform target;
    // The distance in the x-z plane to the target
    public float distance = 10.0f;
    // the height we want the camera to be above the target
    public float height = 5.0f;
    // How much we damp the height and the rotation
    public float heightDamping = 2.0f;
    public float rotationDamping = 3.0f;

    private float maxTargetX;
    private float shakeTime;
    private float shakeAmount = 0.2f;
    private float shakeSpeed = 2.0f;
    private Vector3 shakeOrigin;
    public Transform rotationSource;

    public void Shake()
    {
        // 0.5 drained at shakeSpeed 2 per second gives about 0.25 s of shake.
        shakeTime = 0.5f;
        // Shake jitters around where the camera stood when Shake was called, not around the
        // target.
        shakeOrigin = transform.position;

    }

    void LateUpdate()
    {
        // Early out if we don't have a target
        if (null == target)
        {
            return;
        }
        // Following is skipped while shaking. With deltaTime 0 the shake ends instead of freezing.
        if (shakeTime > 0 && Time.deltaTime > 0)
        {
            transform.position = shakeOrigin + Random.insideUnitSphere * shakeAmount;
            shakeTime -= Time.deltaTime * shakeSpeed;
            return;
        }
        else
        {
            shakeTime = 0f;
        }

        if (target.position.x > maxTargetX)
        {
            maxTargetX = target.position.x;
        }

        // Calculate the current rotation angles
        var targetPos = target.position;
        var wantedRotationAngle = target.eulerAngles.y;
        var wantedHeight = targetPos.y + height;
        // The lerp factor is damping times deltaTime, so 3 at 60 fps closes about 5% of the yaw
        // gap per frame.
        var currentRotationAngle = transform.eulerAngles.y;
        var currentHeight = transform.position.y;

        // Damp the rotation around the y-axis
        currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, rotationDamping * Time.deltaTime);

        // Damp the height
        currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDamping * Time.deltaTime);

        // Convert the angle into a rotation
        var currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);

        // Set the position of the camera on the x-z plane to:
        // distance meters behind the target
        var newPosition = targetPos;
        // The offset uses yaw only, so the target's pitch and roll never move the camera.
        newPosition -= currentRotation * Vector3.forward * distance;

        // Set the height of the camera
        newPosition.y = currentHeight;

        transform.position = newPosition;

        // With a rotationSource the camera copies its orientation instead of looking at the car.
        if (null == rotationSource)
        {
	        transform.LookAt(targetPos);
        }
        else
        {
            transform.rotation = rotationSource.rotation;
        }

    }
}
