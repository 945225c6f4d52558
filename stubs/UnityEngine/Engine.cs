// Stand-in for the engine's player loop, its clock and its keyboard. Engine is not a Unity API: it is
// the host's handle on the loop (an object entering the scene, a frame passing).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public static class Engine
{
    private static readonly List<MonoBehaviour> live = new();
    internal static readonly List<(MonoBehaviour target, string method, float due)> invokes = new();

    /// <summary>The object enters the scene: each behaviour's Awake runs, then each one's Start.</summary>
    public static void Enter(GameObject gameObject)
    {
        var behaviours = gameObject.GetComponentsInChildren<MonoBehaviour>();
        foreach (var behaviour in behaviours) Call(behaviour, "Awake");
        foreach (var behaviour in behaviours) Call(behaviour, "Start");
        live.AddRange(behaviours);
    }

    /// <summary>One frame: the clock advances, the keys are down, live behaviours update and due invokes run.</summary>
    public static void Frame(float seconds = 0.02f, params KeyCode[] keys)
    {
        Time.time += seconds;
        Input.down = keys;
        foreach (var behaviour in live.ToList()) Call(behaviour, "Update");
        foreach (var due in invokes.Where(i => i.due <= Time.time).ToList())
        {
            invokes.Remove(due);
            Call(due.target, due.method);
        }
        Input.down = Array.Empty<KeyCode>();
    }

    internal static void Leave(GameObject gameObject)
    {
        var behaviours = gameObject.GetComponentsInChildren<MonoBehaviour>();
        foreach (var behaviour in behaviours) Call(behaviour, "OnDestroy");
        live.RemoveAll(behaviours.Contains);
        invokes.RemoveAll(i => behaviours.Contains(i.target));
    }

    private static void Call(MonoBehaviour behaviour, string method) =>
        behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(behaviour, null);
}

public static class Time
{
    public static float time { get; internal set; }
}

public static class Input
{
    internal static KeyCode[] down = Array.Empty<KeyCode>();

    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
}
