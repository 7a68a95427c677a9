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
                // shot damage fx fy fz: a hit on the local player as the game lands one: a push on the hip and damage
                case "shot":
                    World.Local.RPCA_AddForceToBodyParts(new[] { (int)BodypartType.Hip }, new[] { Vec(a, 2) });
                    World.Local.TakeDamage(N(a[1]));
                    break;
                // prop name x y z sx sy sz [mass=kg]: a loose box on layer Prop with a rigidbody
                case "prop":
                {
                    var rb = World.Box(a[1], Vec(a, 2), Vec(a, 5), Quaternion.identity, "Prop").AddComponent<Rigidbody>();
                    rb.mass = N(Opt(a, "mass", "10"));
                    break;
                }
                // trampoline x y z: a 3 m square pad, 0.3 m thick, whose top (the bouncing surface) is at y
                case "trampoline":
                {
                    var pad = World.Box("Trampoline", Vec(a, 1) - Vector3.up * 0.15f, new Vector3(3f, 0.3f, 3f), Quaternion.identity, "Default");
                    var t = pad.AddComponent<Trampoline>();
                    t.rig = pad.AddComponent<Rigidbody>();
                    t.rig.isKinematic = true;
                    t.jumpSFX = new[] { ScriptableObject.CreateInstance<SFX_Instance>() };
                    t.jumpSFX[0].name = "trampoline_jump";
                    t.jumpSFX_Medium = t.jumpSFX_Big = t.jumpSFX;
                    break;
                }
                // blackhole x y z [force]: a black hole 4 m across with a core 0.4 of that
                case "blackhole":
                {
                    var bh = new GameObject("BlackHole");
                    bh.transform.position = Vec(a, 1);
                    var hole = bh.AddComponent<BlackHole>();
                    hole.scale = new GameObject("Scale").transform;
                    hole.scale.SetParent(bh.transform, false);
                    hole.scale.localScale = Vector3.one * 4f;
                    hole.inner = new GameObject("Inner").transform;
                    hole.inner.SetParent(hole.scale, false);
                    hole.inner.localScale = Vector3.one * 0.4f;
                    if (a.Count > 4) hole.force = N(a[4]);
                    break;
                }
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
