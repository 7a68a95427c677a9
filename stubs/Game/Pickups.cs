// Stand-in for the host game: interactables, item pickups lying in the world and the pickup handler.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;
using Zorro.Core;

public class Interactable : MonoBehaviour
{
    public virtual string HoverText => name;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual bool IsValid(Player player)
    {
        return player != null && !player.data.dead && isActiveAndEnabled;
    }

    public virtual void Interact(Player player)
    {
    }
}

// An item lying in the world: the item's own object with a rigidbody, its collider on and a view.
public class Pickup : Interactable
{
    public ItemInstance itemInstance;
    public PhotonView m_photonView;
    private bool removed;

    public override string HoverText => itemInstance != null && itemInstance.item != null ? itemInstance.item.GetLocalizedDisplayName() : name;

    // Into the first empty slot; the pickup goes away. Without room it stays.
    public override void Interact(Player player)
    {
        if (removed || itemInstance == null || itemInstance.item == null || !player.TryGetInventory(out var inventory)) return;
        var descriptor = new ItemDescriptor(itemInstance.item, itemInstance.instanceData);
        if (!inventory.TryAddItem(descriptor, out var slot))
        {
            GameItemsStandIn.Say("No room for " + HoverText);
            return;
        }
        GameItemsStandIn.Say("Picked up " + HoverText + " into slot " + (slot.SlotID + 1));
        if (m_photonView != null) m_photonView.RPC("RPC_Remove", RpcTarget.All);
        else RPC_Remove();
    }

    [PunRPC]
    public void RPC_Remove()
    {
        if (removed) return;
        removed = true;
        var handler = PickupHandler.Instance;
        if (handler != null) handler.m_pickup.Remove(this);
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        var handler = PickupHandler.Instance;
        if (handler != null) handler.m_pickup.Remove(this);
    }
}

public class PickupHandler : Singleton<PickupHandler>
{
    // View ids given to pickups (room objects made by this client).
    private static int nextViewID = 5001;

    public List<Pickup> m_pickup = new List<Pickup>();

    public Pickup CreatePickup(byte itemID, ItemInstanceData data, Vector3 pos, Quaternion rot, Vector3 vel, Vector3 angVel)
    {
        if (!ItemDatabase.TryGetItemFromID(itemID, out var item))
        {
            GameItemsStandIn.Say("Pickup: no item with id " + itemID);
            return null;
        }
        var go = item.itemObject != null ? Instantiate(item.itemObject) : new GameObject(item.name);
        go.name = "Pickup_" + item.name;
        go.SetActive(true);
        go.layer = LayerMask.NameToLayer("Item");
        go.transform.SetPositionAndRotation(pos, rot);
        go.transform.localScale = go.transform.localScale * item.groundSizeMultiplier;
        var box = go.GetComponent<BoxCollider>();
        if (box == null)
        {
            box = go.AddComponent<BoxCollider>();
            box.size = Vector3.one * 0.2f;
        }
        box.enabled = true;
        var rb = go.AddComponent<Rigidbody>();
        rb.mass = item.mass * item.groundMassMultiplier;
        rb.linearVelocity = vel;
        rb.angularVelocity = angVel;
        var view = go.AddComponent<PhotonView>();
        PhotonStandIn.RegisterView(view, nextViewID++, 0);
        var instance = go.GetComponent<ItemInstance>() ?? go.AddComponent<ItemInstance>();
        var pickup = go.AddComponent<Pickup>();
        pickup.m_photonView = view;
        pickup.itemInstance = instance;
        instance.Configure(item, data ?? new ItemInstanceData(Guid.NewGuid()), false, null);
        m_pickup.Add(pickup);
        GameItemsStandIn.Say("Pickup: " + item.GetLocalizedDisplayName() + " lies at " + GameItemsStandIn.Format(pos));
        return pickup;
    }
}

public static partial class GameItemsStandIn
{
    // A pickup of the item at a point in the level; false when there is no such item.
    public static bool SpawnPickup(string key, Vector3 pos)
    {
        var item = FindItem(key);
        if (item == null || PickupHandler.Instance == null)
        {
            Say("Spawn: no item '" + key + "'");
            return false;
        }
        var data = new ItemInstanceData(Guid.NewGuid());
        return PickupHandler.Instance.CreatePickup(item.id, data, pos, Quaternion.identity, Vector3.zero, Vector3.zero) != null;
    }

    // The pickups lying in the world, one per line.
    public static string PickupsText()
    {
        var handler = PickupHandler.Instance;
        if (handler == null || handler.m_pickup.Count == 0) return "no pickups";
        var lines = new List<string>();
        foreach (var p in handler.m_pickup)
            if (p != null) lines.Add(p.HoverText + " at " + Format(p.transform.position));
        return string.Join("\n", lines);
    }
}
