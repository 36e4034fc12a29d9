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
		if (posTween != null)
		{
			posTween.Kill();
		}
		if (rotTween != null)
		{
			rotTween.Kill();
		}
		base.transform.position = startPos;
		base.transform.eulerAngles = startEuler;
		posTween = base.transform.DOMove(copyFrom.transform.position, duration).SetLoops(-1, loopType).SetEase(ease)
			.Play();
		rotTween = base.transform.DORotate(copyFrom.transform.eulerAngles, duration).SetLoops(-1, loopType).SetEase(ease)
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
