// Stand-in for the Unity engine's object model: objects in a hierarchy, each with its components.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Object
{
    public string name = "";

    /// <summary>Copies a whole hierarchy with its components and their field values; the copy runs nothing.</summary>
    public static T Instantiate<T>(T original) where T : Object => (T)(Object)((GameObject)(Object)original).Copy();

    /// <summary>
    /// Destroy here takes effect at once through DestroyImmediate, unlike Unity, where Destroy
    /// waits until the end of the current frame.
    /// </summary>
    public static void Destroy(Object obj) => DestroyImmediate(obj);

    public static void DestroyImmediate(Object obj)
    {
        if (obj is Component component) component.gameObject.components.Remove(component);
        if (obj is not GameObject gameObject) return;
        gameObject.transform.SetParent(null, false);
        Engine.Leave(gameObject);
    }

    internal Object Clone() => (Object)MemberwiseClone();
}

public class GameObject : Object
{
    internal List<Component> components = new();
    public int layer;
    public string tag = "Untagged";

    public GameObject(string name) : this(name, Type.EmptyTypes) { }

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
        foreach (var type in components.Where(type => type != typeof(RectTransform))) Attach((Component)Activator.CreateInstance(type));
    }

    public Transform transform => (Transform)components[0];

    public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

    public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

    public T[] GetComponents<T>() where T : Component => components.OfType<T>().ToArray();

    public T GetComponentInChildren<T>(bool includeInactive) where T : Component => GetComponentsInChildren<T>().FirstOrDefault();

    public T GetComponentInParent<T>() where T : Component
    {
        for (var t = transform; t != null; t = t.parent)
            if (t.gameObject.GetComponent<T>() is T found) return found;
        return null;
    }

    internal List<T> GetComponentsInChildren<T>() where T : Component
    {
        var found = components.OfType<T>().ToList();
        foreach (var child in transform.children) found.AddRange(child.gameObject.GetComponentsInChildren<T>());
        return found;
    }

    private Component Attach(Component component)
    {
        component.gameObject = this;
        components.Add(component);
        return component;
    }

    internal GameObject Copy()
    {
        var copy = (GameObject)Clone();
        copy.components = components.Select(c => (Component)c.Clone()).ToList();
        foreach (var component in copy.components) component.gameObject = copy;
        copy.transform.parent = null;
        copy.transform.children = new();
        foreach (var child in transform.children) child.gameObject.Copy().transform.SetParent(copy.transform, false);
        return copy;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    /// <summary>Calls the named method of this behaviour after <paramref name="time"/> seconds.</summary>
    public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));

    public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.target == this && i.method == methodName);
}

public class Transform : Component
{
    internal Transform parent;
    internal List<Transform> children = new();
    public Vector3 localPosition;
    public Quaternion localRotation;
    public Vector3 localScale = Vector3.one;

    public Vector3 position
    {
        // The world position here is only the sum of the parents' local positions, unlike Unity,
        // where a parent's rotation and scale also apply.
        get => parent == null ? localPosition : parent.position + localPosition;
        set => localPosition = parent == null ? value : value - parent.position;
    }

    public int childCount => children.Count;

    public Transform GetChild(int index) => children[index];

    /// <summary>The descendant at a '/'-separated path of child names, or null.</summary>
    public Transform Find(string path)
    {
        var found = this;
        foreach (var part in path.Split('/'))
            if ((found = found.children.FirstOrDefault(c => c.gameObject.name == part)) == null) return null;
        return found;
    }

    /// <summary>
    /// worldPositionStays is ignored in this stub: localPosition is always kept. In Unity, passing
    /// true changes the local values so that the world position stays the same.
    /// </summary>
    public void SetParent(Transform parent, bool worldPositionStays)
    {
        this.parent?.children.Remove(this);
        this.parent = parent;
        parent?.children.Add(this);
    }
}

public class RectTransform : Transform
{
    public Vector2 sizeDelta;
    public Vector2 anchoredPosition;
}
