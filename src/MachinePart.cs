/*
 * Base for interactive prop parts: an owner link and overridable visualization hooks.
 */
using UnityEngine;

public class MachinePart : MonoBehaviour
{
    public GameObject owner;

    public virtual void updateVisualization() { }

    public virtual void resetVisualization() { }

}
