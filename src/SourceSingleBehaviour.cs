/*
 * Live object for SourceSingle props, holding an editor-set fluid type that defaults to Spark and
 * a GetHandle accessor.
 */
using UnityEngine;
using static PropLogic;

public class SourceSingleBehaviour : PropBehaviour
{
    public FluidPrototypeId editorOnly_fluidType = FluidPrototypeId.Spark;

    public SourceSingleBehaviour() : base(PropPrototypeId.SourceSingle)
    {
    }

    public PropHandle GetHandle()
    {
        return this.propHandle;
    }
}
