/*
 * Gives a MonoBehaviour type one shared instance per T; static fields are separate for each closed
 * T. Instance returns the stored component, or finds one in the scene, or creates a GameObject
 * carrying one and sends it SingletonInstanceCreated. A component flagged persistent claims the
 * slot in Awake, destroys later duplicates on other GameObjects and survives scene loads.
 * OnDestroy clears the slot, so the next access finds or creates a new instance.
 */
using System;

namespace ZENRIVAN.Common.Unity
{
    public class SingletonBehavior<T> : UnityEngine.MonoBehaviour where T : UnityEngine.MonoBehaviour
    {
        [UnityEngine.SerializeField]
        protected bool _isPersistant;

        protected static T _instance;
        private static System.Object _lock = new System.Object();
        private static System.Type _type = typeof(T);

        public static T Instance
        {
            get
            {
                lock (_lock)
                {
                    Initialize();
                    return _instance;
                }
            }
        }


        public static void Initialize()
        {
            if (_instance == null)
            {
                _type = typeof(T);
                _instance = (T) FindObjectOfType(_type);
                if (_instance == null)
                {
                    // For a type named Foo, the new GameObject is named "_Foo".
                    UnityEngine.GameObject obj = new UnityEngine.GameObject(string.Format("_{0}", _type.Name));
                    // Unity runs Awake during AddComponent. The new component has _isPersistant
                    // false, so its Awake returns without marking it persistent.
                    _instance = obj.AddComponent<T>();
                    obj.SendMessage("SingletonInstanceCreated", UnityEngine.SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        public static bool HasInstance()
        {
            return _instance != null;
        }

        protected void Awake()
        {
            PersistentCheck();
        }

        protected void OnDestroy()
        {
            // Clearing the static reference makes the next Instance access find or create a new
            // one. A copy that is not the instance, such as one PersistentCheck destroys, leaves it.
            if (_instance == this)
            {
                _instance = null;
            }
        }

        protected void PersistentCheck()
        {
            if (!_isPersistant)
            {
                return;
            }

            // Renames the GameObject, for example to "_Persistent.Foo".
            name = string.Format("_Persistent.{0}", _type.Name);

            if (_instance != null)
            {
                // Compares GameObjects, so a second component on the same GameObject is not
                // destroyed.
                if (_instance.gameObject.GetInstanceID() != gameObject.GetInstanceID())
                {
                    Destroy(gameObject);
                }
            }
            else
            {
                _instance = gameObject.GetComponent<T>();
                SendMessage("SingletonInstanceCreated", UnityEngine.SendMessageOptions.DontRequireReceiver);
            }

            // Keeps the GameObject across scene loads. Unity applies this only to root
            // GameObjects.
            DontDestroyOnLoad(gameObject);
        }
    }
}
