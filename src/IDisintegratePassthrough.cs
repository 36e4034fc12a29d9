/*
 * Forwards every IDisintegrate call to the IDisintegrate component on target, looking it up again
 * on each call, so this object answers for the target; GetGameObject therefore reports the
 * target's object, not this one.
 */
using UnityEngine;

public class IDisintegratePassthrough : MonoBehaviour, IDisintegrate {
    public GameObject target;

    void Awake() {
    }

    public void Disintegrate(InteractionMode interactionMode) {
        target.GetComponent<IDisintegrate>().Disintegrate(interactionMode);
    }

    public bool CanBeDisintegrated(InteractionMode interactionMode) {
        return target.GetComponent<IDisintegrate>().CanBeDisintegrated(interactionMode);
    }

    public InventoryItemPrototypeId GetCost(InteractionMode interactionMode) {
        return target.GetComponent<IDisintegrate>().GetCost(interactionMode);
    }

    public GameObject GetGameObject() {
        return target.GetComponent<IDisintegrate>().GetGameObject();
    }
}
