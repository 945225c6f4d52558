using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SimpleItemDrawer;

/// <summary>
/// A container tagged with a fixed item type for each of its <see cref="slotCount"/> compartments
/// (two on the double drawer). Items of other types are refused.
/// </summary>
public class ItemDrawer : MonoBehaviour
{
    private const string ClearTypeRpc = "SimpleItemDrawer_ClearType";
    private const string ClearTypeResultRpc = "SimpleItemDrawer_ClearTypeResult";

    /// <summary>
    /// How many item-type compartments the drawer has: 1 for the single drawer, 2 for the double one.
    /// Set by the piece builder right after adding the component.
    /// </summary>
    public int slotCount = 1;

    private static readonly string[] TypeKeys = { "SimpleItemDrawer_type", "SimpleItemDrawer_type2" };

// Maps a container's inventory to its ItemDrawer, so drawer behaviour can apply to inventories reached
// without holding a reference to the container.
private static readonly ConditionalWeakTable<Inventory, ItemDrawer> byInventory = new();

    // Icon lookups scan the prefab list; cached per item type - null when no prefab matches.
    private static readonly Dictionary<string, Sprite?> iconByType = new();

    // Shader properties set on the frame while highlighted: ids looked up once.
    private static readonly int ColorId = Shader.PropertyToID("_Color");
    private static readonly int EmissionId = Shader.PropertyToID("_EmissionColor");

    // WearNTear.GetSupportColorValue gives the support value used for the vanilla support tint
    // (red to green); Highlight below reproduces the same tint for the drawer frame.
    private static readonly Func<WearNTear, float>? supportColorValue = CreateSupportColorValue();

    private Container? container;
    private ZNetView? nview;
    private Image?[] icons = null!;
    private Image?[] halos = null!;
    private TMP_Text?[]? countTexts;
    private GameObject? frameGroup;

    /// <summary>
    /// The <c>ItemDrawer</c> owning <paramref name="inventory"/>, or null when none does.
    /// </summary>
    internal static ItemDrawer? Get(Inventory? inventory)
    {
        return inventory != null && byInventory.TryGetValue(inventory, out var drawer) ? drawer : null;
    }

    /// <summary>
    /// Wires up the container: RPCs, display objects, change tracking.
    /// Runs from the <c>Container.Awake</c> postfix once the container has an inventory.
    /// </summary>
    internal void Init(Container owner)
    {
        // Init can be reached again for the same component; the guard keeps the inventory from
        // being added to the table twice, which would throw, and keeps RPCs and the change handler
        // from being registered twice.
        if (container != null) return;
        container = owner;
        nview = GetComponent<ZNetView>();
        var inventory = owner.GetInventory();
        // From here on, the inventory patches treat this inventory as a drawer, so Accepts and the
        // labeled-item answers apply to it.
        byInventory.Add(inventory, this);
        nview.Register(ClearTypeRpc, RPC_ClearType);
        nview.Register<bool>(ClearTypeResultRpc, RPC_ClearTypeResult);

        // Arrays are sized from slotCount, so slotCount must be set before Init runs; a
        // compartment whose display objects are missing keeps null entries and is skipped on
        // refresh.
        icons = new Image[slotCount];
        halos = new Image[slotCount];
        countTexts = new TMP_Text[slotCount];
        for (int i = 0; i < slotCount; i++)
        {
            var slot = transform.Find("ItemDrawerDisplay/" + DrawerPrefab.SlotName(i));
            if (slot == null) continue;
            icons[i] = slot.Find("Icon")?.GetComponent<Image>();
            halos[i] = slot.Find("Halo")?.GetComponent<Image>();
            countTexts[i] = slot.Find("Count")?.GetComponent<TMP_Text>();
        }

        // Every change to the contents redraws icons and counts, and a tag-less compartment may
        // change its derived type as items come and go.
        inventory.m_onChanged += RefreshDisplay;
        RefreshDisplay();
    }

    /// <summary>
    /// Resolves WearNTear's GetSupportColorValue into a reusable delegate through Harmony, so the drawer
    /// can reproduce the support tint; null when the method is missing or cannot be bound, in which case
    /// the frame keeps a plain blue tint.
    /// </summary>
    private static Func<WearNTear, float>? CreateSupportColorValue()
    {
        var method = AccessTools.Method(typeof(WearNTear), "GetSupportColorValue");
        if (method == null) return null;
        try
        {
            // Any failure to bind is treated like a missing method, and the frame then falls back
            // to the plain blue accent.
            return AccessTools.MethodDelegate<Func<WearNTear, float>>(method);
        }
        catch (Exception)
        {
            return null;
        }
    }

    // Replaces the vanilla highlight for drawers: tints the "New/Frame" object with the support color
    // and resets it shortly after unless highlighted again. Returns false when there is no frame to tint.
    internal bool Highlight(WearNTear wnt)
    {
        if (frameGroup == null)
        {
            var frame = transform.Find("New/Frame");
            if (frame == null || MaterialMan.instance == null) return false;
            frameGroup = frame.gameObject;
        }
        var accent = new Color(0.6f, 0.8f, 1f);
        // -1 marks "no support value", so the blue accent stays unchanged.
        float value = supportColorValue != null ? supportColorValue(wnt) : -1f;
        if (value >= 0f)
        {
            // Hue from red (unsupported) to green (supported), with saturation and brightness easing off
            Color.RGBToHSV(Color.Lerp(Color.red, Color.green, value), out var h, out _, out _);
            // For example, value 0 gives pure red at saturation 1 and brightness 1.2, and value 1
            // gives green at saturation 0.5 and brightness 0.9.
            accent = Color.HSVToRGB(h, Mathf.Lerp(1f, 0.5f, value), Mathf.Lerp(1.2f, 0.9f, value));
        }
        MaterialMan.instance.SetValue(frameGroup, EmissionId, accent * 0.4f, false);
        MaterialMan.instance.SetValue(frameGroup, ColorId, accent, false);
        // A repeated highlight pushes the reset back, so while it keeps being highlighted the tint
        // stays and is cleared 0.2 s after the last call.
        CancelInvoke(nameof(ResetHighlight));
        Invoke(nameof(ResetHighlight), 0.2f);
        return true;
    }

    private void ResetHighlight()
    {
        if (frameGroup == null || MaterialMan.instance == null) return;
        MaterialMan.instance.ResetValue(frameGroup, ColorId);
        MaterialMan.instance.ResetValue(frameGroup, EmissionId);
    }

    private void Start()
    {
        RefreshDisplay();
    }

    private void RefreshDisplay()
    {
        // countTexts is only set by Init, so Start before Init does nothing here.
        if (countTexts is null) return; // Not initialized yet; Init runs this again.
        var types = Types();
        for (int i = 0; i < slotCount; i++)
        {
            var icon = types[i] != null ? GetIcon(types[i]!) : null;
            if (icons[i] != null)
            {
                icons[i].sprite = icon;
                icons[i].enabled = icon != null;
            }
            if (halos[i] != null) halos[i].enabled = icon != null;
            // Compartments without a type show "" rather than a 0 count.
            if (countTexts[i] != null)
            {
                DrawerPrefab.PrepareCountText(countTexts[i]);
                countTexts[i].text = types[i] == null ? "" : CountItems(types[i]!).ToString("N0", CultureInfo.InvariantCulture);
            }
        }
        DrawerPrefab.FitCounts(countTexts);
    }

    // Prefer an icon from an item currently stored, else one from the prefab database for empty types.
    private Sprite? GetIcon(string type)
    {
        // A live item's icon takes precedence and is not cached, because it comes from the stored
        // item itself.
        foreach (var item in Inventory.GetAllItems())
        {
            if (item.m_shared.m_name == type) return item.GetIcon();
        }
        if (iconByType.TryGetValue(type, out var cached)) return cached;
        Sprite? icon = null;
        if (ObjectDB.instance != null)
        {
            foreach (var prefab in ObjectDB.instance.m_items)
            {
                var itemDrop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                if (itemDrop != null && itemDrop.m_itemData.m_shared.m_name == type)
                {
                    icon = itemDrop.m_itemData.GetIcon();
                    break;
                }
            }
        }
        // Null results are cached too, or every refresh would rescan all prefabs.
        iconByType[type] = icon;
        return icon;
    }

    /// <summary>
    /// Valid only after Init has set container; the members that use it assume that.
    /// </summary>
    private Inventory Inventory => container!.GetInventory();

    /// <summary>
    /// The stored tag of <paramref name="slot"/>, or "" when unset.
    /// </summary>
    private string StoredType(int slot) => nview != null && nview.IsValid() ? nview.GetZDO().GetString(TypeKeys[slot]) : "";

    /// <summary>
    /// Every compartment's item type.
    /// </summary>
    /// <remarks>
    /// Stored tags are authoritative; unset ones are filled from the contents in inventory order,
    /// each new type into the first free compartment. Compartments left without a type stay null.
    /// </remarks>
    internal string?[] Types()
    {
        var result = new string?[slotCount];
        bool unset = false;
        for (int i = 0; i < slotCount; i++)
        {
            string stored = StoredType(i);
            if (string.IsNullOrEmpty(stored)) unset = true;
            else result[i] = stored;
        }
        // When every compartment has a stored tag, the contents are never consulted, so items
        // cannot change a tagged compartment's type.
        if (!unset) return result;
        foreach (var item in Inventory.GetAllItems())
        {
            string name = item.m_shared.m_name;
            // Each item name is placed once; for example, with slots [null, "A"] and contents A,
            // B, C, the result becomes ["B", "A"] and C is ignored because no slot is free.
            if (Array.IndexOf(result, name) >= 0) continue;
            int free = Array.IndexOf(result, null);
            if (free < 0) break;
            result[free] = name;
        }
        return result;
    }

    /// <summary>
    /// Whether <paramref name="item"/> may enter the drawer: it must be stackable and either match a
    /// compartment's type or find a compartment without one.
    /// </summary>
    internal bool Accepts(ItemDrop.ItemData item)
    {
        // Items with a stack size of 1 or less are refused even when a compartment is free.
        if (item.m_shared.m_maxStackSize <= 1) return false;
        string[] types = Types();
        return Array.IndexOf(types, item.m_shared.m_name) >= 0 || Array.IndexOf(types, null) >= 0;
    }

    /// <summary>
    /// Tells the local player why <paramref name="item"/> was refused.
    /// </summary>
    internal void ShowRejection(ItemDrop.ItemData item)
    {
        var player = Player.m_localPlayer;
        if (player == null) return;
        string message;
        if (item.m_shared.m_maxStackSize <= 1)
        {
            message = "$itemdrawer_msg_not_stackable";
        }
        else
        {
            // A stackable item is only refused when every compartment has a type.
            var types = Types();
            var loc = Localization.instance;
            // Reached only for stackable items that Accepts refused, so every type is set and the
            // null-forgiving index is sound; with two slots, both entries are non-null for the
            // same reason.
            message = slotCount == 1
                ? loc.Localize("$itemdrawer_msg_wrong_type", loc.Localize(types[0]!))
                : loc.Localize("$itemdrawer_msg_wrong_types", loc.Localize(types[0]), loc.Localize(types[1]));
        }
        player.Message(MessageHud.MessageType.Center, message);
    }

    /// <summary>
    /// Total stack count of <paramref name="type"/> across the drawer.
    /// </summary>
    private int CountItems(string type)
    {
        int count = 0;
        foreach (var item in Inventory.GetAllItems())
        {
            if (item.m_shared.m_name == type) count += item.m_stack;
        }
        return count;
    }

    /// <summary>
    /// Whether a compartment's stored tag labels this drawer as holding <paramref name="sharedName"/>.
    /// </summary>
    internal bool IsLabeledFor(string sharedName)
    {
        for (int i = 0; i < slotCount; i++)
        {
            if (StoredType(i) == sharedName) return true;
        }
        return false;
    }

    /// <summary>
    /// Whether a compartment has a stored tag that no items back - such a tag can be cleared.
    /// </summary>
    private bool IsClearable(int slot)
    {
        string type = StoredType(slot);
        // A tag with items still behind it is never clearable, so clearing cannot orphan stored
        // items.
        return !string.IsNullOrEmpty(type) && CountItems(type) == 0;
    }

    /// <summary>
    /// Whether any compartment is clearable - the gate for the hover prompt.
    /// </summary>
    internal bool CanClearType
    {
        get
        {
            for (int i = 0; i < slotCount; i++)
            {
                if (IsClearable(i)) return true;
            }
            return false;
        }
    }

    /// <summary>
    /// The hover prompt's action text, matching the compartment count.
    /// </summary>
    internal string ClearTypeHint => slotCount == 1 ? "$itemdrawer_clear_type" : "$itemdrawer_clear_types";

    /// <summary>
    /// The message for pressing the key without anything clearable.
    /// </summary>
    private string NothingToClearMessage =>
        slotCount == 1 ? "$itemdrawer_msg_not_empty" : "$itemdrawer_msg_no_empty_type";

    /// <summary>
    /// Whether the drawer holds any items.
    /// </summary>
    internal bool HasItems => container != null && Inventory.NrOfItems() > 0;

    // Called before the container saves: the owner stores the types derived from the contents into
    // compartments that have no tag yet.
    internal void StoreTypesFromContents()
    {
        // Only the ZDO owner writes tags; other clients skip this, and their derived types are
        // stored once the owner saves.
        if (!nview!.IsOwner()) return;
        var types = Types();
        for (int i = 0; i < slotCount; i++)
        {
            if (types[i] != null && string.IsNullOrEmpty(StoredType(i))) nview.GetZDO().Set(TypeKeys[i], types[i]);
        }
    }

    /// <summary>
    /// Client side of the clear action: checks the drawer's guard stone, reports when nothing is
    /// clearable, and otherwise asks the owner to clear.
    /// </summary>
    internal void RequestClearType(Player player)
    {
        // Without access, the key press is silently ignored; the hover prompt uses the same check
        // without a flash.
        if (container!.m_checkGuardStone && !PrivateArea.CheckAccess(transform.position, 0f, true, false)) return;
        if (!CanClearType)
        {
            // An empty drawer with nothing clearable shows no message.
            if (Inventory.NrOfItems() > 0)
                player.Message(MessageHud.MessageType.Center, NothingToClearMessage);
            return;
        }
        nview!.InvokeRPC(ClearTypeRpc);
    }

    private void RPC_ClearType(long sender)
    {
        // Non-owners ignore the request; the clear is checked again here because the contents may
        // have changed since the client checked.
        if (!nview!.IsOwner()) return;
        bool cleared = false;
        for (int i = 0; i < slotCount; i++)
        {
            if (!IsClearable(i)) continue;
            nview.GetZDO().Set(TypeKeys[i], "");
            cleared = true;
        }
        if (cleared) RefreshDisplay();
        // The reply goes only to the requester, which then shows the result message.
        nview.InvokeRPC(sender, ClearTypeResultRpc, cleared);
    }

    private void RPC_ClearTypeResult(long sender, bool cleared)
    {
        var player = Player.m_localPlayer;
        if (player != null)
            player.Message(MessageHud.MessageType.Center, cleared ? "$itemdrawer_msg_type_cleared" : NothingToClearMessage);
    }
}
