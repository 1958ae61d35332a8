/*
 * Generic base that gives each component type one static instance. Awake registers the object, and
 * Instance falls back to a scene search while nothing is registered or the registered object has
 * been destroyed.
 */
using UnityEngine;

namespace app
{
    /// <summary>
    /// シーンに一つだけ置くコンポーネントの基底。Instance は Awake で登録し、未登録ならシーンから探す。
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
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

        protected virtual void Awake()
        {
            // A later Awake overwrites the earlier registration. Subclasses that override Awake
            // must call base to register.
            instance = this as T;
        }
    }
}
