// Stand-in for the host program: scenario commands for the game's objects (items, monsters, props).
using System;
using System.Collections.Generic;
using System.IO;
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
                case "held": Print(GameItemsStandIn.HeldText()); break;
                case "monster":
                case "player":
                {
                    // monster name x y z [yaw=deg] [chase=speed] [target=name]: a monster (chasing the local player, or the
                    // named one, when given a speed);
                    // player name x y z [yaw=deg]: another player, not networked.
                    var p = World.BuildPlayer(a[1], Vec(a, 2), N(Opt(a, "yaw", "0")), c == "monster", 0);
                    string chase = Opt(a, "chase");
                    if (chase != null)
                    {
                        var bot = p.GetComponent<Bot>();
                        bot.targetPlayer = Opt(a, "target") != null ? World.Find(Opt(a, "target")) : World.Local;
                        bot.chaseSpeed = N(chase);
                    }
                    Print(c + " " + p.name + " at " + V(Vec(a, 2)) + (chase != null ? " chasing " + (Opt(a, "target") ?? "you") + " at " + chase + " m/s" : ""));
                    break;
                }
                // itemdata slot Entry field value: a field of a data entry of the item in a slot (0-based)
                case "itemdata": GameItemsStandIn.SetItemData(int.Parse(a[1]), a[2], a[3], a[4]); break;
                // walk name speed [yaw=deg]: another player walks along its look at that speed (0 stops)
                case "walk":
                {
                    var p = World.Find(a[1]);
                    float speed = N(a[2]);
                    if (Opt(a, "yaw") != null) p.data.playerLookValues = new Vector2(N(Opt(a, "yaw")), 0f);
                    p.input.movementInput = new Vector2(0f, speed > 0f ? 1f : 0f);
                    p.input.sprintIsPressed = speed > 0f;
                    p.refs.controller.sprintSpeed = speed;
                    break;
                }
                // damage amount [name]: the game's damage call on the local player or the named one
                case "damage": (a.Count > 2 ? World.Find(a[2]) : World.Local).CallTakeDamage(N(a[1])); break;
                case "record": // record start [self=off: the holder is not filmed] | record stop
                    if (a[1].ToLowerInvariant() == "stop") Check(GameItemsStandIn.StopRecording(), c);
                    else
                    {
                        VideoCamera.FilmHolder = Opt(a, "self", "on") != "off";
                        Check(GameItemsStandIn.StartRecording(), c);
                    }
                    break;
                case "upload": GameItemsStandIn.UploadVideo(); break;
                case "nick": Photon.Pun.PhotonNetwork.LocalPlayer.NickName = string.Join(" ", a.Skip(1)); break;
                case "deals": Print(GameItemsStandIn.DealsText()); break;
                case "deal":
                    switch (a[1].ToLowerInvariant())
                    {
                        case "offer": Check(GameItemsStandIn.OfferDeal(a[2], a.Count > 3 ? a[3] : null), c); break;
                        case "complete": GameItemsStandIn.CompleteDeal(); break;
                        case "fail": GameItemsStandIn.FailDeal(); break;
                        default: throw new ArgumentException("deal offer|complete|fail");
                    }
                    break;
                default: if (!Net(c, a)) throw new ArgumentException("unknown command " + c); break;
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
