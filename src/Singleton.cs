using UnityEngine;

/// <summary>
/// Base of the scene's managers. Instance is the scene's object of type T: it is looked up the
/// first time it is asked for, and again once that object has been destroyed (a scene load), so it
/// is null while the scene holds none. A manager that keeps its own static Instance hides this one.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T instance;

	public static T Instance
	{
		get
		{
			// A destroyed object compares equal to null, so a stale one is looked up again.
			if (instance == null)
			{
				instance = FindObjectOfType<T>();
			}
			return instance;
		}
	}
}
