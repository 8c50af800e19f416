/*
 * Splits one NGUI touch area into left and right steering, choosing whichever sprite the touch
 * lands nearer to. Each property setter stores the pressed state and tints its sprite to match, so
 * state and color change together.
 */
using UnityEngine;

public class SteerButtons : MonoBehaviour
{
	private bool  rightPressed = false;
	private bool  leftPressed = false;

    public UISprite rightSprite;
    public UISprite leftSprite;
	public Color normalColor;
	public Color pressedColor;


	void Start()
    {
		rightSprite.color = normalColor;
		leftSprite.color = normalColor;
    }
    void OnPress( bool isDown )
    {
        if( isDown )
        {
	    	// The touch is converted into this transform's pixel space and compared with each
	    	// sprite's local position.
	    	Vector2 touchPos = NGUIMath.ScreenToPixels( UICamera.currentTouch.pos, transform );
	    	float rightDisance = Vector2.Distance( touchPos, new Vector2( rightSprite.transform.localPosition.x, rightSprite.transform.localPosition.y ) );
			float leftDisance = Vector2.Distance( touchPos, new Vector2( leftSprite.transform.localPosition.x, leftSprite.transform.localPosition.y ) );
			// When the two distances are equal, neither branch runs and the previous state stays.
			if( rightDisance < leftDisance ) {
				IsRightPressed = true;
				IsLeftPressed = false;
			}
			else if( rightDisance > leftDisance ) {
				IsRightPressed = false;
				IsLeftPressed = true;
			}
		}
		else {
		    IsRightPressed = false;
		    IsLeftPressed = false;
		}
	}

	/// <summary>
	/// Clears both sides, as lifting the touch does, for callers outside the press events.
	/// </summary>
	public void Release()
    {
        IsRightPressed = false;
		IsLeftPressed = false;
	}

    public bool IsRightPressed {
	    set {
		    rightPressed = value;
			if( value ) {
				rightSprite.color = pressedColor;
			}
			else {
				rightSprite.color = normalColor;
			}
		}
		get {
			return rightPressed;
		}
	}

	public bool IsLeftPressed {
	    set {
		    leftPressed = value;
			if( value ) {
				leftSprite.color = pressedColor;
			}
			else {
				leftSprite.color = normalColor;
			}
		}
		get {
			return leftPressed;
		}
	}
}
