// Stand-in for the host game: the shop (purchasable items by category, the team's money) and item delivery.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zorro.Core;

public class ShopHandler : Singleton<ShopHandler>
{
    public int money = 1000;

    // What the shop sells, by category, in database order.
    public List<Item> GetItems()
    {
        return ItemDatabase.Instance.Objects.Where(i => i != null && i.purchasable)
            .OrderBy(i => (int)i.Category).ToList();
    }

    // Takes the price and delivers the item to the buyer; false when it is not sold or too dear.
    public bool BuyItem(Item item, Player buyer)
    {
        if (item == null || !item.purchasable)
        {
            GameItemsStandIn.Say("Shop: " + (item != null ? item.GetLocalizedDisplayName() : "that") + " is not for sale");
            return false;
        }
        if (money < item.price)
        {
            GameItemsStandIn.Say("Shop: not enough money for " + item.GetLocalizedDisplayName() + " ($" + item.price + ", you have $" + money + ")");
            return false;
        }
        money -= item.price;
        GameItemsStandIn.Say("Shop: bought " + item.GetLocalizedDisplayName() + " for $" + item.price + " ($" + money + " left)");
        GameItemsStandIn.Deliver(buyer, item, "bought");
        return true;
    }
}

public static partial class GameItemsStandIn
{
    public static int Money
    {
        get { return ShopHandler.Instance != null ? ShopHandler.Instance.money : 0; }
        set { if (ShopHandler.Instance != null) ShopHandler.Instance.money = value; }
    }

    // The shop's list, one line per item: "Items: Skateboard $400".
    public static string ShopText()
    {
        if (ShopHandler.Instance == null) return "no shop";
        var lines = new List<string> { "Shop ($" + Money + "):" };
        foreach (var it in ShopHandler.Instance.GetItems())
            lines.Add("  " + it.Category + ": " + it.GetLocalizedDisplayName() + " $" + it.price);
        return string.Join("\n", lines);
    }

    // Buys by name, display name, persistent id or id for the local player.
    public static bool Buy(string key)
    {
        var item = FindItem(key);
        if (ShopHandler.Instance == null || Player.localPlayer == null)
        {
            Say("Shop: no shop or no local player");
            return false;
        }
        if (item == null)
        {
            Say("Shop: no item '" + key + "'");
            return false;
        }
        return ShopHandler.Instance.BuyItem(item, Player.localPlayer);
    }

    // As the game delivers: into the first empty slot, otherwise (full, or refused) as a pickup at the player's feet.
    internal static void Deliver(Player p, Item item, string why)
    {
        var descriptor = new ItemDescriptor(item, new ItemInstanceData(Guid.NewGuid()));
        if (p.TryGetInventory(out var inv) && inv.TryAddItem(descriptor, out _)) return;
        Vector3 look = p.data.lookDirection;
        look.y = 0f;
        look = look.sqrMagnitude > 1e-6f ? look.normalized : Vector3.forward;
        Vector3 at = p.Center() + look * 0.6f + Vector3.down * 0.5f;
        Say(item.GetLocalizedDisplayName() + " (" + why + ") did not go into the inventory: it drops at your feet");
        p.RequestCreatePickup(item, descriptor.data, at, Quaternion.LookRotation(look));
    }
}
