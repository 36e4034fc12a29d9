/*
 * Grows the object from zero to targetScale with an elastic ease over 0.5 s each time it is
 * enabled. On disable it stops the tween and snaps the scale back to zero.
 */
using DG.Tweening;
using UnityEngine;

public class ScaleToOnEnable : MonoBehaviour
{
	public Vector3 targetScale;

	private Tween tween;

	private void Awake()
	{
		transform.localScale = Vector3.zero;
	}

	private void OnDisable()
	{
		tween.Kill();
		transform.localScale = Vector3.zero;
	}

	private void OnEnable()
	{
		tween = transform.DOScale(targetScale, 0.5f).SetEase(Ease.InElastic);
	}
}
