using UnityEngine;

/// <summary>
/// Base of a behaviour of which the program has one, made when first asked for: Instance gives
/// the one that exists, or puts it on a new GameObject named after the type.
/// </summary>
public abstract class LazySingletonBehavior<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                // an existing one is taken first, also one whose Awake is asking for it
                _instance = (T)FindObjectOfType(typeof(T));
                if (_instance == null)
                {
                    GameObject owner = new GameObject(typeof(T).Name);
                    T created = owner.AddComponent<T>();
                    if (_instance == null)
                    {
                        _instance = created;
                    }
                }
            }
            return _instance;
        }
    }

    public virtual void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }
}
