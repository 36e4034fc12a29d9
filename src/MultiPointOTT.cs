/*
 * Stores serialized waypoints on a transform tweener, each holding a target, a time and an easing.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class MultiPointOTT : ObjectTransformTweener
{
	public TweenTargetWaypoint[] targets;
}
[Serializable]
public class TweenTargetWaypoint
{
	public GameObject target;

	public float time;

	public Ease easeFunc;
}
