/*
 * Prop behaviour bound to the SecretCompartment prototype, adding nothing else.
 */
using UnityEngine;

public class SecretCompartmentBehaviour : PropBehaviour
{
    public SecretCompartmentBehaviour() : base(PropPrototypeId.SecretCompartment)
    {
    }
}
