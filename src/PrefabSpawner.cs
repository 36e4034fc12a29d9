/*
 * Rebuilds its children as quantityOfEach copies of every listed prefab after destroying the
 * existing children, so 3 prefabs at 20 each give 60.
 */
using UnityEngine;

public class PrefabSpawner : MonoBehaviour
{
    public GameObject[] prefabs;

    public int quantityOfEach = 20;


    public void Generate()
    {
        for (var i = transform.childCount - 1; i >= 0; i--) Destroy(transform.GetChild(i).gameObject);

        for (var i = 0; i < prefabs.Length; i++)
        {
            var prefab = prefabs[i];
            for (var j = 0; j < quantityOfEach; j++) Instantiate(prefab, transform, true);
        }
    }
}
