using UnityEngine;

// Removes a detached particle system once its particles are gone.
public class OneTimeParticle : MonoBehaviour
{
    void Update()
    {
        // With true, child systems count too, so all of them must finish first.
        if (!GetComponent<ParticleSystem>().IsAlive(true))
        {
            Destroy(gameObject);
        }
    }
}
