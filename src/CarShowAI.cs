/*
 * Drives the playing car toward random waypoints for a showcase. Each frame it accelerates. It
 * steers toward the current waypoint when the waypoint is more than 20 degrees off the car's
 * heading. When the car comes within 7 units, it picks a new waypoint and runs a timed left turn.
 */
using UnityEngine;

public class CarShowAI : MonoBehaviour 
{
    private const float WAYPOINT_DIS = 7f;

    public Transform[] nextWayPoints;
    public GameObject modelFX;
    private Vector3 targetWay;

    enum STATE
    {
        NORMAL = 0,
        LEFT,
        RIGHT
    }

    private STATE curState = STATE.NORMAL;
    private float starttime;

	void Start ()
    {
        modelFX.gameObject.SetActive(false);
        // Random.Range with ints excludes the upper bound, so every waypoint can be picked; the
        // array must not be empty.
        targetWay = nextWayPoints[Random.Range(0, nextWayPoints.Length)].position;
	}
	
	void Update () 
    {
        RoarCar car = GameManager.Instance.PlayingCar;

        if (null == car)
            return;
        
        float waypointDis = Vector3.Distance(car.transform.position, targetWay);
        // Picking a new waypoint also starts a turn: steer left for 2 seconds, hold without
        // steering until 4 seconds, then return to waypoint steering.
        if (waypointDis < WAYPOINT_DIS) 
        {
            targetWay = nextWayPoints[Random.Range(0, nextWayPoints.Length)].position;
            curState = STATE.LEFT;

            starttime = Time.time;
        }

        float dt = Time.time - starttime;
        if (curState == STATE.LEFT)
        {
            if (dt < 2) 
            {
                car.SteerLeft();
            }
            else if (dt > 4) 
            {
                curState = STATE.NORMAL;
            }
        }
        else if (curState == STATE.RIGHT)
        {
            if (dt < 2)
            {
                car.SteerRight();
            }
            else if (dt > 4)
            {
                curState = STATE.NORMAL;
            }
        }
        else if (curState == STATE.NORMAL) 
        {
            Vector3 toTarget = targetWay - car.transform.position;
            float angle = Vector3.Angle(toTarget, car.transform.forward);
            // The sign of the cross product's y part gives the side of the turn: a positive y with
            // a 30 degree gap gives +30, which steers left.
            Vector3 cross = Vector3.Cross(toTarget, car.transform.forward);
            float sign = Mathf.Sign(cross.y);
            angle *= sign;
            
            // Within ±20 degrees no steering is applied, so the car does not wobble on a nearly
            // straight path.
            if (angle < -20)
            {
                car.SteerRight();
            }
            else if (angle > 20)
            {
                car.SteerLeft();
            }
        }

        // Acceleration is applied every frame in every state, including during the timed turns.
        car.SpeedUp();
	}
}
