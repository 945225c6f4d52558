// Small working replacement for the Jötunn mod library: prefabs by name, custom pieces and their piece
// tables, translations fed to the game's Localization. RenderManager is a plain stand-in: it draws
// nothing and returns a blank sprite.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod = 2 }

    public enum VersionStrictness { Minor = 2 }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion) { }
    }
}

namespace Jotunn.Configs
{
    public static class PieceTables
    {
        public const string Hammer = "Hammer";
    }

    public static class PieceCategories
    {
        public const string Furniture = "Furniture";
    }

    public static class CraftingStations
    {
        public const string Workbench = "Workbench";
    }

    public class PieceConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string PieceTable { get; set; }
        public string Category { get; set; }
        public string CraftingStation { get; set; }
        public RequirementConfig[] Requirements { get; set; } = Array.Empty<RequirementConfig>();
    }

    public class RequirementConfig
    {
        public RequirementConfig(string item, int amount, int amountPerLevel, bool recover)
        {
            Item = item;
            Amount = amount;
            Recover = recover;
        }

        public string Item { get; }
        public int Amount { get; }
        public bool Recover { get; }
    }
}

namespace Jotunn.Entities
{
    /// <summary>A copy of a prefab under a new name, with the piece config applied to its Piece.</summary>
    public class CustomPiece
    {
        public CustomPiece(string name, string baseName, PieceConfig pieceConfig)
        {
            PiecePrefab = UnityEngine.Object.Instantiate(Managers.PrefabManager.Instance.GetPrefab(baseName));
            PiecePrefab.name = name;
            PieceTable = pieceConfig.PieceTable;
            Piece = PiecePrefab.GetComponent<Piece>();
            Piece.m_name = pieceConfig.Name;
            Piece.m_description = pieceConfig.Description;
            Piece.m_category = pieceConfig.Category;
            Piece.m_craftingStation = pieceConfig.CraftingStation;
            Piece.m_resources = pieceConfig.Requirements.Select(r => new Piece.Requirement
            {
                m_resItem = ObjectDB.instance.GetItemPrefab(r.Item).GetComponent<ItemDrop>(),
                m_amount = r.Amount,
                m_recover = r.Recover,
            }).ToArray();
        }

        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        internal string PieceTable { get; }
    }

    public class CustomLocalization
    {
        /// <summary>Adds the texts to the game's Localization.</summary>
        public void AddTranslation(string language, Dictionary<string, string> translations)
        {
            foreach (var (key, text) in translations) Localization.instance.AddWord(key, text);
        }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new();

        /// <summary>Raised once the game's own prefabs exist.</summary>
        public static event Action OnVanillaPrefabsAvailable;

        internal readonly Dictionary<string, GameObject> prefabs = new();

        public GameObject GetPrefab(string name) => prefabs.GetValueOrDefault(name);

        internal static void VanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; } = new();

        private readonly Dictionary<string, List<GameObject>> pieceTables = new();

        /// <summary>Makes the piece part of its piece table and its prefab findable by name.</summary>
        public void AddPiece(CustomPiece customPiece)
        {
            GetPieceTable(customPiece.PieceTable).Add(customPiece.PiecePrefab);
            PrefabManager.Instance.prefabs[customPiece.PiecePrefab.name] = customPiece.PiecePrefab;
        }

        /// <summary>The pieces buildable from the named piece table.</summary>
        public List<GameObject> GetPieceTable(string name) =>
            pieceTables.TryGetValue(name, out var pieces) ? pieces : pieceTables[name] = new();
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new();

        public CustomLocalization GetLocalization() => new();
    }

    public class RenderManager
    {
        public static RenderManager Instance { get; } = new();

        public static readonly Quaternion IsometricRotation = Quaternion.Euler(30f, 45f, 0f);

        /// <summary>Stand-in: renders nothing and returns a blank sprite named after the object.</summary>
        public Sprite Render(GameObject target, Quaternion rotation)
        {
            var sprite = Sprite.Create(new Texture2D(64, 64, TextureFormat.RGBA32, false), new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
            sprite.name = target.name;
            return sprite;
        }
    }
}
