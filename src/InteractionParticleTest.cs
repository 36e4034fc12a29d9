/*
 * Drives a charge-up particle effect while the K key is held. StartInteraction plays the system
 * and tweens progress from 0 to 1 over interactionTime. UpdateInteraction turns progress into the
 * emission rate and start color. EndInteraction fires sub-emitter 0, flips the mesh visibility and
 * plays the optional success system. The time field also holds the state: -999 marks a completed
 * or released hold, so a new cycle can't begin until K has been up for a frame.
 */
using DG.Tweening;
using UnityEngine;

public class InteractionParticleTest : MonoBehaviour
{
	private float time = 0f;

	public ParticleSystem system;

	private Tween tween;

	private float progress = 0f;

	public MeshRenderer mesh;

	public ParticleSystem successSystem;

	public int maxParticles = 1000;

	public float interactionTime = 1f;

	public bool invertMesh;

	private void Start()
	{
		UpdateInteraction();
		mesh = GetComponent<MeshRenderer>();
		mesh.enabled = !invertMesh;
	}

	private void Update()
	{
		if (Input.GetKey(KeyCode.K))
		{
			// time is 0 only on the first held frame after a frame with K up, because the else
			// branch resets it, so the tween starts once per hold.
			if (time == 0f)
			{
				StartInteraction();
			}
			if (time >= 0f)
			{
				time += Time.deltaTime;
			}
			UpdateInteraction();
			if (time >= 0f && time > interactionTime)
			{
				EndInteraction();
				time = -999f;
			}
		}
		else
		{
			time = 0f;
			mesh.enabled = !invertMesh;
		}
		if (Input.GetKeyUp(KeyCode.K))
		{
			ResetInteraction();
			time = -999f;
		}
	}

	private void StartInteraction()
	{
		system.Play();
		tween = DOTween.To(x =>
		{
			progress = x;
		}, 0f, 1f, interactionTime).SetEase(Ease.Linear);
		tween.Play();
	}

	private void EndInteraction()
	{
		Debug.Log("Trigger sub emitter");
		system.TriggerSubEmitter(0);
		ResetInteraction();
		mesh.enabled = invertMesh;
		if (successSystem != null)
		{
			successSystem.Play();
		}
	}

	private void ResetInteraction()
	{
		system.Stop();
		tween.Kill();
		progress = 0f;
		UpdateInteraction();
	}

	private void UpdateInteraction()
	{
		ParticleSystem.EmissionModule emission = system.emission;
		emission.rateOverTime = progress * maxParticles;
		ParticleSystem.MainModule main = system.main;
		Color color = Utils.HSVToRGB(progress * 120f, 1f, 1f);
		color.a = 0.5f;
		main.startColor = color;
	}
}
