/*
 * Live object for SourceMulti props, with two item sockets, an editor-set fluid type defaulting to
 * Spark, and a GetHandle accessor.
 */
using UnityEngine;
using UnityEngine.Serialization;
using static PropLogic;

public class SourceMultiBehaviour : PropBehaviour
{
    public ItemSocket upgrade0, upgrade1;
    [FormerlySerializedAs("fluidType")] public FluidPrototypeId editorOnly_fluidType = FluidPrototypeId.Spark;

    public SourceMultiBehaviour() : base(PropPrototypeId.SourceMulti)
    {
    }
    public PropHandle GetHandle()
    {
        return this.propHandle;
    }
}
