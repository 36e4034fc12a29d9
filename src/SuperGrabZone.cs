/*
 * Movable, highlightable zone: highlighting sets the "open" flag on its Animator, its handle comes
 * from the PropBehaviour on it or a parent, and it always reports super access.
 */
using UnityEngine;

public class SuperGrabZone : MonoBehaviour, IAmMovable, IGetHighlighted {
    public void HighlightOn() {
        GetComponent<Animator>().SetBool("open", true);
    }

    public void HighlightOff() {
        GetComponent<Animator>().SetBool("open", false);
    }

    public GameObject GetGameObject() {
        return gameObject;
    }

    public PropHandle GetHandle() {
        return GetComponentInParent<PropBehaviour>().propHandle;
    }

    public bool isSuperAccessable() {
        return true;
    }
}
