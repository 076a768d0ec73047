using UnityEngine;

/// <summary>
/// The one behaviour of type T in the scene, found on first use and again once the one found is
/// destroyed.
/// </summary>
public class SingletonMonoBehaviour<T> : MonoBehaviourBase where T : MonoBehaviour
{
	private static T instance;
	
	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<T>();
			}
			return instance;
		}
	}
}
