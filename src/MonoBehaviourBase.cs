using UnityEngine;

/// <summary>
/// Base of the game's behaviours: makes copies of prefabs.
/// </summary>
public class MonoBehaviourBase : MonoBehaviour
{
	public T InstantiatePrefab<T>(T prefab) where T : Object
	{
		return Instantiate(prefab);
	}
	
	public T InstantiatePrefab<T>(T prefab, Vector3 position, Quaternion rotation) where T : Object
	{
		return Instantiate(prefab, position, rotation);
	}
}
