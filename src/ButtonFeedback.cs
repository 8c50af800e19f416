/*
 * Darkens the sprite while it is pressed and restores the color it had at Start when released.
 */
using UnityEngine;

public class ButtonFeedback : MonoBehaviour
{
    private UISprite mBtn;
    private Color mColor;
	
	void Start () 
	{
        mBtn = GetComponent<UISprite>();
        mColor = mBtn.color;
	}

    void OnPress(bool pressed)
    {
        if (null != mBtn) 
        {
            if (pressed)
            {
                // Subtracts 0.3 from each color channel but keeps alpha, so white (1,1,1,1)
                // becomes (0.7,0.7,0.7,1).
                mBtn.color = mColor - new Color(0.3f, 0.3f, 0.3f, 0f);
            }
            else
            {
                mBtn.color = mColor;
            }
        }		
    }
}
