using UnityEngine;

// Keeps an effect on the van it was created for
public class FollowVan : MonoBehaviour
{
	public DEObject_Vehicle_Van van;

	/// <summary>
	/// Copies the position every frame. Once van is null the effect stays where it was.
	/// </summary>
	void Update()
	{
		if (van != null)
		{
			transform.localPosition = van.position3D;
		}
	}
}
