// Stand-in for the game's network objects. This world has one peer, the local player, who owns what
// it places; an RPC runs its handler at the target peer with the sender's peer id.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ZNetView : MonoBehaviour
{
    internal const long LocalPeer = 1;
    private ZDO m_zdo;
    private Dictionary<string, Delegate> m_functions;

    /// <summary>A placed object gets its ZDO, owned by the local peer; a prefab has none.</summary>
    private void Awake()
    {
        m_zdo = new ZDO { m_owner = LocalPeer };
        m_functions = new();
    }

    public bool IsValid() => m_zdo != null;

    public bool IsOwner() => m_zdo != null && m_zdo.m_owner == LocalPeer;

    public ZDO GetZDO() => m_zdo;

    public void Register(string name, Action<long> f) => m_functions[name] = f;

    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = f;

    /// <summary>Runs the handler at the ZDO's owner.</summary>
    public void InvokeRPC(string method, params object[] parameters) => InvokeRPC(m_zdo.m_owner, method, parameters);

    /// <summary>Runs the handler at the target peer.</summary>
    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        if (targetID == LocalPeer && m_functions.TryGetValue(method, out var f)) f.DynamicInvoke(parameters.Prepend(LocalPeer).ToArray());
    }
}

public class ZDO
{
    internal long m_owner;
    private readonly Dictionary<string, string> m_strings = new();

    public string GetString(string name) => m_strings.GetValueOrDefault(name, "");

    public void Set(string name, string value) => m_strings[name] = value;
}
