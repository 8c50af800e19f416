/*
 * Chase camera that stays Distance behind the target along a damped yaw. Its height is eased
 * toward the target height and then kept inside a fixed band above the target. It runs in
 * LateUpdate, after the target has moved this frame.
 */
using UnityEngine;

public class CarCamera : MonoBehaviour 
{
    public Transform Target;
    public float Distance;
    public float Height;

    public float HeightDamping = 2.0f;
    public float RotationDamping = 3.0f;

    public float MinHeightDistance = 1.14f;
    public float MaxHeightDistance = 1.34f;

    private float mtMaxXPos;

    void LateUpdate () 
    {
        if (null == Target) 
            return;

        if (Target.position.x > mtMaxXPos) {
            mtMaxXPos = Target.position.x;
        }
        Vector3 targetPos = Target.position;        
        float targetRotationAngleY = Target.eulerAngles.y;
        float targetHeight = targetPos.y + Height;

        // 当前旋转角度
        float currentRotationAngleY = transform.eulerAngles.y;
        float currentHeight = transform.position.y;

        // With RotationDamping 3 and a 0.016 s frame, the camera moves about 4.8% of the remaining
        // angle each frame; LerpAngle takes the shorter way around 360.
        currentRotationAngleY = Mathf.LerpAngle(
            currentRotationAngleY, 
            targetRotationAngleY, 
            RotationDamping * Time.deltaTime);

        // 插值当前相机高度为目标高度
        currentHeight = Mathf.Lerp(
            currentHeight, 
            targetHeight, 
            HeightDamping * Time.deltaTime);

        //限制高度范围
        float heightDistance = currentHeight - Target.position.y;
        // The clamp runs after the easing and overrides it. If the target is at y 0 and the eased
        // height is 2.0, the gap of 2.0 exceeds 1.34, so the height becomes 1.34.
        if (heightDistance < MinHeightDistance)
        {
            currentHeight = Target.position.y + MinHeightDistance;
        }
        else if (heightDistance > MaxHeightDistance)
        {
            currentHeight = Target.position.y + MaxHeightDistance;
        }

        // 沿x与z平面上圆
        Quaternion currentRotation = Quaternion.Euler(0f, currentRotationAngleY, 0f);        

        Vector3 position = targetPos;
        // Only the damped yaw decides where the camera sits; pitch and roll of the target are
        // ignored here.
        position -= currentRotation * Vector3.forward * Distance;
        position.y = currentHeight;

        transform.position = position;

        // The camera copies the target's full rotation without damping, so the view direction can
        // differ from the damped placement yaw.
        transform.rotation = Target.rotation;
    }
}
