/*
 * Drives the particle feedback while a single item is taken apart. A tween raises progress from 0
 * to 1 over removeTime, and UpdateVisuals turns progress into emission rate and colour. EndVisuals
 * hands the running system off to finish on its own, then resets.
 */
using UnityEngine;
using DG.Tweening;
using Unity.VisualScripting;

public class DeconstructableSingleItemBehavior : CollectableItemBehavior
{
    public float removeTime = 0.25f;
    Tween tween;
    float progress;
    public ParticleSystem takenSystem;
    public int deconParticles = 1000;
    
    public DeconstructableSingleItemBehavior(PropPrototypeId propPrototypeId) : base(propPrototypeId)
    {
    }
    
    
    public override float interactionTime()
    {
        return removeTime;
    }

    public override void StartVisuals()
    {
        takenSystem.Play();
        // The linear ease makes progress, and with it the emission rate, grow evenly over the
        // interaction time.
        tween = DOTween.To(x =>
            { progress = x; }, 0, 1, interactionTime()).SetEase(Ease.Linear);
        tween.Play();
    }

    public override void EndVisuals()
    {
        Debug.Log("Trigger sub emitter");
        // The original system is detached to play out its sub-emitter burst, and a fresh copy
        // under the same parent takes its place for the next use.
        var systemCopy = Instantiate( takenSystem.gameObject, takenSystem.transform.parent);
        takenSystem.TriggerSubEmitter(0);
        takenSystem.transform.SetParent(null);
        takenSystem.AddComponent<OneTimeParticle>();
        takenSystem.Stop(false);
        takenSystem = systemCopy.GetComponent<ParticleSystem>();
        ResetVisuals();
    }

    public override void ResetVisuals()
    {
        takenSystem.Stop();
        tween.Kill();
        progress = 0;
        UpdateVisuals();
    }

    public override void UpdateVisuals()
    {
        ParticleSystem.EmissionModule emissionModule = takenSystem.emission;
        // At progress 0.5 with the default 1000, emission is 500 per second and the hue is 60.
        emissionModule.rateOverTime = progress * deconParticles;
        ParticleSystem.MainModule mainModule = takenSystem.main;
        Color col = Utils.HSVToRGB(progress * 120, 1, 1);
        col.a = 0.5f;
        mainModule.startColor = col;
    }

    public override bool IsBeingInteractedWith()
    {
        return progress > 0;
    }
}
