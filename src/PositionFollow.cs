/*
 * Keeps this object at its starting horizontal offset from a target, with y and z fixed, and
 * updates late so the target has already moved.
 */
using UnityEngine;

public class PositionFollow : MonoBehaviour 
{
	[SerializeField] Transform transformToFollow;
	Transform myTransform;
	Vector3 positionOffset;
	Vector3 initialPosition;

	void Awake()
	{
		myTransform = GetComponent<Transform>();
		initialPosition = myTransform.position;
		positionOffset = initialPosition - transformToFollow.position;
	}

	void LateUpdate()
	{
		myTransform.position = new Vector3(transformToFollow.position.x + positionOffset.x, initialPosition.y, initialPosition.z);
	}
}
