/*
 * Turns a touch dragged around a wheel into an angle clamped to plus or minus maxAngle, and
 * rotates the wheel object by that angle on every Update. Value exposes the same angle scaled to
 * the range -1 to 1.
 */
using UnityEngine;

public class SteeringWheel : MonoBehaviour {
    public GameObject wheel;
	public float maxAngle = 540;
    private float startAngle = 0;
    private Vector2 touchPos;
    private float lastDelta = 0;
    private bool hasLastDelta = false;
	private float angle;
	private bool pressed = false;

	void Start() {
		

	}

	void Update() {
		wheel.transform.localEulerAngles = new Vector3( 0, 0, -Angle);
	}

	public float Value {
		set {
			// Lerp clamps its factor to 0..1, so with maxAngle 540 a value of 0.5 gives 270, and
			// -2 gives -540.
			float d = Mathf.Lerp(0, maxAngle, Mathf.Abs(value));
			Angle = d * Mathf.Sign(value);
		}
		get {
			float n = Mathf.Abs(Angle) / maxAngle;
			return n * Mathf.Sign(Angle);
		}
	}

	public float Angle {
		set {
			angle = value;
			angle = Mathf.Clamp(angle, -maxAngle, maxAngle);
		}
		get {
			return angle;
		}
	}

	public bool IsPressed {
		private set {
			pressed = value;
		}
		get {
			return pressed;
		}
	}

	private void OnPress( bool isDown ) {
	    if( isDown ) {
		    Vector2 touchPos = NGUIMath.ScreenToPixels( UICamera.currentTouch.pos, transform );
		    // This is the touch's angle around this transform's origin. The angle at press time is
		    // the reference for later drags.
		    float theta = Mathf.Atan2( touchPos.y, touchPos.x );
		    startAngle = Mathf.Rad2Deg * theta;
		    hasLastDelta = false;

		}
		IsPressed = isDown;
	}

	private void OnDrag( Vector2 pos ) {
		touchPos = NGUIMath.ScreenToPixels( UICamera.currentTouch.pos, transform );
	    float theta = Mathf.Atan2( touchPos.y, touchPos.x );
	    float degrees = Mathf.Rad2Deg * theta;

		float deltaAngle = degrees - startAngle;
		// The drag angle is shifted into the range 0 to 360.
		if( deltaAngle < 0.0f ) {
		    deltaAngle += 360.0f;
		}

		if( hasLastDelta ) {
			float d = lastDelta - deltaAngle;
			// Successive changes are added to Angle. A jump of 180 degrees or more, such as
			// crossing the 0/360 wrap, is ignored. For example, a last delta of 10 and a new one
			// of 30 give d = -20, which Update draws negated.
			if( Mathf.Abs( d ) < 180.0f ) {
				Angle = Angle + d;
			}
		}

		lastDelta = deltaAngle;
		hasLastDelta = true;
    }
}
