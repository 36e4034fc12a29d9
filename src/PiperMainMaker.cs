/*
 * Creates the persistent PiperMain if none exists, runs its pending scene callback, then removes
 * itself.
 */
using UnityEngine;

public class PiperMainMaker : MonoBehaviour
{
    void Awake()
    {
        if (FindFirstObjectByType<PiperMain>() == null)
        {
            new GameObject("PiperMain").AddComponent<PiperMain>().init();
        }
        PiperMain.p.sceneAwake();
        Destroy(gameObject);
    }
}
