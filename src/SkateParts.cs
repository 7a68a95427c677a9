/*
 * Defines five board parts as shop items, registers them in the game's item database at runtime,
 * and installs them onto the player's skateboard. EnsureRegistered is called repeatedly. It adopts
 * database entries with a matching persistent id or builds new items through Create and
 * BuildObject, then passes the same database to SponsorItems. Each built object carries a
 * SkatePartBehaviour whose held and ground poses move the model and reshape the collider every
 * frame. A click while holding a part calls Install, which checks the held slot, removes the item
 * and writes upgrade flags or fuel into the board's item data.
 */
using System;
using BepInEx;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using ExitGames.Client.Photon;
using Zorro.Core;

namespace CWSkate
{
    /// <summary>
    /// Board parts sold as items. Wheels, a deck and the rocket kit are bolted onto the board from the held slot, and fuel
    /// refills the rocket. Every part has its own body, hand gizmo and collider.
    /// </summary>
    internal static class SkateParts
    {
        /// <summary>
        /// DefOf scans this table in order and returns the first match. Each Flag is a
        /// BoardUpgrades bit that is both the lookup key and the value written into the board's
        /// flags. Item starts unset and is filled by EnsureRegistered.
        /// </summary>
        public static readonly PartDef[] Defs = new PartDef[]
        {
            new PartDef { Flag = BoardUpgrades.SpeedWheels, PersistentId = "7e1c2a90-5b3d-4c8e-a1f2-0d9e8b7c6a51",
                NameEn = "Speed Wheels", NameRu = "Скоростные колёса", Price = 35, Kind = PartKind.Wheels,
                Color = new Color(1f, 0.38f, 0.12f) },
            new PartDef { Flag = BoardUpgrades.SoftWheels, PersistentId = "2b9d4f61-8a7e-4d3c-b5a0-6e1f2c3d4b72",
                NameEn = "Soft Wheels", NameRu = "Мягкие колёса", Price = 25, Kind = PartKind.Wheels,
                Color = new Color(0.4f, 0.9f, 0.45f) },
            new PartDef { Flag = BoardUpgrades.MapleDeck, PersistentId = "c4e8a1b3-6f2d-4e9a-8c7b-1a5d3f9e2c84",
                NameEn = "Maple Deck", NameRu = "Кленовая дека", Price = 45, Kind = PartKind.Deck,
                Color = new Color(0.93f, 0.76f, 0.5f) },
            new PartDef { Flag = BoardUpgrades.Rocket, PersistentId = "9a3f6c2e-1d4b-4b7a-9e8f-5c2a7d1e3b95",
                NameEn = "Rocket Booster", NameRu = "Ракетный ускоритель", Price = 120, Kind = PartKind.Rocket,
                Color = new Color(0.9f, 0.15f, 0.12f) },
            new PartDef { Flag = BoardUpgrades.FuelCan, PersistentId = "e5b2d8f4-3c1a-4f6e-a9d7-8b4c2e6f1a06",
                NameEn = "Rocket Fuel", NameRu = "Ракетное топливо", Price = 10, Kind = PartKind.Fuel,
                Color = new Color(1f, 0.75f, 0.1f) },
        };

        /// <summary>
        /// Shared inactive parent for every part template, created on the first BuildObject call
        /// and kept across scene loads.
        /// </summary>
        private static GameObject templateHolder;
        /// <summary>
        /// Countdown in unscaled seconds. It is consulted only once SponsorItems.Policy exists, so
        /// until then every call runs the full scan.
        /// </summary>
        private static float recheck;

        /// <summary>
        /// Matches by reference or by persistentID, so an Item instance that is not the stored one
        /// but has the same id still resolves. Returns null for a null or unknown item.
        /// </summary>
        public static PartDef DefOf(Item it)
        {
            if (it == null) return null;
            foreach (var d in Defs)
                if (d.Item == it || it.persistentID == d.PersistentId) return d;
            return null;
        }

        /// <summary>
        /// Uses exact equality, not a bit test, so a value with several bits set finds a def only
        /// if some Flag equals it exactly.
        /// </summary>
        public static PartDef DefOf(int flag)
        {
            foreach (var d in Defs) if (d.Flag == flag) return d;
            return null;
        }

        public static void EnsureRegistered()
        {
            // Nothing is registered until the skateboard item itself exists.
            if (SkateItem.Item == null) return;
            // Re-check every couple of seconds once the policy item exists.
            if (SponsorItems.Policy != null)
            {
                // With the 2-second reset below, at 60 fps roughly 120 calls return early between
                // scans.
                recheck -= Time.unscaledDeltaTime;
                if (recheck > 0f) return;
                recheck = 2f;
            }
            ItemDatabase db;
            // The instance lookup can throw before assets are ready; that is treated as not yet
            // available and retried on a later call.
            try { db = SingletonAsset<ItemDatabase>.Instance; } catch { return; }
            if (db == null || db.Objects == null) return;
            foreach (var d in Defs)
            {
                if (d.Item == null)
                {
                    // Adopt one that is already in the database, matched by its persistent id.
                    foreach (var it in db.Objects)
                    {
                        if (it != null && it.persistentID == d.PersistentId) { d.Item = it; break; }
                    }
                }
                if (d.Item == null)
                {
                    // The created item is stored in the def, so later calls adopt it instead of
                    // creating another.
                    d.Item = Create(d);
                    db.AddRuntimeEntry(d.Item);
                    SkatePlugin.Log.LogInfo("Board part registered: " + d.NameEn + ", id " + d.Item.id);
                }
                else if (!db.Objects.Contains(d.Item))
                {
                    // A known item that the database no longer lists is added again, so each
                    // completed call leaves all five parts listed.
                    db.AddRuntimeEntry(d.Item);
                }
            }
            // Sponsor items use the same throttle and the same database instance.
            SponsorItems.EnsureRegistered(db);
        }

        /// <summary>
        /// Builds a held, purchasable Tool-category item. The icon comes from an embedded image if
        /// one exists; otherwise it is generated from the part's colour and kind.
        /// </summary>
        private static Item Create(PartDef d)
        {
            var item = ScriptableObject.CreateInstance<Item>();
            item.name = d.NameEn;
            item.displayName = d.NameEn;
            item.icon = SkateArt.EmbeddedIcon(d.IconName) ?? SkateArt.PartIcon(d.Color, d.Kind);
            item.itemObject = BuildObject(d);
            item.itemType = Item.ItemType.Held;
            item.toolBudgetCost = 1;
            item.spawnable = false;
            item.mass = 1f;
            item.groundSizeMultiplier = 1f;
            item.groundMassMultiplier = 1f;
            item.holdPos = new Vector3(0.3f, -0.3f, 0.5f);
            item.holdRotation = Vector3.zero;
            item.persistentID = d.PersistentId;
            item.purchasable = true;
            item.Category = ShopItemCategory.Tool;
            item.price = d.Price;
            item.quantity = 0;
            // A ScriptableObject created at runtime has no asset referencing it, so this flag
            // keeps Unity's unused-asset unloading from freeing it.
            item.hideFlags = HideFlags.DontUnloadUnusedAsset;
            return item;
        }

        /// <summary>
        /// Builds an inactive template: a root holding a BoxCollider, SkatePartBehaviour and
        /// ItemInstance, a Model child made of primitives, and a HandGizmo with a Marker child.
        /// Each branch sets the held and ground poses plus a collider sized for the ground pose.
        /// </summary>
        private static GameObject BuildObject(PartDef d)
        {
            if (templateHolder == null)
            {
                templateHolder = new GameObject("CWSkate_PartTemplates");
                // Because the holder is inactive, templates parented under it never run their
                // behaviours.
                templateHolder.SetActive(false);
                templateHolder.hideFlags = HideFlags.HideAndDontSave;
                UnityEngine.Object.DontDestroyOnLoad(templateHolder);
            }
            var root = new GameObject("SkatePart_" + d.Flag);
            root.transform.SetParent(templateHolder.transform, false);
            var model = new GameObject("Model").transform;
            model.SetParent(root.transform, false);

            var col = root.AddComponent<BoxCollider>();
            var beh = root.AddComponent<SkatePartBehaviour>();
            beh.flag = d.Flag;
            if (d.Wheels)
            {
                // Two wheels on one axle under the deck, lying across the board and protruding on both sides.
                var tire = d.Flag == BoardUpgrades.SpeedWheels ? SkateArt.WheelSpeed : SkateArt.WheelSoft;
                // Unity's cylinder is 2 units tall, so a Y scale of 0.11 gives a 0.22-long axle
                // laid along X by the 90° Z rotation. Tires at x ±0.10, each 0.044 thick, reach
                // ±0.122, inside the collider's 0.28 width (±0.14).
                Part(model, PrimitiveType.Cylinder, Vector3.zero, new Vector3(0.012f, 0.11f, 0.012f),
                    Quaternion.Euler(0f, 0f, 90f), SkateArt.Metal);
                foreach (float x in new[] { 0.10f, -0.10f })
                    Part(model, PrimitiveType.Cylinder, new Vector3(x, 0f, 0f), new Vector3(0.075f, 0.022f, 0.075f),
                        Quaternion.Euler(0f, 0f, 90f), tire);
                beh.SetPoses(new Vector3(0f, 0.07f, 0.075f), Quaternion.identity,
                    new Vector3(0f, 0.038f, 0f), Quaternion.identity);
                col.size = new Vector3(0.28f, 0.08f, 0.08f);
                col.center = new Vector3(0f, 0.038f, 0f);
            }
            else if (d.Kind == PartKind.Rocket)
            {
                // Reuses the board's rocket builder, scaled up 1.4×.
                BoardVisual.BuildRocket(model, 1.4f);
                beh.SetPoses(new Vector3(0f, 0.09f, 0.075f), Quaternion.Euler(-90f, 0f, 0f),
                    new Vector3(0f, 0.06f, 0f), Quaternion.identity);
                col.size = new Vector3(0.13f, 0.13f, 0.46f);
                col.center = new Vector3(0f, 0.06f, 0.02f);
            }
            else if (d.Kind == PartKind.Fuel)
            {
                // A jerry can with a handle and a pour spout.
                Part(model, PrimitiveType.Cube, Vector3.zero, new Vector3(0.17f, 0.24f, 0.08f), Quaternion.identity, SkateArt.RocketRed);
                Part(model, PrimitiveType.Cube, new Vector3(-0.02f, 0.135f, 0f), new Vector3(0.09f, 0.025f, 0.03f), Quaternion.identity, SkateArt.Metal);
                Part(model, PrimitiveType.Cylinder, new Vector3(0.06f, 0.14f, 0f), new Vector3(0.025f, 0.03f, 0.025f),
                    Quaternion.Euler(0f, 0f, -25f), SkateArt.Metal);
                beh.SetPoses(new Vector3(0.02f, -0.11f, 0.06f), Quaternion.identity,
                    new Vector3(0f, 0.12f, 0f), Quaternion.identity);
                col.size = new Vector3(0.18f, 0.28f, 0.1f);
                col.center = new Vector3(0f, 0.14f, 0f);
            }
            else
            {
                // Deck is the only kind in Defs that reaches this branch. The held rotation turns
                // the deck's long Z axis to point up, so it is carried upright at the board's held
                // offset.
                Part(model, PrimitiveType.Cube, Vector3.zero, new Vector3(0.21f, 0.014f, 0.78f), Quaternion.identity, SkateArt.Maple);
                beh.SetPoses(SkateboardItemBehaviour.HeldOffset,
                    Quaternion.LookRotation(Vector3.up, Vector3.forward), new Vector3(0f, 0.01f, 0f), Quaternion.identity);
                col.size = new Vector3(0.22f, 0.03f, 0.8f);
                col.center = new Vector3(0f, 0.01f, 0f);
            }
            // The template starts in the ground pose; LateUpdate swaps poses once the part is
            // picked up.
            model.localPosition = beh.groundPos;
            model.localRotation = beh.groundRot;
            col.enabled = false;

            var giz = new GameObject("HandGizmo");
            giz.transform.SetParent(root.transform, false);
            giz.AddComponent<HandGizmo>();
            new GameObject("Marker").transform.SetParent(giz.transform, false);
            root.AddComponent<ItemInstance>();
            return root;
        }

        /// <summary>
        /// The primitive's own collider is destroyed so only the root BoxCollider takes part in
        /// physics. sharedMaterial assigns the material without creating a per-renderer copy.
        /// </summary>
        private static void Part(Transform parent, PrimitiveType type, Vector3 pos, Vector3 scale, Quaternion rot, Material mat)
        {
            var p = GameObject.CreatePrimitive(type);
            var c = p.GetComponent<Collider>();
            if (c) UnityEngine.Object.DestroyImmediate(c);
            p.transform.SetParent(parent, false);
            p.transform.localPosition = pos;
            p.transform.localRotation = rot;
            p.transform.localScale = scale;
            p.GetComponent<Renderer>().sharedMaterial = mat;
        }

        /// <summary>
        /// Bolt a part onto your board, wherever you are, from the inventory slot the item occupies. If you already wore
        /// one of the wheel sets, the old one drops at your feet so it is not lost.
        /// </summary>
        public static void Install(Player p, int flag)
        {
            // Runs on the clicking client. It locates the board slot, checks that the selected
            // slot holds this same part, removes the part, and then writes flags or fuel into the
            // board's ItemInstanceData.
            var def = DefOf(flag);
            if (p == null || def == null) return;
            // slot is where the board sits, which can differ from the selected slot that holds the
            // part.
            if (!SkateItem.FindSlot(p, out int slot) || !p.TryGetInventory(out PlayerInventory inv))
            {
                SkateHUD.Popup(Lang.T("НУЖНА ДОСКА В ИНВЕНТАРЕ", "YOU NEED A BOARD IN YOUR INVENTORY"),
                    new Color(1f, 0.7f, 0.5f), 2f, small: true);
                return;
            }
            var data = inv.slots[slot].ItemInSlot.data;
            int flags = BoardUpgrades.Of(data);
            int sel = p.data.selectedItemSlot;
            // Only from the slot that is actually held, and only when the held item is this part.
            if (sel < 0 || sel >= inv.slots.Length || DefOf(inv.slots[sel].ItemInSlot.item) != def) return;
            if (def.Kind == PartKind.Fuel)
            {
                // Fuel needs the rocket bit already set on the board.
                if ((flags & BoardUpgrades.Rocket) == 0)
                {
                    SkateHUD.Popup(Lang.T("СНАЧАЛА ПОСТАВЬ РАКЕТУ НА ДОСКУ", "PUT A ROCKET ON YOUR BOARD FIRST"),
                        new Color(1f, 0.7f, 0.5f), 2f, small: true);
                    return;
                }
                if (BoardUpgrades.FuelOf(data) >= BoardUpgrades.FullTank)
                {
                    SkateHUD.Popup(Lang.T("БАК И ТАК ПОЛНЫЙ", "THE TANK IS ALREADY FULL"),
                        new Color(1f, 0.8f, 0.5f), 1.6f, small: true);
                    return;
                }
                // The part is removed before fuel is written, so a failed removal leaves the tank
                // unchanged.
                if (!inv.TryRemoveItemFromSlot(sel, out _)) return;
                BoardUpgrades.SetFuel(data, BoardUpgrades.FullTank);
                SkateSounds.PlayUi(SkateSounds.Whoosh, 0.6f);
                SkateHUD.Popup(Lang.T("РАКЕТА ЗАПРАВЛЕНА", "ROCKET REFUELED"), def.Color, 2f);
                return;
            }
            // A part already present is refused, including the wheel set already on the board.
            if ((flags & flag) != 0)
            {
                SkateHUD.Popup(Lang.T("УЖЕ СТОИТ НА ДОСКЕ", "ALREADY ON YOUR BOARD"), new Color(1f, 0.8f, 0.5f), 1.6f, small: true);
                return;
            }
            if (!inv.TryRemoveItemFromSlot(sel, out _)) return;

            // Wheel sets are exclusive. For example, with SoftWheels on the board, installing
            // SpeedWheels saves the SoftWheels bits in old, clears the mask and sets SpeedWheels;
            // DefOf(old) then finds the Soft Wheels def so it can be dropped.
            int old = def.Wheels ? (flags & BoardUpgrades.WheelsMask) : 0;
            if (def.Wheels) flags &= ~BoardUpgrades.WheelsMask;
            BoardUpgrades.Set(data, flags | flag);
            // A rocket arrives with a full tank.
            if (def.Kind == PartKind.Rocket) BoardUpgrades.SetFuel(data, BoardUpgrades.FullTank);

            var oldDef = old != 0 ? DefOf(old) : null;
            if (oldDef != null && oldDef.Item != null)
            {
                // The old wheels appear 0.6 units ahead of the player's centre along the look
                // direction, with a fresh instance id.
                Vector3 at = p.Center() + p.data.lookDirection.normalized * 0.6f;
                p.RequestCreatePickup(oldDef.Item, new ItemInstanceData(Guid.NewGuid()), at, Quaternion.identity);
            }
            SkateSounds.PlayUi(SkateSounds.Land, 0.8f);
            SkateSounds.PlayUi(SkateSounds.Chime, 0.5f);
            SkateHUD.Popup(Lang.F("НА ДОСКЕ: {0}", "{0} INSTALLED", def.Name.ToUpperInvariant()),
                def.Color, 2.2f);
            if (oldDef != null)
                SkateHUD.Popup(Lang.F("старые {0} выпали тебе под ноги", "the old {0} dropped at your feet", oldDef.Name.ToLowerInvariant()),
                    new Color(1f, 1f, 1f, 0.8f), 2.2f, small: true);
            // Describe receives the same value that was written to the board.
            SkatePlugin.Log.LogInfo("Board part installed: " + def.NameEn + " (board now " + BoardUpgrades.Describe(flags | flag) + ")");
        }
    }

    /// <summary>The loose body of a part; a click while holding it installs it on your board.</summary>
    internal class SkatePartBehaviour : ItemInstanceBehaviour
    {
        /// <summary>
        /// BoardUpgrades bit this body installs. A value of 0 makes Update show the insurance hint
        /// instead of installing.
        /// </summary>
        [SerializeField] public int flag;
        [SerializeField] public Vector3 heldPos;
        [SerializeField] public Quaternion heldRot = Quaternion.identity;
        [SerializeField] public Vector3 groundPos;
        [SerializeField] public Quaternion groundRot = Quaternion.identity;
        private float nextHint;
        private Transform model;
        /// <summary>
        /// -1 ensures the first LateUpdate always applies a collider shape.
        /// </summary>
        private int lastHeld = -1;
        /// <summary>
        /// -1 forces the first parent lookup. After that, the Player search reruns only when the
        /// parent changes.
        /// </summary>
        private int heldCache = -1;
        private float enabledAt;
        private Transform lastParent;
        private bool colStored;
        private Vector3 groundColSize;
        private Vector3 groundColCenter;

        public void SetPoses(Vector3 hp, Quaternion hr, Vector3 gp, Quaternion gr)
        {
            heldPos = hp; heldRot = hr; groundPos = gp; groundRot = gr;
        }

        /// <summary>
        /// Parts carry no per-instance data to apply.
        /// </summary>
        public override void ConfigItem(ItemInstanceData data, PhotonView playerView)
        {
        }

        private void OnEnable()
        {
            enabledAt = Time.time;
        }

        private void OnCollisionEnter(Collision c)
        {
            // Only the host decides, and only once the part has been enabled for a few seconds.
            if (flag != BoardUpgrades.Rocket && flag != BoardUpgrades.FuelCan) return;
            // Requires at least 3 seconds since the part was last enabled.
            if (!PhotonNetwork.IsMasterClient || Time.time - enabledAt < 3f) return;
            // A relative impact speed below 7.5 is ignored.
            if (c.relativeVelocity.magnitude < 7.5f) return;
            // No explosion while any player carries the part.
            if (GetComponentInParent<Player>() != null) return;
            var pk = GetComponentInParent<Pickup>();
            if (pk != null) Boom.TryExplodePickup(pk);
        }

        private void LateUpdate()
        {
            if (model == null) model = transform.Find("Model");
            if (model == null) return;
            // GetComponentInParent walks the hierarchy, so it runs only when the parent changes.
            if (transform.parent != lastParent || heldCache < 0)
            {
                lastParent = transform.parent;
                heldCache = GetComponentInParent<Player>() != null ? 1 : 0;
            }
            bool held = heldCache == 1;
            model.localPosition = held ? heldPos : groundPos;
            model.localRotation = held ? heldRot : groundRot;
            // The collider follows the pose: the dropped shape is remembered and turned into the held one.
            int h = held ? 1 : 0;
            // The collider is reshaped only when the held state flips.
            if (h == lastHeld) return;
            lastHeld = h;
            var box = GetComponent<BoxCollider>();
            if (box == null) return;
            // The ground shape is captured once, from the collider as BuildObject sized it for the
            // ground pose.
            if (!colStored)
            {
                colStored = true;
                groundColSize = box.size;
                groundColCenter = box.center;
            }
            if (held)
            {
                // r rotates from the ground pose to the held pose. For the deck, r maps X to -X, Y
                // to Z and Z to Y, so the size (0.22, 0.03, 0.8) becomes (-0.22, 0.8, 0.03). Abs
                // turns this into a valid size of (0.22, 0.8, 0.03).
                var r = heldRot * Quaternion.Inverse(groundRot);
                Vector3 s = r * groundColSize;
                box.size = new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
                // The collider keeps the same offset from the model that it had on the ground,
                // rotated and moved to the held position.
                box.center = heldPos + r * (groundColCenter - groundPos);
                return;
            }
            box.size = groundColSize;
            box.center = groundColCenter;
        }

        private void Update()
        {
            // isHeldByMe comes from the base class; only the holder's client reacts to clicks.
            if (!isHeldByMe) return;
            var p = Player.localPlayer;
            if (p == null || p.HasLockedInput() || !GlobalInputHandler.CanTakeInput()) return;
            // Acts only on the frame the click is pressed, not while the button is held.
            if (!p.input.clickWasPressed) return;
            if (flag != 0)
            {
                // Install where you stand.
                SkateParts.Install(p, flag);
                return;
            }
            // Limits the hint to at most once every 2 seconds while clicks continue.
            if (Time.time > nextHint)
            {
                // Insurance needs nothing done to it: you keep it in the inventory.
                nextHint = Time.time + 2f;
                SkateHUD.Popup(Lang.T("Просто держи полис в инвентаре: он один раз спасёт от смерти",
                    "Just keep the policy in your inventory: it saves you from death once"),
                    new Color(0.8f, 1f, 0.8f), 2.5f, small: true);
            }
        }
    }
}
