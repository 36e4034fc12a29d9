/*
 * Scene component for one node of a prop. setup records the owner and the node's index, then hands
 * itself to each ConnectionPointBody below it. getNode finds the Node through the owner's prop
 * handle.
 */
using System.Collections.Generic;
using UnityEngine;

public class NodeBody : MonoBehaviour
{
    [HideInInspector]
    public PropBehaviour owner;

    [HideInInspector]
    public int indexInOwner;

    private List<ConnectionPointBody> _myConnectionPointBodies;
    // lazy: prototypes read it from an instance under an inactive parent, where Awake does not run
    public List<ConnectionPointBody> myConnectionPointBodies => _myConnectionPointBodies ??= gameObject.getComponentsInChildrenFixedOrderIncludingDisabled<ConnectionPointBody>();

    public void setup(PropBehaviour owner, int indexInOwner)
    {
        this.owner = owner;
        this.indexInOwner = indexInOwner;
        // Index i follows the fixed child order, which includes disabled children.
        for (int i = 0; i < myConnectionPointBodies.Count; i++)
        {
            myConnectionPointBodies[i].setup(this, i);
        }
    }

    public unsafe Node* getNode()
    {
        return owner.propHandle.p->getNode(indexInOwner).p;
    }
}
