// Stand-in for the game's player, its messages, building pieces, wards and open windows.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    private readonly Inventory m_inventory = new(8, 4);
    public GameObject m_hovering;

    public Inventory GetInventory() => m_inventory;

    public GameObject GetHoverObject() => m_hovering;

    public void Message(MessageHud.MessageType type, string msg) => MessageHud.LastMessage = Localization.instance.Localize(msg);

    /// <summary>The hammer's removal of the hovered piece, when the piece allows it.</summary>
    public bool RemovePiece()
    {
        var piece = m_hovering != null ? m_hovering.GetComponentInParent<Piece>() : null;
        if (piece == null) return false;
        if (!piece.CanBeRemoved())
        {
            Message(MessageHud.MessageType.Center, "$msg_cantremovenow");
            return false;
        }
        UnityEngine.Object.Destroy(piece.gameObject);
        return true;
    }
}

public class MessageHud
{
    public enum MessageType { Center = 2 }

    /// <summary>The last message shown to the player.</summary>
    public static string LastMessage;
}

public class Piece : MonoBehaviour
{
    public string m_name = "";
    public string m_description = "";
    public string m_category;
    public string m_craftingStation;
    public Requirement[] m_resources = Array.Empty<Requirement>();
    public Sprite m_icon;
    public bool m_canBeRemoved = true;

    public bool CanBeRemoved() => m_canBeRemoved;

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount;
        public bool m_recover;
    }
}

public class WearNTear : MonoBehaviour
{
    private static readonly int EmissionId = Shader.PropertyToID("_EmissionColor");
    public GameObject m_new, m_worn, m_broken, m_wet;
    public GameObject[] m_fragmentRoots;
    public bool m_supports = true;

    /// <summary>The piece's support, from 0 (none) to 1 (full).</summary>
    public float m_support = 1f;

    /// <summary>What the game does while the hammer hovers the piece: marks its renderers.</summary>
    public void Highlight()
    {
        foreach (var renderer in gameObject.GetComponentsInChildren<Renderer>())
            MaterialMan.instance.SetValue(renderer.gameObject, EmissionId, new Color(0.6f, 0.8f, 1f) * 0.4f, false);
    }

    private float GetSupportColorValue() => m_support;
}

/// <summary>Keeps shader values set per object until they are reset.</summary>
public class MaterialMan
{
    public static MaterialMan instance;
    private readonly Dictionary<(GameObject, int), Color> m_values = new();

    public void SetValue(GameObject go, int nameID, Color value, bool recursive) => m_values[(go, nameID)] = value;

    public void ResetValue(GameObject go, int nameID) => m_values.Remove((go, nameID));

    public Color? GetValue(GameObject go, int nameID) => m_values.TryGetValue((go, nameID), out var value) ? value : null;
}

/// <summary>A ward: inside its radius, it refuses access to a player it does not permit.</summary>
public class PrivateArea : MonoBehaviour
{
    private static readonly List<PrivateArea> m_allAreas = new();
    public float m_radius = 10f;
    public bool m_permitted;

    private void Awake() => m_allAreas.Add(this);

    private void OnDestroy() => m_allAreas.Remove(this);

    public static bool CheckAccess(Vector3 point, float radius, bool flash, bool wardCheck) =>
        !m_allAreas.Exists(area =>
        {
            var d = area.transform.position - point;
            return !area.m_permitted && MathF.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z) <= area.m_radius + radius;
        });
}

public class Sign : MonoBehaviour
{
    public TextMeshProUGUI m_textWidget;
}

/// <summary>This world has no chat window: Chat.instance stays null.</summary>
public class Chat
{
    public static Chat instance;

    public bool HasFocus() => false;
}

/// <summary>This world has no console, text input or menu: none is ever open.</summary>
public class Console
{
    public static bool IsVisible() => false;
}

public class TextInput
{
    public static bool IsVisible() => false;
}

public class Menu
{
    public static bool IsVisible() => false;
}
