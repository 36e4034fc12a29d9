/*
 * Activates one randomly chosen child and deactivates all the others; Random.Range with int
 * arguments excludes its upper bound, so every child index can be picked.
 */
using UnityEngine;

public class RandomDecoration : MonoBehaviour
{
    public void MakeRandomSelection()
    {
        int childCount = transform.childCount;
        int idx = UnityEngine.Random.Range(0, childCount);
        for (int i = 0; i < childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(i == idx);
        }
    }
}
