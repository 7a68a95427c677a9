// Stand-in for the host program: scenario commands for the game's objects (items, monsters, props).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Host
{
    public partial class Runner
    {
        private void Check(bool ok, string what)
        {
            if (!ok) throw new ArgumentException(what + " was refused");
        }

        private void Extra(string c, List<string> a)
        {
            switch (c)
            {
                case "give": Check(GameItemsStandIn.GiveItem(string.Join(" ", a.Skip(1))), c); break;
                case "select": GameItemsStandIn.SelectSlot(int.Parse(a[1])); break;
                case "buy": GameItemsStandIn.Buy(string.Join(" ", a.Skip(1))); break;
                case "money": GameItemsStandIn.Money = int.Parse(a[1]); break;
                case "inventory": Print(GameItemsStandIn.InventoryText()); break;
                case "shop": Print(GameItemsStandIn.ShopText()); break;
                case "pickups": Print(GameItemsStandIn.PickupsText()); break;
                case "water": World.Local.data.inWaterAmount = N(a[1]); break;
                case "pickup": Check(GameItemsStandIn.SpawnPickup(string.Join(" ", a.Skip(4)), Vec(a, 1)), c); break;
                default: throw new ArgumentException("unknown command " + c);
            }
        }
    }

    // The game's assets: item and deal databases, the shop.
    public static class Assets
    {
        public static void Build() => GameItemsStandIn.SetUp();
        public static void EquipPlayer(Player player) => GameItemsStandIn.SetUpPlayer(player);
    }
}
