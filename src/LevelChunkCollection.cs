/*
 * Empty component with no fields or methods; it only tags its GameObject.
 */
using UnityEngine;

public class LevelChunkCollection : MonoBehaviour {
}
