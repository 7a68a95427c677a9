// Stand-in for the host game: the player's inventory (slots, adding and removing items, the equipped emote).
using System.Runtime.CompilerServices;
using UnityEngine;

// An item together with its instance data, as it sits in a slot; default when the slot is empty.
public struct ItemDescriptor
{
    public Item item;
    public ItemInstanceData data;

    public ItemDescriptor(Item item, ItemInstanceData data)
    {
        this.item = item;
        this.data = data;
    }
}

public class InventorySlot
{
    public int SlotID;
    public ItemDescriptor ItemInSlot;

    public InventorySlot(int slotID)
    {
        SlotID = slotID;
    }

    public bool IsEmpty => ItemInSlot.item == null;

    public void Add(ItemDescriptor descriptor) => ItemInSlot = descriptor;

    public void Clear() => ItemInSlot = default;
}

// On the player. Update and LateUpdate drive the held item and interaction (Player, PlayerItems.cs).
public class PlayerInventory : MonoBehaviour
{
    public const int SlotCount = 4;

    public InventorySlot[] slots = NewSlots();
    public Item emote;

    // The instance in the hand and what it was made from.
    internal ItemInstance heldItem;
    internal GameObject heldTarget;
    internal int heldSlot = -1;
    internal ItemDescriptor heldFrom;

    private Player player;

    private static InventorySlot[] NewSlots()
    {
        var s = new InventorySlot[SlotCount];
        for (int i = 0; i < s.Length; i++) s[i] = new InventorySlot(i);
        return s;
    }

    private Player Owner => player != null ? player : player = GetComponent<Player>();

    private bool Mine => Owner != null && Owner.IsLocal;

    // Puts the item into the first empty slot.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryAddItem(ItemDescriptor item, out InventorySlot slot)
    {
        slot = null;
        if (item.item == null) return false;
        foreach (var s in slots)
        {
            if (!s.IsEmpty) continue;
            s.Add(item);
            slot = s;
            if (Mine) GameItemsStandIn.Say("Inventory: " + item.item.GetLocalizedDisplayName() + " went into slot " + (s.SlotID + 1));
            return true;
        }
        return false;
    }

    public bool TryRemoveItemFromSlot(int slotID, out ItemDescriptor descriptor)
    {
        descriptor = default;
        if (slots == null || slotID < 0 || slotID >= slots.Length || slots[slotID].IsEmpty) return false;
        descriptor = slots[slotID].ItemInSlot;
        slots[slotID].Clear();
        if (Mine) GameItemsStandIn.Say("Inventory: " + descriptor.item.GetLocalizedDisplayName() + " left slot " + (slotID + 1));
        return true;
    }

    private void Update()
    {
        if (Owner != null) Owner.UpdateItems();
    }

    private void LateUpdate()
    {
        if (Owner != null) Owner.PlaceHeldItem();
    }

    private void OnDestroy()
    {
        if (heldItem != null) Destroy(heldItem.gameObject);
        if (heldTarget != null) Destroy(heldTarget);
    }
}

public static partial class GameItemsStandIn
{
    // Gives the local player an item (into the first empty slot, or at their feet); false when there is no such item.
    public static bool GiveItem(string key)
    {
        var item = FindItem(key);
        var p = Player.localPlayer;
        if (item == null || p == null)
        {
            Say("Give: no item '" + key + "'" + (p == null ? " or no local player" : ""));
            return false;
        }
        Deliver(p, item, "given");
        return true;
    }

    // Selects the local player's slot (0-based; -1 puts the item away), as the number keys do.
    public static void SelectSlot(int slot)
    {
        var p = Player.localPlayer;
        if (p == null) return;
        p.data.selectedItemSlot = slot;
        p.UpdateHeldItem();
    }

    // Sets a field of the local player's item's data entry in a slot (the entry is added when missing).
    public static void SetItemData(int slot, string entry, string field, string value)
    {
        if (!Player.localPlayer.TryGetInventory(out var inv) || inv.slots[slot].IsEmpty) throw new System.ArgumentException("slot " + slot + " is empty");
        var data = inv.slots[slot].ItemInSlot.data;
        var type = typeof(ItemDataEntry).Assembly.GetType(entry) ?? throw new System.ArgumentException("no entry type " + entry);
        var e = data.m_dataEntries.Find(x => x.GetType() == type);
        if (e == null) data.AddDataEntry(e = (ItemDataEntry)System.Activator.CreateInstance(type));
        var f = type.GetField(field) ?? throw new System.ArgumentException("no field " + field);
        f.SetValue(e, System.Convert.ChangeType(value, f.FieldType, System.Globalization.CultureInfo.InvariantCulture));
        Print("Item data: " + inv.slots[slot].ItemInSlot.item.name + " " + entry + "." + field + " = " + value);
    }

    // The slots as one line, e.g. "1: Skateboard [held] | 2: - | 3: - | 4: -".
    public static string InventoryText(Player p = null)
    {
        p = p ?? Player.localPlayer;
        if (p == null || !p.TryGetInventory(out var inv)) return "no inventory";
        var parts = new string[inv.slots.Length];
        for (int i = 0; i < inv.slots.Length; i++)
        {
            var it = inv.slots[i].ItemInSlot.item;
            parts[i] = (i + 1) + ": " + (it != null ? it.GetLocalizedDisplayName() : "-") + (p.data.selectedItemSlot == i ? " [held]" : "");
        }
        return string.Join(" | ", parts) + (inv.emote != null ? "  emote: " + inv.emote.name : "");
    }
}
