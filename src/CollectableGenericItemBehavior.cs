/*
 * Picks the visible model for a generic collectable once, by finding the child whose name equals
 * the given item id's text.
 */
using UnityEngine;

public unsafe class CollectableGenericItemBehavior : CollectableItemBehavior
{
    public bool visSet = false;

    public CollectableGenericItemBehavior() : base(PropPrototypeId.CollectableGeneric)
    {
    }

    public override void Update()
    {
        base.Update();

        if (visSet) return;
        var id = propHandle.p->data.collectable.givenItem;

        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).gameObject.name == id.ToString())
            {
                // Hides child 0 and shows the matching child, but if no child matches, the visuals
                // stay unchanged and visSet still stops further searches.
                transform.GetChild(0).gameObject.SetActive(false);
                transform.GetChild(i).gameObject.SetActive(true);
                break;
            }
        }

        visSet = true;
    }
}
