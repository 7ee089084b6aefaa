using UnityEngine;

/// <summary>
/// A MonoBehaviour with one instance: the T in the scene, or a new GameObject holding one,
/// created on first use.
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	public static T Instance
	{
		get
		{
			T instance = FindObjectOfType<T>();
			if (instance == null)
			{
				instance = new GameObject(typeof(T).Name).AddComponent<T>();
			}
			return instance;
		}
	}
}
