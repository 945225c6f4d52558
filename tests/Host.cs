using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

// The tests share one world, as one game session does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimpleItemDrawer.Tests;

/// <summary>The same start as the example: the game starts, the loader loads the plugin, the prefabs come to exist.</summary>
internal static class Host
{
    internal static readonly BaseUnityPlugin Plugin;
    private static float x;

    static Host()
    {
        World.Start();
        Plugin = Chainloader.Load(typeof(SimpleItemDrawer.Plugin).Assembly);
        World.LoadPrefabs();
    }

    internal static GameObject Place(string prefabName) => World.Place(prefabName, new Vector3(x += 100f, 0f, 0f));
}
