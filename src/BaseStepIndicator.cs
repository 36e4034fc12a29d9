using UnityEngine;

// Shows an amount as filled steps: the first `amount` of its steps are active.
public class BaseStepIndicator : MonoBehaviour
{
    public GameObject[] steps = { };

    public void SetState(int amount)
    {
        for (int i = 0; i < steps.Length; i++)
        {
            steps[i].SetActive(i < amount);
        }
    }
}
