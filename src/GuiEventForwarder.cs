/*
 * Passes each press on this GameObject to _OnPressing subscribers, and records the object in the
 * shared static s_pressedGo.
 */
using UnityEngine;
using System;

public class GuiEventForwarder : MonoBehaviour
{
    public static GameObject s_pressedGo;

    public event Action<bool> _OnPressing;

    void OnPress(bool pressed)
    {
        s_pressedGo = gameObject;

        // Post event...
        if (_OnPressing != null)
        {
            _OnPressing(pressed);
        }
    }
}
