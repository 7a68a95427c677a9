// Stand-in for the host game: the player's part in items (inventory, held item, slot keys, pickups, interaction).
using UnityEngine;

public partial class Player
{
    // How far and how squarely ahead an interactable may be for E to reach it.
    private const float InteractRange = 2.5f;

    public bool TryGetInventory(out PlayerInventory inventory)
    {
        inventory = GetComponent<PlayerInventory>();
        return inventory != null;
    }

    public void RequestCreatePickup(Item item, ItemInstanceData data, Vector3 pos, Quaternion rot)
    {
        if (item != null) RequestCreatePickup(item.id, data, pos, rot, Vector3.zero, Vector3.zero);
    }

    // The game asks the master client for a pickup; here this client is the room's only authority for pickups.
    public void RequestCreatePickup(byte itemID, ItemInstanceData data, Vector3 pos, Quaternion rot, Vector3 vel, Vector3 angVel)
    {
        var handler = PickupHandler.Instance;
        if (handler == null)
        {
            GameItemsStandIn.Say("Pickup: no PickupHandler in the scene");
            return;
        }
        handler.CreatePickup(itemID, data, pos, rot, vel, angVel);
    }

    // Every frame (PlayerInventory.Update): slot keys, the held item, E on the nearest interactable.
    internal void UpdateItems()
    {
        if (!TryGetInventory(out var inv)) return;
        bool canAct = IsLocal && GlobalInputHandler.CanTakeInput() && !HasLockedInput() && !data.dead;
        if (canAct)
        {
            for (int i = 0; i < inv.slots.Length && i < 9; i++)
                if (Input.GetKeyDown(KeyCode.Alpha1 + i))
                    data.selectedItemSlot = data.selectedItemSlot == i ? -1 : i;
        }
        UpdateHeldItem();
        if (canAct && input.interactWasPressed) TryInteract();
    }

    // Makes the hand hold what data.selectedItemSlot points at: the old instance goes, a new one is made.
    internal void UpdateHeldItem()
    {
        if (!TryGetInventory(out var inv)) return;
        int sel = data.selectedItemSlot;
        ItemDescriptor want = sel >= 0 && sel < inv.slots.Length && !data.dead ? inv.slots[sel].ItemInSlot : default;
        bool same = inv.heldItem != null && inv.heldSlot == sel && inv.heldFrom.item == want.item && inv.heldFrom.data == want.data;
        if (same) return;
        UnequipItem(inv);
        if (want.item != null && want.item.itemObject != null) EquipItem(inv, sel, want);
    }

    private void EquipItem(PlayerInventory inv, int slot, ItemDescriptor what)
    {
        Transform hand = refs.cameraPos != null ? refs.cameraPos : transform;
        var go = Object.Instantiate(what.item.itemObject, hand, false);
        go.name = what.item.name + " (held)";
        go.SetActive(true);
        var instance = go.GetComponent<ItemInstance>() ?? go.AddComponent<ItemInstance>();
        var target = new GameObject(what.item.name + "_AnimationTarget");
        target.transform.SetParent(hand, false);
        instance.itemBody = new ItemBody { animationTarget = target };
        inv.heldItem = instance;
        inv.heldTarget = target;
        inv.heldSlot = slot;
        inv.heldFrom = what;
        data.currentItem = instance;
        instance.Configure(what.item, what.data, IsLocal, refs.view);
        instance.ConfigItemPosition(this);
        instance.FollowBody();
        if (IsLocal) GameItemsStandIn.Say("Holding " + what.item.GetLocalizedDisplayName() + " (slot " + (slot + 1) + ")");
    }

    private void UnequipItem(PlayerInventory inv)
    {
        if (inv.heldItem != null)
        {
            foreach (var b in inv.heldItem.GetComponentsInChildren<ItemInstanceBehaviour>(true)) b.isHeldByMe = false;
            bool kept = inv.heldSlot >= 0 && inv.heldSlot < inv.slots.Length && inv.slots[inv.heldSlot].ItemInSlot.data == inv.heldFrom.data;
            if (IsLocal && kept && inv.heldFrom.item != null) GameItemsStandIn.Say("Put away " + inv.heldFrom.item.GetLocalizedDisplayName());
            Object.Destroy(inv.heldItem.gameObject);
        }
        if (inv.heldTarget != null) Object.Destroy(inv.heldTarget);
        inv.heldItem = null;
        inv.heldTarget = null;
        inv.heldSlot = -1;
        inv.heldFrom = default;
        data.currentItem = null;
    }

    // Every frame after movement (PlayerInventory.LateUpdate): the held item takes its hold pose.
    internal void PlaceHeldItem()
    {
        if (!TryGetInventory(out var inv) || inv.heldItem == null) return;
        inv.heldItem.ConfigItemPosition(this);
        inv.heldItem.FollowBody();
    }

    // E: the nearest interactable within reach ahead is used if it is valid for this player; a refused one stays.
    private void TryInteract()
    {
        Vector3 from = Center();
        Vector3 look = data.lookDirection;
        look.y = 0f;
        look = look.sqrMagnitude > 1e-6f ? look.normalized : transform.forward;
        Interactable best = null;
        float bestDist = float.MaxValue;
        foreach (var it in Object.FindObjectsOfType<Interactable>())
        {
            Vector3 to = it.transform.position - from;
            float dist = to.magnitude;
            if (dist > InteractRange || dist >= bestDist) continue;
            Vector3 flat = new Vector3(to.x, 0f, to.z);
            if (flat.magnitude > 0.6f && Vector3.Dot(flat.normalized, look) < 0.2f) continue;
            best = it;
            bestDist = dist;
        }
        if (best == null) return;
        if (!best.IsValid(this))
        {
            GameItemsStandIn.Say("Can't pick up " + best.HoverText);
            return;
        }
        best.Interact(this);
    }
}

public static partial class GameItemsStandIn
{
    // The local player's held item: the size of its model and of its collider in the world, and how far apart their centres are.
    public static string HeldText()
    {
        var p = Player.localPlayer;
        if (p == null || !p.TryGetInventory(out var inv) || inv.heldItem == null) return "held: nothing";
        Bounds? model = null;
        foreach (var r in inv.heldItem.GetComponentsInChildren<MeshRenderer>())
            if (r.enabled) { var b = model ?? r.bounds; b.Encapsulate(r.bounds); model = b; }
        var box = inv.heldItem.GetComponent<BoxCollider>();
        string text = "held: " + inv.heldItem.item.GetLocalizedDisplayName();
        if (model.HasValue) text += " model size " + Format(model.Value.size);
        if (box != null) text += " collider size " + Format(box.bounds.size) +
            (model.HasValue ? " centres apart " + (box.bounds.center - model.Value.center).magnitude.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : "");
        return text;
    }
}
