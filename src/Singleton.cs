/*
 * Gives each subclass type one shared instance. The instance is found in the scene, or created on
 * a new scene-surviving object on first use.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static object _lock = new object();
    private static bool applicationIsQuitting = false;

    private static T _instance;

    public static T Instance
    {
        get
        {
            // Static fields are separate for each T. Once any Singleton<T> of a type is destroyed,
            // Instance returns null for that type from then on.
            if (applicationIsQuitting)
            {
                return null;
            }

            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = (T)FindObjectOfType(typeof(T));

                    // When more than one exists in the scene, the first one found is returned and
                    // none is created.
                    if (FindObjectsOfType(typeof(T)).Length > 1)
                    {
                        return _instance;
                    }

                    if (_instance == null)
                    {
                        GameObject singleton = new GameObject();
                        _instance = singleton.AddComponent<T>();
                        singleton.name = typeof(T).ToString();

                        DontDestroyOnLoad(singleton);
                    }
                }

                return _instance;
            }
        }
    }

    public void OnDestroy()
    {
        applicationIsQuitting = true;
    }
}
