using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses copies of a prefab holding a component: GetOrCreateComponent hands out a pooled copy
/// (made active again) or a new one, and keeps it in <see cref="active"/> until it is pooled,
/// which deactivates it for the next request.
/// </summary>
public class ComponentPool<T> where T : Component
{
    /// <summary>The components handed out and not pooled since.</summary>
    public List<T> active = new List<T>();

    private readonly GameObject prefab;
    private readonly List<T> pooled = new List<T>();

    public ComponentPool(GameObject prefab)
    {
        this.prefab = prefab;
    }

    public T GetOrCreateComponent()
    {
        T component = null;
        while (component == null && pooled.Count > 0)
        {
            // destroyed ones (with their parent, say) are dropped
            component = pooled[pooled.Count - 1];
            pooled.RemoveAt(pooled.Count - 1);
        }
        if (component != null)
        {
            // out of its old place, as a new copy is: the caller's parenting puts it last
            component.transform.parent = null;
            component.gameObject.SetActive(true);
        }
        else
        {
            GameObject copy = (GameObject)Object.Instantiate(prefab);
            copy.SetActive(true);
            component = copy.GetComponent<T>();
            if (component == null)
            {
                component = copy.AddComponent<T>();
            }
        }
        active.Add(component);
        return component;
    }

    public void PoolComponent(T component)
    {
        active.Remove(component);
        if (component == null)
        {
            return;
        }
        component.gameObject.SetActive(false);
        if (!pooled.Contains(component))
        {
            pooled.Add(component);
        }
    }

    public void PoolAllActive()
    {
        List<T> handedOut = new List<T>(active);
        foreach (T component in handedOut)
        {
            PoolComponent(component);
        }
        active.Clear();
    }

    /// <summary>
    /// Destroys the pooled copies; those handed out stay.
    /// </summary>
    public void ClearPooled()
    {
        foreach (T component in pooled)
        {
            if (component != null)
            {
                Object.Destroy(component.gameObject);
            }
        }
        pooled.Clear();
    }

    /// <summary>
    /// Destroys every copy, handed out or pooled.
    /// </summary>
    public void Clear()
    {
        foreach (T component in active)
        {
            if (component != null)
            {
                Object.Destroy(component.gameObject);
            }
        }
        active.Clear();
        ClearPooled();
    }
}
