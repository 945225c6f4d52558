// Stand-in for the BepInEx mod loader: plugin attributes, the plugin base class, its settings, and
// the loader's part (Chainloader) that creates the plugin's object and lets it enter the scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; }
        public string GUID { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID) { }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; } = new();
        public ConfigFile Config { get; } = new();
    }

    namespace Bootstrap
    {
        public static class Chainloader
        {
            /// <summary>Creates the object of the assembly's plugin class and lets it enter the scene.</summary>
            public static BaseUnityPlugin Load(Assembly assembly)
            {
                var type = assembly.GetTypes().Single(t => t.GetCustomAttribute<BepInPlugin>() != null);
                var gameObject = new GameObject(type.GetCustomAttribute<BepInPlugin>().GUID, type);
                Engine.Enter(gameObject);
                return (BaseUnityPlugin)gameObject.GetComponent<MonoBehaviour>();
            }
        }
    }
}

namespace BepInEx.Configuration
{
    public struct KeyboardShortcut
    {
        public KeyboardShortcut(KeyCode mainKey) { MainKey = mainKey; }
        public KeyCode MainKey { get; }

        /// <summary>Whether the key went down this frame.</summary>
        public bool IsDown() => Input.GetKeyDown(MainKey);

        public override string ToString() => MainKey.ToString();
    }

    public class ConfigFile
    {
        private readonly Dictionary<(string, string), object> entries = new();

        /// <summary>The setting under the section and key, created with its default on the first bind.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (!entries.TryGetValue((section, key), out var entry)) entries[(section, key)] = entry = new ConfigEntry<T> { Value = defaultValue };
            return (ConfigEntry<T>)entry;
        }
    }

    public class ConfigEntry<T>
    {
        private T value;

        public event EventHandler SettingChanged;

        public T Value
        {
            get => value;
            set
            {
                if (Equals(this.value, value)) return;
                this.value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource { }
}
