using UnityEngine;

/// <summary>
/// A singleton that is made on a new GameObject kept across level loads when the scene has none.
/// </summary>
public class PersistentSingletonMonoBehaviour<T> : SingletonMonoBehaviour<T> where T : MonoBehaviour
{
	public new static T Instance
	{
		get
		{
			if (SingletonMonoBehaviour<T>.Instance == null)
			{
				GameObject gameObject = new GameObject(typeof(T).Name);
				DontDestroyOnLoad(gameObject);
				return gameObject.AddComponent<T>();
			}
			return SingletonMonoBehaviour<T>.Instance;
		}
	}
}
