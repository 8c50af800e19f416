// Stand-in for NGUI, the UI library: widgets keep their text, colour and size; tweens run over
// their duration in unscaled time and then call their finished callbacks. Nothing is drawn.
// UICamera.currentTouch is the touch that the host delivers with the OnPress/OnDrag messages.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;
    public int width = 100;
    public float alpha { get { return color.a; } set { color.a = value; } }
}

public class UISprite : UIWidget { }

public class UILabel : UIWidget
{
    public string text = string.Empty;
}

public class EventDelegate
{
    public delegate void Callback();
}

public abstract class UITweener : MonoBehaviour
{
    public float duration = 1f;
    float tweenFactor;
    readonly List<EventDelegate.Callback> onFinished = new List<EventDelegate.Callback>();
    float direction = 1f;

    public void SetOnFinished(EventDelegate.Callback callback)
    {
        onFinished.Clear();
        onFinished.Add(callback);
    }

    public void PlayForward() { Play(true); }
    public void PlayReverse() { Play(false); }
    public void Play(bool forward)
    {
        direction = forward ? 1f : -1f;
        enabled = true;
    }

    public void ResetToBeginning()
    {
        tweenFactor = direction > 0f ? 0f : 1f;
        OnUpdate(tweenFactor);
    }

    void Update()
    {
        tweenFactor = Mathf.Clamp01(tweenFactor + direction * (duration > 0f ? Time.unscaledDeltaTime / duration : 1f));
        OnUpdate(tweenFactor);
        if ((direction > 0f && tweenFactor >= 1f) || (direction < 0f && tweenFactor <= 0f))
        {
            enabled = false;
            foreach (EventDelegate.Callback callback in onFinished.ToArray()) callback();
        }
    }

    protected abstract void OnUpdate(float factor);
}

public class TweenTransform : UITweener
{
    public Transform from;
    public Transform to;

    protected override void OnUpdate(float factor)
    {
        if (from == null || to == null) return;
        transform.position = Vector3.Lerp(from.position, to.position, factor);
        transform.localScale = Vector3.Lerp(from.localScale, to.localScale, factor);
    }
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    protected override void OnUpdate(float factor)
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null) widget.alpha = Mathf.Lerp(from, to, factor);
    }
}

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 pos;
    }

    public static MouseOrTouch currentTouch = new MouseOrTouch();
}

public static class NGUIMath
{
    // Screen pixels are the UI root's units here, so a touch is read in relativeTo's local frame.
    public static Vector2 ScreenToPixels(Vector2 pos, Transform relativeTo)
    {
        return relativeTo.InverseTransformPoint(pos);
    }
}

public static class NGUITools
{
    public static Vector2 screenSize { get { return new Vector2(1280f, 720f); } }

    public static int RandomRange(int min, int max)
    {
        return min >= max ? min : Random.Range(min, max + 1);
    }
}
