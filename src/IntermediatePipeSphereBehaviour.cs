/*
 * Shows an open pipe end on an intermediate pipe sphere. Every sixth tick it checks whether all
 * connection points resolve to a partner. If they do, the sphere and ring are hidden; otherwise
 * they are shown, and the ring is aimed at the connected neighbour and tinted by its fluid.
 * resetVisualisation sizes the collider and ring from the pipe radius.
 */
using UnityEngine;

public class IntermediatePipeSphereBehaviour : PropBehaviour
{
    [SerializeField] GameObject sphereMesh;
    [SerializeField] GameObject ringMesh;

    private MaterialPropertyBlock contentsBlock;

    public IntermediatePipeSphereBehaviour() : base(PropPrototypeId.IntermediatePipeSphere)
    {
    }

    unsafe public Node* getNode()
    {
        return propHandle.p->getNode(0).p;
    }

    private void Awake()
    {
        contentsBlock = new MaterialPropertyBlock();
    }

    public override void Update()
    {
        ulong updateRateInTicks = 6;
        // Work happens only in frames whose current tick matches the instance ID modulo 6.
        if ((ulong)gameObject.GetInstanceID() % updateRateInTicks != PiperMain.p.game.world.data.currentTick % updateRateInTicks)
        {
            return;
        }
        unsafe
        {
            Node* node = getNode();
            bool connected = true;
            for (int i = 0; i < node->connectionPointCount; i++)
            {
                ConnectionPointHandle cpid = node->getConnectionPoint(i);
                ConnectionPoint* cp = PiperMain.p.game.world.get(cpid);
                // One point whose partner cannot be resolved marks the sphere as not fully
                // connected.
                if (PiperMain.p.game.world.tryGet(cp->connectedTo) == null)
                {
                    connected = false;
                    break;
                }
            }
            sphereMesh.SetActive(!connected);
            ringMesh.SetActive(!connected);
            if (connected)
            {
                return;
            }

            if (node->getConnectionPoint(0).p->connectedTo != null)
            {
                ringMesh.transform.LookAt(node->getConnectionPoint(0).p->connectedTo.p->getPosition(PiperMain.p.game.world));
            }
            // When both points have partners, this second LookAt runs last and decides the ring's
            // direction.
            if (node->getConnectionPoint(1).p->connectedTo != null)
            {
                ringMesh.transform.LookAt(node->getConnectionPoint(1).p->connectedTo.p->getPosition(PiperMain.p.game.world));
            }

            SetMaterial();
        }
    }

    unsafe public void SetMaterial()
    {
        // Point 1 overrides point 0 when both are connected; with neither connected, nothing is
        // tinted.
        ConnectionPoint* cp = null;
        if (propHandle.p->getNode(0).p->getConnectionPoint(0).p->connectedTo != null)
        {
            cp = propHandle.p->getNode(0).p->getConnectionPoint(0).p;
        }
        if (propHandle.p->getNode(0).p->getConnectionPoint(1).p->connectedTo != null)
        {
            cp = propHandle.p->getNode(0).p->getConnectionPoint(1).p;
        }
        if (cp == null)
        {
            return;
        }

        FluidPrototypeId itemType = cp->currentItemType;
        Vector4 col = (Vector3)FluidPrototypes.instance[itemType].color;
        // Colour channels are doubled for the emission value and alpha is forced to 1, so a
        // channel of 0.4 becomes 0.8.
        col.x *= 2;
        col.y *= 2;
        col.z *= 2;
        col.w = 1;

        MeshRenderer meshRenderer = ringMesh.GetComponent<MeshRenderer>();

        // Reading the current block first keeps other per-renderer properties while only the
        // emission colour changes.
        meshRenderer.GetPropertyBlock(contentsBlock);

        contentsBlock.SetVector("_EmissionColor", col);

        meshRenderer.SetPropertyBlock(contentsBlock);

    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        unsafe
        {
            Prop* prop = propHandle.p;
            Node* node = PiperMain.p.game.world.get(prop->getNode(0));
            ConnectionPoint* cp = PiperMain.p.game.world.get(node->getConnectionPoint(0));
            //These nodes only have a single cp
            float radius = Constants.pipeTypeRadii[cp->pipeType];
            // A pipe radius of 0.1 gives a collider radius of 0.1 and a ring scale of 0.4.
            GetComponent<SphereCollider>().radius = radius;
            ringMesh.transform.localScale = new Vector3(radius, radius, radius) * 4; //Because the sphere mesh has a diameter of 0.25
        }
    }
}
