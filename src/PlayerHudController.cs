/*
 * Caches on Awake the root visual element of the UIDocument on the scene's ScreenUIHolder.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class PlayerHudController : MonoBehaviour
{
    public VisualElement rootVisualElement;

    void Awake()
    {
        var document = FindObjectOfType<ScreenUIHolder>().GetComponent<UIDocument>();
        rootVisualElement = document.rootVisualElement;
    }
}
