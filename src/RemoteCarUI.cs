using UnityEngine;

/// <summary>
/// The name tag of another player's car; pressing it selects that player.
/// </summary>
public class RemoteCarUI : MonoBehaviour
{
    public GuiEventForwarder remoteCarEvent;
    public UILabel nameLabel;

    private NetEntity netEntity;

    void Update()
    {
        // The tag goes with its car.
        if (!netEntity)
        {
            Destroy(gameObject);
        }
    }

    public NetEntity getNetEntityReference()
    {
        return netEntity;
    }

    public void setNetEntityReference(NetEntity entity)
    {
        netEntity = entity;
        entity.setRemoteCarUI(this);
        nameLabel.text = entity.getOwner().name;
    }
}
