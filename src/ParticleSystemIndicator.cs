/*
 * Mirrors the indicator's on/off state onto a particle system, playing it when on and stopping it
 * when off, and lets callers tune its emission.
 */
using UnityEngine;

public class ParticleSystemIndicator : BaseIndicator
{
    public ParticleSystem system;

    protected override void apply(bool animate)
    {
        base.apply(animate);
        if (state)
        {
            system.Play();
        }
        else
        {
            system.Stop();
        }
    }

    public void SetBurstAmount(int amount)
    {
        system.emission.SetBurst(0, new ParticleSystem.Burst(0.0f, amount));
    }

    public void SetEmissionRate(float rate)
    {
        // The emission module is a handle onto the system, so setting the rate through this local
        // copy takes effect.
        var emission = system.emission;
        emission.rateOverTime = rate;
    }
}
