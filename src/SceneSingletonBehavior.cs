using UnityEngine;

/// <summary>
/// Base of a behaviour that a scene holds once: Instance gives the one that has woken up (or
/// the one found in the scene). A second one waking while the first lives removes itself.
/// </summary>
public abstract class SceneSingletonBehavior<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = (T)FindObjectOfType(typeof(T));
            }
            return _instance;
        }
    }

    public virtual void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(this);
            return;
        }
        _instance = this as T;
    }

    public virtual void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }
}
