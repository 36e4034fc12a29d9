/*
 * Tweens the object's position and rotation from its recorded start pose to copyFrom's pose,
 * looping forever with the chosen ease and loop type.
 */
using DG.Tweening;
using UnityEngine;

public class SinglePointOTT : ObjectTransformTweener
{
	public float duration = 20f;

	public Ease ease = Ease.InOutQuad;

	public LoopType loopType = LoopType.Yoyo;

	public Transform copyFrom;

	private Tween posTween;

	private Tween rotTween;

	private Sequence tween;

	public override void StartTween()
	{
		base.StartTween();
		// Killing any running tweens and restoring the start pose first lets StartTween run again
		// without tweens stacking or starting from a mid-tween pose; copyFrom's pose is read fresh
		// on each call.
		if (posTween != null)
		{
			posTween.Kill();
		}
		if (rotTween != null)
		{
			rotTween.Kill();
		}
		transform.position = startPos;
		transform.eulerAngles = startEuler;
		posTween = transform.DOMove(copyFrom.transform.position, duration).SetLoops(-1, loopType).SetEase(ease)
			.Play();
		rotTween = transform.DORotate(copyFrom.transform.eulerAngles, duration).SetLoops(-1, loopType).SetEase(ease)
			.Play();
	}

	public override void KillTween()
	{
		base.KillTween();
		if (posTween != null)
		{
			posTween.Kill();
		}
		if (rotTween != null)
		{
			rotTween.Kill();
		}
	}

	public override void Initialize()
	{
		base.Initialize();
	}
}
