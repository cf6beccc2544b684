using UnityEngine;

namespace Util.Singleton
{
    /// <summary>
    /// The first instance to wake is Instance and gets Initialize; one added while it lives destroys
    /// itself, and once it is destroyed a new one may take its place.
    /// </summary>
    public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
    {
        public static T Instance { get; private set; }

        private void Awake()
        {
            if (Instance != null)
            {
                Destroy(this);
                return;
            }
            Instance = (T)this;
            Initialize();
        }

        protected virtual void Initialize()
        {
        }
    }
}
