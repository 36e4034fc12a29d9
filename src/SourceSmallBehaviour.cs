/*
 * Live object for SourceSmall props; its editor-only fluid type defaults to FixFoam and still
 * loads data saved under the name fluidType.
 */
using UnityEngine;
using UnityEngine.Serialization;
using static PropLogic;

public class SourceSmallBehaviour : PropBehaviour
{
    [FormerlySerializedAs("fluidType")]
    public FluidPrototypeId editorOnly_fluidType = FluidPrototypeId.FixFoam;

    public SourceSmallBehaviour() : base(PropPrototypeId.SourceSmall)
    {
    }

    public PropHandle GetHandle()
    {
        return this.propHandle;
    }
}
