/*
 * Sets a random local yaw of 0, 90, 180 or 270 degrees, since the integer Range excludes 4.
 */
using System;
using UnityEngine;

public class RandomCompassRotationOnStart : MonoBehaviour
{
	public void Rotate()
	{
		transform.localEulerAngles = new Vector3(0f, UnityEngine.Random.Range(0, 4) * 90f, 0f);
	}
}
