using UnityEngine;

// Shows a fraction 0..1 by scaling its fill along y.
public class BaseContinuousIndicator : MonoBehaviour
{
    public Transform fill;

    public void SetState(float fraction)
    {
        if (fill != null)
        {
            fill.localScale = new Vector3(1, Mathf.Clamp01(fraction), 1);
        }
    }
}
