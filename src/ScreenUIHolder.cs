using UnityEngine;

// Marks the object whose UIDocument holds the screen-space UI (PlayerHudController finds it).
public class ScreenUIHolder : MonoBehaviour
{
}
