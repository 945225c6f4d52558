using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace SimpleItemDrawer;

[HarmonyPatch(typeof(Container), "Awake")]
static class ContainerAwakePatch
{
    static void Postfix(Container __instance)
    {
        var drawer = __instance.GetComponent<ItemDrawer>();
        // Drawers whose container has no inventory yet are skipped, because Init needs it to
        // register with the lookup table.
        if (drawer != null && __instance.GetInventory() != null) drawer.Init(__instance);
    }
}

[HarmonyPatch(typeof(Container), "Save")]
static class ContainerSavePatch
{
    /// <summary>
    /// Runs before the save, so the derived tags are saved together with the contents.
    /// </summary>
    static void Prefix(Container __instance) => __instance.GetComponent<ItemDrawer>()?.StoreTypesFromContents();
}

[HarmonyPatch(typeof(Piece), nameof(Piece.CanBeRemoved))]
static class PieceCanBeRemovedPatch
{
    static void Postfix(Piece __instance, ref bool __result)
    {
        // Only a removal that vanilla would allow is refused here; refusals for other reasons are
        // left alone and do not set DrawerRefused.
        if (!__result) return;
        var drawer = __instance.GetComponent<ItemDrawer>();
        if (drawer == null || !drawer.HasItems) return;
        __result = false;
        if (PlayerRemovePiecePatch.Active) PlayerRemovePiecePatch.DrawerRefused = true;
    }
}

// Marks the span of Player.RemovePiece, so a refusal caused by a non-empty drawer during it can
// reword the vanilla "cant remove now" message.
[HarmonyPatch(typeof(Player), "RemovePiece")]
static class PlayerRemovePiecePatch
{
    internal static bool Active;
    internal static bool DrawerRefused;
    /// <summary>
    /// DrawerRefused is reset per removal so an earlier refusal cannot reword an unrelated message.
    /// </summary>
    static void Prefix() { Active = true; DrawerRefused = false; }
    /// <summary>
    /// Runs once the patched method completes, even when it throws, closing the span Prefix opened.
    /// </summary>
    static void Finalizer() { Active = false; DrawerRefused = false; }
}

// While a removal is refused because the drawer still holds items, the vanilla refusal message is
// replaced with one asking to empty the drawer.
[HarmonyPatch(typeof(Player), nameof(Player.Message))]
static class PlayerMessagePatch
{
    static void Prefix(ref string msg)
    {
        // Only the vanilla "cant remove now" message is reworded, and only within a RemovePiece
        // span where a drawer caused the refusal.
        if (PlayerRemovePiecePatch.DrawerRefused && msg == "$msg_cantremovenow")
            msg = "$itemdrawer_msg_not_empty";
    }
}

[HarmonyPatch(typeof(WearNTear), nameof(WearNTear.Highlight))]
static class WearNTearHighlightPatch
{
    /// <summary>
    /// Returning false skips the vanilla highlight; when a drawer has no frame to tint, the vanilla
    /// highlight runs instead.
    /// </summary>
    static bool Prefix(WearNTear __instance) => __instance.GetComponent<ItemDrawer>()?.Highlight(__instance) != true;
}

[HarmonyPatch(typeof(Container), nameof(Container.GetHoverText))]
static class ContainerHoverTextPatch
{
    /// <summary>
    /// Runs after other postfixes, so the prompt is appended to the end of the final hover text.
    /// </summary>
    [HarmonyPriority(Priority.Last)]
    static void Postfix(Container __instance, ref string __result)
    {
        var drawer = __instance.GetComponent<ItemDrawer>();
        if (drawer == null || !drawer.CanClearType) return;
        if (__instance.m_checkGuardStone && !PrivateArea.CheckAccess(__instance.transform.position, 0f, false, false)) return;
        __result += Localization.instance.Localize("\n[<color=yellow><b>" + Plugin.ClearTypeKeyLabel +
            "</b></color>] " + drawer.ClearTypeHint);
    }
}

// Every AddItem overload refuses items the drawer does not accept.
[HarmonyPatch]
static class InventoryAddItemPatch
{
    static IEnumerable<MethodBase> TargetMethods()
    {
        yield return AccessTools.Method(typeof(Inventory), nameof(Inventory.AddItem), new[] { typeof(ItemDrop.ItemData) });
        yield return AccessTools.Method(typeof(Inventory), nameof(Inventory.AddItem), new[] { typeof(ItemDrop.ItemData), typeof(Vector2i) });
        yield return AccessTools.Method(typeof(Inventory), nameof(Inventory.AddItem), new[] { typeof(ItemDrop.ItemData), typeof(int), typeof(int), typeof(int), typeof(bool) });
    }

    static bool Prefix(Inventory __instance, ItemDrop.ItemData item, ref bool __result)
    {
        var drawer = ItemDrawer.Get(__instance);
        if (drawer == null || drawer.Accepts(item)) return true;
        // The skipped AddItem reports failure to the caller instead of adding the item.
        __result = false;
        return false;
    }
}

// Drawers report no room for items they do not accept.
[HarmonyPatch(typeof(Inventory), nameof(Inventory.CanAddItem), new[] { typeof(ItemDrop.ItemData), typeof(int) })]
static class InventoryCanAddItemPatch
{
    static void Postfix(Inventory __instance, ItemDrop.ItemData item, ref bool __result)
    {
        // A negative result is kept; the postfix only turns a yes into a no.
        if (!__result) return;
        var drawer = ItemDrawer.Get(__instance);
        if (drawer != null && !drawer.Accepts(item)) __result = false;
    }
}

// A drawer labeled for an item type answers as having that item even while empty.
[HarmonyPatch(typeof(Inventory), nameof(Inventory.HaveItem), new[] { typeof(string), typeof(bool) })]
static class InventoryHaveItemPatch
{
    static void Postfix(Inventory __instance, string name, ref bool __result)
    {
        // The label answers for a drawer only when vanilla found no such item, so a labeled empty
        // drawer counts for station checks.
        if (__result) return;
        var drawer = ItemDrawer.Get(__instance);
        if (drawer != null && drawer.IsLabeledFor(name)) __result = true;
    }
}

// Likewise for lookups by name: a drawer labeled for the type answers as containing it.
[HarmonyPatch(typeof(Inventory), nameof(Inventory.ContainsItemByName))]
static class InventoryContainsItemByNamePatch
{
    static void Postfix(Inventory __instance, string name, ref bool __result)
    {
        if (__result) return;
        var drawer = ItemDrawer.Get(__instance);
        if (drawer != null && drawer.IsLabeledFor(name)) __result = true;
    }
}

/// <summary>
/// Refuses the move when the target drawer does not accept the item, with a reason message.
/// </summary>
[HarmonyPatch(typeof(Inventory), nameof(Inventory.MoveItemToThis), new[] { typeof(Inventory), typeof(ItemDrop.ItemData) })]
static class InventoryMoveItemToThisPatch
{
    static bool Prefix(Inventory __instance, ItemDrop.ItemData item)
    {
        var drawer = ItemDrawer.Get(__instance);
        if (drawer == null || drawer.Accepts(item)) return true;
        drawer.ShowRejection(item);
        return false;
    }
}

// Drops into a drawer, and swaps that would send the target item back into a source drawer, are
// refused before anything changes, with a reason.
[HarmonyPatch(typeof(InventoryGrid), "DropItem")]
static class InventoryGridDropItemPatch
{
    static bool Prefix(InventoryGrid __instance, Inventory fromInventory, ItemDrop.ItemData item, int amount, Vector2i pos, ref bool __result)
    {
        var inventory = __instance.GetInventory();
        var target = inventory.GetItemAt(pos.x, pos.y);
        // Dropping an item onto itself changes nothing, so it skips both checks.
        if (ReferenceEquals(target, item)) return true;
        var drawer = ItemDrawer.Get(inventory);
        if (drawer != null && !drawer.Accepts(item))
        {
            drawer.ShowRejection(item);
            __result = false;
            return false;
        }
        // Mirrors when a full-stack drop swaps rather than merges: different names, different
        // quality on a quality item, or a non-stackable target. The target then moves into the
        // source inventory and must pass that drawer's check.
        bool swapsIn = target != null && item.m_stack == amount &&
            (target.m_shared.m_name != item.m_shared.m_name ||
             (item.m_shared.m_maxQuality > 1 && target.m_quality != item.m_quality) ||
             target.m_shared.m_maxStackSize == 1);
        if (swapsIn)
        {
            var sourceDrawer = ItemDrawer.Get(fromInventory);
            if (sourceDrawer != null && !sourceDrawer.Accepts(target!))
            {
                sourceDrawer.ShowRejection(target!);
                __result = false;
                return false;
            }
        }
        return true;
    }
}
