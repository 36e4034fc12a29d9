/*
 * Drives a Unity Animator from prop state. On reset it sets the constructed flag, and on each
 * visualisation update it pushes the connected and satisfied flags. Subclasses supply those two
 * flags by overriding the virtual checks, which default to true.
 */
using UnityEngine;

public unsafe class AnimatedMachineBehaviour : PropBehaviour
{
    public AnimatedMachineBehaviour(PropPrototypeId id) : base(id)
    {
    }

    public override void updateVisualisation()
    {
        base.updateVisualisation();
        // The Animator is optional, and props without one skip the flag updates.
        if (GetComponent<Animator>() != null)
        {
            GetComponent<Animator>().SetBool("connected", IsConnected());
            GetComponent<Animator>().SetBool("satisfied", IsSatisfied());
        }
    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        if (GetComponent<Animator>() != null) GetComponent<Animator>().SetBool("constructed", true);
    }

    protected virtual bool IsConnected()
    {
        return true;
    }

    protected virtual bool IsSatisfied()
    {
        return true;
    }
}
