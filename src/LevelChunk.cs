/*
 * On Awake, removes this object's Collider and then this component, leaving the GameObject in
 * place.
 */
using UnityEngine;

public class LevelChunk : MonoBehaviour {
    void Awake() {
        Destroy(GetComponent<Collider>());
        Destroy(this);
    }
}
