using UnityEngine;

// Shows one of its steps (0 = empty, 1 = partial, 2 = full): only stepObjects[step] is active.
public class BaseStep : MonoBehaviour
{
    public GameObject[] stepObjects = { };

    public void Init()
    {
        SetState(0);
    }

    public void SetState(int step)
    {
        for (int i = 0; i < stepObjects.Length; i++)
        {
            stepObjects[i].SetActive(i == step);
        }
    }
}
