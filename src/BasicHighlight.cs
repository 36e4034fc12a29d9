/*
 * Highlights by activating or deactivating an assigned object, and hands its own GameObject to
 * callers of the highlight interface.
 */
using UnityEngine;

public class BasicHighlight : MonoBehaviour, IGetHighlighted
{
    public GameObject highlightObject;

    public void HighlightOn()
    {
        highlightObject.SetActive(true);
    }

    public void HighlightOff()
    {
        highlightObject.SetActive(false);
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}
