/*
 * Binds the base prop behaviour to the life support prototype only.
 */
using UnityEngine;

public class LifeSupportBehaviour : PropBehaviour
{
    public LifeSupportBehaviour() : base(PropPrototypeId.LifeSupport)
    {
    }
}
