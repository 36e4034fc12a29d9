/*
 * Gives animation events play, stop and clear calls over an inspector-assigned set of particle
 * systems, either one by index or all at once.
 */
using UnityEngine;

public class AnimationParticleEvent : MonoBehaviour
{
    public ParticleSystem[] systems;
    
    public void StartParticle(int index)
    {
        // An index outside the array throws instead of being ignored.
        systems[index].Play();
    }

    public void StartParticles()
    {
        foreach(var system in systems)
        {
            system.Play();
        }
    }

    public void StopParticle(int index)
    {
        systems[index].Stop();
    }

    public void StopParticles()
    {
        foreach(var system in systems)
        {
            system.Stop();
        }
    }

    public void ClearParticles()
    {
        foreach(var system in systems)
        {
            system.Clear();
        }
    }
}
