// Stand-in for the Android Play Games plug-in's singleton base (SA.Common.Pattern), written for
// this port: one lasting instance of each behaviour, found in the scene or made on demand.
using UnityEngine;

namespace SA.Common.Pattern
{
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        /// <summary>An existing active T, or a new lasting object named after T with a T on it.</summary>
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = (T)FindObjectOfType(typeof(T));
                    if (instance == null)
                    {
                        GameObject holder = new GameObject(typeof(T).Name);
                        instance = holder.AddComponent<T>();
                        DontDestroyOnLoad(holder);
                    }
                }
                return instance;
            }
        }
    }
}
