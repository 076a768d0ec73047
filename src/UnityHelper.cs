using UnityEngine;

public static class UnityHelper
{
	/// <summary>
	/// Sets the given coordinates; a null one keeps its value.
	/// </summary>
	public static void SetPosition(Transform transform, float? x, float? y, float? z)
	{
		Vector3 position = transform.position;
		transform.position = new Vector3(x ?? position.x, y ?? position.y, z ?? position.z);
	}
}
