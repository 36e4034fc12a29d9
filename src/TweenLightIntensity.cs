/*
 * Flashes a Light. A reusable DOTween tween drives a progress value from the light's original
 * intensity down to 0 over falloffTime, and Update copies that value into the intensity each
 * frame. Awake plays the tween once right away.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class TweenLightIntensity : MonoBehaviour
{

    [SerializeField] public float falloffTime = 0.5f;
    [SerializeField] public Ease ease = Ease.OutQuad;
    
    private Light flasher;
    private Tween tween;
    private float startingIntensity;
    private float progress = 1f;
    private List<int> triggers;

    void Awake()
    {
        triggers = new List<int>();
        flasher = GetComponent<Light>();
        startingIntensity = flasher.intensity;
        flasher.intensity = 0f;
        tween = DOTween.To(x => { progress = x; }, startingIntensity, 0f, falloffTime);
        tween.SetEase(ease);
        // Auto-kill is off so Flash can rewind and replay the same tween, which is why OnDestroy
        // has to kill it.
        tween.SetAutoKill(false);
        tween.Play();
    }

    public void Flash(int trigger)
    {
        // Each trigger id toggles: calls with id 5, 5, 5 give flash, skip, flash.
        if (triggers.Contains(trigger))
        {
            triggers.Remove(trigger);
            return;
        }
        
        tween.Rewind();
        tween.PlayForward();
        triggers.Add(trigger);
    }

    void Update()
    {
        flasher.intensity = progress;
    }

    void OnDestroy()
    {
        tween.Kill();
    }
}
