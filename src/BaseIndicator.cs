/*
 * Holds one boolean and pushes it onto the optional on/off objects and the animator. Init and
 * OverrideState always reapply the state, without animation, while SetState does nothing when the
 * value has not changed since the last call.
 */
using UnityEngine;

// Shows an on/off state: onObject while on, offObject while off, and the animator's "on" bool.
public class BaseIndicator : MonoBehaviour
{
    public GameObject onObject;
    public GameObject offObject;
    public Animator animator;

    protected bool state;
    private bool initialized;

    public void Init(bool on)
    {
        initialized = true;
        state = on;
        apply(false);
    }

    public void OverrideState(bool on)
    {
        Init(on);
    }

    public void SetState(bool on)
    {
        SetState(on, true);
    }

    public void SetState(bool on, bool animate)
    {
        // Before any Init or SetState call, initialized is false, so the first SetState applies
        // even when on equals the default false.
        if (initialized && state == on)
        {
            return;
        }
        initialized = true;
        state = on;
        apply(animate);
    }

    protected virtual void apply(bool animate)
    {
        if (onObject != null)
        {
            onObject.SetActive(state);
        }
        if (offObject != null)
        {
            offObject.SetActive(!state);
        }
        if (animator != null)
        {
            animator.SetBool("on", state);
        }
    }
}
