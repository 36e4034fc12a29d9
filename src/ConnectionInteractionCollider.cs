using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Lets a physics hit on this collider find its ConnectionPointBody through body.
/// </summary>
public class ConnectionInteractionCollider : MonoBehaviour
{
    public ConnectionPointBody body;
    private void Awake() { }

    public ConnectionPointBody GetConnectionPoint()
    {
        return body;
    }
}
