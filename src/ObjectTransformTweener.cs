/*
 * A base tweener that records the object's world position and Euler angles once, on the first
 * StartTween or KillTween call. With startAutomatically set, it starts from Start; subclasses
 * override these methods to run the tweens.
 */
using UnityEngine;

public class ObjectTransformTweener : MonoBehaviour
{
	protected Vector3 startPos;

	protected Vector3 startEuler;

	public bool startAutomatically;

	protected bool initialized;

	private void Start()
	{
		if (startAutomatically)
		{
			StartTween();
		}
	}

	public virtual void StartTween()
	{
		if (!initialized)
		{
			Initialize();
		}
	}

	public virtual void KillTween()
	{
		if (!initialized)
		{
			Initialize();
		}
	}

	public virtual void Initialize()
	{
		startEuler = transform.eulerAngles;
		startPos = transform.position;
		initialized = true;
	}
}
