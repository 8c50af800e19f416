using UnityEngine;

/// <summary>
/// The on-screen gas, brake and drift buttons; each is held while it is pressed.
/// </summary>
public class Pedals : MonoBehaviour
{
    public GuiEventForwarder gasButton;
    public GuiEventForwarder brakeButton;
    public GuiEventForwarder driftButton;

    private bool gasHeld;
    private bool brakeHeld;
    private bool driftHeld;

    void Start()
    {
        gasButton._OnPressing += pressed => gasHeld = pressed;
        brakeButton._OnPressing += pressed => brakeHeld = pressed;
        driftButton._OnPressing += pressed => driftHeld = pressed;
    }

    public bool gas()
    {
        return gasHeld;
    }

    public bool brake()
    {
        return brakeHeld;
    }

    public bool drifting()
    {
        return driftHeld;
    }
}
