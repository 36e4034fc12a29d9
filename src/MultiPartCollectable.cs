/*
 * Shows and collects the separate parts of a multi-part prop. resetVisualisation rebuilds every
 * part from the stored collected flags, and updateVisualisation hides parts as they become
 * collected. CollectPart queues one input action per part index, once the part reports no error.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;


/// <summary>
/// Multi-Part props will be broken down into separate parts. The broken down parts are part of the prefab.
/// The binary stores a list of bools for which of the respective parts have been collected.
/// </summary>
public class MultiPartCollectable : PropBehaviour
{
    
    public MultiPartCollectable(PropPrototypeId id) : base(id)
    {
    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        
        // All parts are activated and initialised before the collected ones are hidden, so each
        // part is initialised whatever its earlier state.
        foreach (var part in parts.OfType<CollectablePart>())
        {
            part.gameObject.SetActive(true);
        }
        
        foreach (var part in parts.OfType<CollectablePart>())
        {
            part.Init();
        }
        
        unsafe
        {
            foreach (var part in parts.OfType<CollectablePart>())
            {
                part.gameObject.SetActive(!propHandle.p->data.multiPart.getCollected(part.partIndex));
            }
        }
    }

    public string CanCollectPart(CollectablePart part)
    {
        return part.ErrorMessage();
    }

    public void CollectPart(CollectablePart part)
    {
        if (CanCollectPart(part)=="")
        {
            // One collected part can stand for several indexes, and each is sent as its own
            // action.
            List<int> parts = part.GetCollectedIndexes();
            Debug.Log("Collecting parts " + string.Join<int>(",", parts));
            foreach (var p in parts)
            {
                PiperMain.p.game.inputActionManager.add(new CollectPartData()
                {
                    prop = new PropNetworkIdentifier(this), 
                    partIndex = p,
                });
            }
        }
    }
    
    public override void updateVisualisation()
    {
        base.updateVisualisation();
        foreach (var part in parts.OfType<CollectablePart>())
        {
            unsafe
            {
                // This only hides parts; showing them again is left to resetVisualisation.
                if (part.gameObject.activeSelf && propHandle.p->data.multiPart.getCollected(part.partIndex))
                {
                    part.gameObject.SetActive(false);
                }
            }
        }
    }
}
