/*
 * Scene-side view of a connection point, located through the owning node body and an index into
 * that node. setup must run first because the lookup and the material property block depend on it.
 * On a staggered schedule, Update recolours the fluid material and plays or stops the particles of
 * unconnected points. The static tooltip methods build and refresh a pane from a point handle
 * alone.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class ConnectionPointBody : MonoBehaviour, TooltipProvider
{
    /// <summary>
    /// FormerlySerializedAs keeps values saved under the old names; the methods here read pipe and
    /// connection type from the connection point itself.
    /// </summary>
    [FormerlySerializedAs("pipeType")] public PipeType editorOnly_pipeType;

    [FormerlySerializedAs("connectionPointType")] public ConnectionPointType editorOnly_connectionPointType;

    [FormerlySerializedAs("fluidType")] public FluidPrototypeId editorOnly_fluidType;

    [HideInInspector]
    public NodeBody owner;

    [HideInInspector]
    public int indexInOwner;

    public MeshRenderer fluidRenderer;
    public int fluidMatIndex;
    MaterialPropertyBlock contentsBlock;

    public ParticleSystem inputParticles;
    public ParticleSystem outputParticles;

    //Render designator
    public Transform hologramArrow;
    
    /// <summary>
    /// Resolved fresh through the owner on each call and never cached, so owner and indexInOwner
    /// must already be set.
    /// </summary>
    public unsafe ConnectionPoint* getConnectionPoint()
    {
        return owner.getNode()->getConnectionPoint(indexInOwner).p;
    }

    public unsafe void setup(NodeBody owner, int indexInOwner)
    {
        this.owner = owner;
        this.indexInOwner = indexInOwner;
        // SetMaterial relies on this block, so setup has to come before the first Update.
        contentsBlock = new MaterialPropertyBlock();
        SetArrowVisability(false);
        // Uniform scale is four times the pipe radius; a radius of 0.25 gives scale 1.
        var newScale = Constants.pipeTypeRadii[getConnectionPoint()->pipeType] * 4;
        transform.localScale = new Vector3(newScale, newScale, newScale);
    }

    /// <summary>
    /// Two distinct points can connect only when neither is already connected.
    /// </summary>
    public bool CanConnectTo(ConnectionPointBody other)
    {
        if(other == this) return false;
        return !IsAlreadyConnected() && !other.IsAlreadyConnected();
    }

    public unsafe bool IsAlreadyConnected() => getConnectionPoint()->connectedTo != null;

    public void SetArrowVisability(bool visable)
    {
        if(hologramArrow == null) return;

        hologramArrow.gameObject.SetActive(visable);
    }

    public unsafe void Update()
    {
        const ulong numPhases = 6;

        // Spreads work over six ticks: an object runs only when its instance ID and the current
        // tick leave the same remainder mod 6, so ID 14 runs on ticks 2, 8, 14 and so on.
        if((ulong)gameObject.GetInstanceID() % numPhases != PiperMain.p.game.world.data.currentTick % numPhases) return;

        var cp = getConnectionPoint();
        var isConnected = cp->connectedTo != null;
        // Inputs show their fixed expected item type; other points show what they currently carry.
        var itemType = cp->connectionType == ConnectionPointType.Input ? cp->staticItemType : cp->currentItemType;
        SetMaterial(itemType);

        // Intermediate points and bodies lacking either particle system get only the material
        // update.
        if(cp->connectionType == ConnectionPointType.IntermediateConnection) return;
        if(inputParticles == null || outputParticles == null) return;
        {

        // Unconnected outputs emit only while satisfied and unconnected inputs always emit;
        // connected points stop and clear both systems so no leftover particles stay visible.
        if(!isConnected)
        {
            var isSatisfied = cp->satisfied;
            var pointType = cp->connectionType;

            switch(pointType)
            {
                case ConnectionPointType.Output:
                    if(isSatisfied)
                    {
                        SetParticleColor(cp->staticItemType);
                        outputParticles.Play();
                    }
                    else
                    {
                        outputParticles.Stop();
                    }
                    break;

                case ConnectionPointType.Input:
                    SetParticleColor(cp->staticItemType);
                    inputParticles.Play();
                    break;
            }
        }
        else
        {
            inputParticles.Stop();
            inputParticles.Clear();
            outputParticles.Stop();
            outputParticles.Clear();
        }
        }
    }

    public void SetMaterial(FluidPrototypeId iType)
    {
        if(fluidRenderer == null) return;

        // Emission is the fluid colour doubled with alpha forced to 1, so (0.5, 0.2, 0.1) becomes
        // (1, 0.4, 0.2, 1).
        Vector3 desiredColor = FluidPrototypes.instance[iType].color;
        Vector4 emissionColor = desiredColor;
        emissionColor.x *= 2f;
        emissionColor.y *= 2f;
        emissionColor.z *= 2f;
        emissionColor.w = 1f;

        // Reading the block first keeps other overrides already set on that material slot.
        fluidRenderer.GetPropertyBlock(contentsBlock, fluidMatIndex);
        contentsBlock.SetFloat("_ScrollSpeed", 0);
        contentsBlock.SetVector("_EmissionColor", emissionColor);
        fluidRenderer.SetPropertyBlock(contentsBlock, fluidMatIndex);
    }

    public void SetParticleColor(FluidPrototypeId iType)
    {
        var newMainOut = outputParticles.main;
        // startColor is a value copy, so each edited gradient is written back through its main
        // module.
        var newColorOut = newMainOut.startColor;
        var newMainIn = inputParticles.main;
        var newColorIn = newMainIn.startColor;

        Vector4 partColor = FluidPrototypes.instance[iType].color;
        newColorIn.color = partColor;
        newColorOut.color = partColor;

        newMainOut.startColor = newColorOut;
        newMainIn.startColor = newColorIn;
    }

    /// <summary>
    /// Instance tooltips defer to the static versions through the point's handle.
    /// </summary>
    public unsafe TooltipElement createTooltip() => staticCreateTooltip(getConnectionPoint()->getHandleToSelf());

    public unsafe void updateTooltip(TooltipElement tooltip) => staticUpdateTooltip(getConnectionPoint()->getHandleToSelf(), tooltip);

    /// <summary>
    /// Builds the fixed layout once: a heading row holding an empty named label and a satisfied
    /// status defaulting to Inactive, then the owner prop's name. staticUpdateTooltip later finds
    /// the heading label and the status by these names.
    /// </summary>
    public unsafe static TooltipElement staticCreateTooltip(ConnectionPointHandle pointHandle)
    {
        TooltipElement pane = new TooltipElement();
        var point = pointHandle.p;

        //Heading row
        {
            var headingRow = new VisualElement();
            headingRow.AddToClassList("tooltip-heading-row");

            var heading = new Label { name = "heading" };
            heading.AddToClassList("hudtext-large");
            headingRow.Add(heading);

            var satisfiedElement = new StatusElement { name = "satisfied", status = "Inactive" };
            satisfiedElement.SetCorrectness(false);
            headingRow.Add(satisfiedElement);

            pane.Add(headingRow);
        }

        //Owner row
        {
            // The point's owner is a node, and that node's owner is the prop whose name is shown.
            var owner = point->owner.p;
            var ownerProp = owner->owner.p;
            var ownerLabel = new Label { name = "owner", text = "Owned by " + PropPrototypes.instance[ownerProp->prototypeId].name, };
            ownerLabel.AddToClassList("hudtext");
            pane.Add(ownerLabel);
        }

        return pane;
    }
    
    public unsafe static void staticUpdateTooltip(ConnectionPointHandle pointHandle, TooltipElement tooltip)
    {
        var point = pointHandle.p;
        var world = PiperMain.p.game.world;

        // Satisfaction is computed by PropLogic, not read from the satisfied field that Update
        // uses, and it sets both the status colour and its text.
        var satisfied = PropLogic.outputPointSatisfied(world, point);
        tooltip.Q<StatusElement>("satisfied").SetCorrectness(satisfied);
        tooltip.Q<StatusElement>("satisfied").status = satisfied ? "Active" : "Inactive";

        var owner = point->owner.p;
        var ownerProp = owner->owner.p;
        // End-goal sink points get a fixed heading; other points show the item type and the
        // connection type joined by a space.
        if(ownerProp->prototypeId == PropPrototypeId.EndGoalSink)
        {
            tooltip.Q<Label>("heading").text = $"Omni Input";
        }
        else
        {
            tooltip.Q<Label>("heading").text = $"{point->staticItemType} {point->connectionType}";
        }
    }
}
