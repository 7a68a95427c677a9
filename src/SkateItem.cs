/*
 * Registers the skateboard and its pro variant as runtime entries in the game's item database and
 * keeps them there. It builds their hidden template objects and answers which inventory slot holds
 * a board. Harmony patches name the boards, the policy and the part items, refuse a second board
 * in one inventory, and bend the arm through a swing whose timing SkateboardItemBehaviour keeps.
 * SkateManager drives everything once per frame: its Update calls the registration and tick
 * methods of this and other classes, and its OnGUI draws the overlays. BoardUpgrades reads the
 * upgrade bit flags and fuel stored in a board's item data and turns the local board's flags into
 * handling multipliers, cached once per frame.
 */
using System;
using BepInEx;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Zorro.Core;
using Zorro.Settings;

namespace CWSkate
{
    /// <summary>
    /// Item and ProItem stay null until registration succeeds. Every board check below returns
    /// false while Item is null, even for the pro id.
    /// </summary>
    static class SkateItem
    {
        public const string ItemName = "Skateboard";
        public const string PersistentId = "5c8a7e2b-3d41-4f6a-9b2e-6c0d1a7f8e93";
        public const int Price = 400;
        public static Item Item { get; private set; }
        public static Item ProItem { get; private set; }
        public static bool Ready => Item != null;

        public const string ProPersistentId = "8d2f5a1c-7b3e-4c9d-a6f1-2e4b8c0d9f17";
        public const string ProName = "Ride to Hell Board";

        /// <summary>
        /// Called every frame from SkateManager.Update. Until Item exists, it retries TryRegister
        /// on each call. After that, it checks at most once every 2 seconds that the database still
        /// holds Item, and adds it again if it was dropped. Any exception from the database is
        /// swallowed, so the next check simply tries again.
        /// </summary>
        public static void EnsureRegistered()
        {
            if (Item == null) { TryRegister(); return; }
            // Counts down in unscaled time, so a time scale of zero does not stop the check. At 60
            // fps about 120 calls pass between two checks.
            recheck -= Time.unscaledDeltaTime;
            if (recheck > 0f) return;
            recheck = 2f; 
            try
            {
                var db = SingletonAsset<ItemDatabase>.Instance;
                if (db != null && !db.Objects.Contains(Item))
                {
                    db.AddRuntimeEntry(Item);
                    SkatePlugin.Log.LogInfo("Skateboard item re-added to the item list, id " + Item.id);
                }
            }
            catch { }
        }

        /// <summary>
        /// Starts at 0, so the first containment check happens on the first call after Item is set.
        /// </summary>
        private static float recheck;

        /// <summary>
        /// An unavailable or empty database returns without setting Item, so the next frame
        /// retries. An entry that already carries the board's persistentID is reused, so repeated
        /// attempts never add a second copy.
        /// </summary>
        public static void TryRegister()
        {
            if (Item != null) return;
            ItemDatabase db;
            try { db = SingletonAsset<ItemDatabase>.Instance; }
            catch { return; }
            if (db == null || db.Objects == null) return;

            foreach (var o in db.Objects)
                if (o != null && o.persistentID == PersistentId)
                {
                    // Adopts the existing entry without creating or logging anything.
                    Item = o;
                    return; 
                }

            var item = CreateBoardItem(false);
            db.AddRuntimeEntry(item);
            Item = item;
            SkatePlugin.Log.LogInfo("Skateboard item registered, id " + item.id);
        }

        /// <summary>
        /// Works only after the plain board is registered. The pro item is searched by id only
        /// while uncached. It is created if absent, and added back if the cached reference has
        /// dropped out of the database.
        /// </summary>
        public static void EnsureProRegistered(ItemDatabase db)
        {
            if (Item == null || db == null) return;
            if (ProItem == null)
            {
                foreach (var o in db.Objects)
                    if (o != null && o.persistentID == ProPersistentId) { ProItem = o; break; }
            }
            if (ProItem == null)
            {
                ProItem = CreateBoardItem(true);
                db.AddRuntimeEntry(ProItem);
                SkatePlugin.Log.LogInfo("Ride to Hell board registered, id " + ProItem.id);
            }
            else if (!db.Objects.Contains(ProItem))
            {
                db.AddRuntimeEntry(ProItem);
            }
        }

        /// <summary>
        /// Matches by reference or by persistentID, so a different Item instance carrying the pro
        /// id also counts.
        /// </summary>
        public static bool IsPro(Item it) =>
            it != null && (it == ProItem || it.persistentID == ProPersistentId);

        /// <summary>
        /// Sets the display names of the boards, the policy and every part item from
        /// SkateParts.Defs. Items that are still null are skipped inside SetName.
        /// </summary>
        public static void ApplyNames()
        {
            SetName(Item, Lang.T("Скейтборд", ItemName));
            SetName(ProItem, Lang.T("Доска Ride to Hell", ProName));
            SetName(SponsorItems.Policy, Lang.T("Страховой полис", SponsorItems.PolicyName));
            foreach (var d in SkateParts.Defs)
                SetName(d.Item, d.Name);
        }

        private static void SetName(Item it, string name)
        {
            // Compares before assigning, so an unchanged name is not written again.
            if (it != null && it.displayName != name) it.displayName = name;
        }

        /// <summary>
        /// True only when the first slot FindSlot reports holds the pro board. Patch_OnlyOne keeps
        /// an inventory to one board, so that slot is the board in use.
        /// </summary>
        public static bool LocalIsPro
        {
            get
            {
                var p = Player.localPlayer;
                if (p == null || !FindSlot(p, out int slot)) return false;
                return p.TryGetInventory(out var inv) && IsPro(inv.slots[slot].ItemInSlot.item);
            }
        }

        /// <summary>
        /// Shared parent for every board template. It is created once and kept inactive.
        /// </summary>
        private static GameObject templateHolder;

        /// <summary>
        /// Both variants share Price. Only the plain board is purchasable, and only the pro board
        /// gets its own embedded icon. DontUnloadUnusedAsset keeps this runtime-made
        /// ScriptableObject from being freed by Unity's unused-asset cleanup.
        /// </summary>
        private static Item CreateBoardItem(bool pro)
        {
            var item = ScriptableObject.CreateInstance<Item>();
            item.name = pro ? ProName : ItemName;
            item.displayName = pro ? ProName : ItemName;
            item.icon = pro ? SkateArt.EmbeddedIcon("ride_to_hell_board") : null;
            // For the plain board the icon is always null here. For the pro board this runs only
            // when its embedded icon is missing. Either way it falls back to the skateboard icon
            // and then to SkateArt.Icon().
            if (item.icon == null) item.icon = SkateArt.EmbeddedIcon("skateboard") ?? SkateArt.Icon();

            item.itemObject = BuildItemObject(pro);
            item.itemType = Item.ItemType.Default;
            item.toolBudgetCost = 1;
            item.spawnable = false;
            item.mass = 2f;
            item.groundSizeMultiplier = 1f;
            item.groundMassMultiplier = 1f;
            // The same vector is RestPos's fallback in SkateboardItemBehaviour, so a swing starts
            // and ends at this hold position.
            item.holdPos = new Vector3(0.30f, -0.32f, 0.50f);
            item.holdRotation = Vector3.zero;

            item.persistentID = pro ? ProPersistentId : PersistentId;
            item.purchasable = !pro;
            item.Category = ShopItemCategory.Items;
            item.price = Price;
            item.quantity = 0; 

            item.hideFlags = HideFlags.DontUnloadUnusedAsset;
            return item;
        }

        /// <summary>
        /// The template is placed under the inactive, hidden, DontDestroyOnLoad holder. Its
        /// components therefore do not run in the scene and survive scene changes, while the holder
        /// object itself stays activeSelf.
        /// </summary>
        private static GameObject BuildItemObject(bool pro)
        {
            if (templateHolder == null)
            {
                templateHolder = new GameObject("CWSkate_ItemTemplates");
                templateHolder.SetActive(false);
                templateHolder.hideFlags = HideFlags.HideAndDontSave;
                UnityEngine.Object.DontDestroyOnLoad(templateHolder);
            }

            var holder = new GameObject(pro ? "RideToHellBoardItem" : "SkateboardItem");
            holder.transform.SetParent(templateHolder.transform, false);
            var visual = BoardVisual.Create("Board");
            visual.transform.SetParent(holder.transform, false);
            visual.isItem = true;   
            visual.pro = pro;
            // Sized for a board lying flat, 0.80 long along z. It starts disabled.
            // SkateboardItemBehaviour.LateUpdate swaps the y and z sizes while the board is held.
            var box = holder.AddComponent<BoxCollider>();   
            box.size = new Vector3(0.22f, 0.12f, 0.80f);
            box.center = new Vector3(0f, -0.02f, 0f);
            box.enabled = false; 

            var gizmo = new GameObject("HandGizmo");
            gizmo.transform.SetParent(holder.transform, false);
            gizmo.transform.localPosition = Vector3.zero;
            gizmo.transform.localRotation = Quaternion.identity;
            gizmo.AddComponent<HandGizmo>();
            new GameObject("Marker").transform.SetParent(gizmo.transform, false);
            holder.AddComponent<ItemInstance>();
            holder.AddComponent<SkateboardItemBehaviour>();
            return holder;
        }

        /// <summary>
        /// Covers the plain reference, the plain persistentID and both pro checks, so every board
        /// rule below treats the two variants alike.
        /// </summary>
        public static bool Is(Item it) =>
            it != null && Item != null && (it == Item || it.persistentID == PersistentId || IsPro(it));

        public static bool HasBoard(Player p) => FindSlot(p, out _);

        /// <summary>
        /// Returns the index of the first slot holding either board. When there is none, or no
        /// player, no registered Item or no inventory, it returns false with slotID -1.
        /// </summary>
        public static bool FindSlot(Player p, out int slotID)
        {
            slotID = -1;
            if (p == null || Item == null || !p.TryGetInventory(out var inv)) return false;
            for (int i = 0; i < inv.slots.Length; i++)
            {
                if (Is(inv.slots[i].ItemInSlot.item))
                {
                    slotID = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only while the player's selected slot is the board's slot.
        /// </summary>
        public static bool HoldingBoard(Player p) =>
            p != null && FindSlot(p, out int slot) && p.data.selectedItemSlot == slot;

        /// <summary>
        /// Removes the board from the inventory and asks for a world pickup with the given pose and
        /// velocities.
        /// </summary>
        public static bool DropBoard(Player p, Vector3 pos, Quaternion rot, Vector3 vel, Vector3 angVel)
        {
            if (!FindSlot(p, out int slot) || !p.TryGetInventory(out var inv)) return false;
            // The selection is cleared before removal, so a player is never left selecting the
            // emptied slot. If the removal then fails, the selection stays cleared and false is
            // returned.
            if (p.data.selectedItemSlot == slot) p.data.selectedItemSlot = -1;
            if (!inv.TryRemoveItemFromSlot(slot, out var descriptor)) return false;
            // Writes the dropping player's actor number into the item data before the pickup
            // request, so the data sent with the pickup carries it.
            if (p.refs.view != null) BoardVisual.SetSkinOwner(descriptor.data, p.refs.view.OwnerActorNr);
            p.RequestCreatePickup(descriptor.item.id, descriptor.data, pos, rot, vel, angVel);
            return true;
        }

        /// <summary>
        /// Returning false from a Harmony prefix skips the game's method and uses __result. The pro
        /// check must come first: Is also matches pro items, so otherwise the pro board would get
        /// the plain name.
        /// </summary>
        [HarmonyPatch(typeof(Item), nameof(Item.GetLocalizedDisplayName))]
        private static class Patch_DisplayName
        {
            static bool Prefix(Item __instance, ref string __result)
            {
                if (IsPro(__instance)) { __result = Lang.T("Доска Ride to Hell", ProName); return false; }
                if (Is(__instance)) { __result = Lang.T("Скейтборд", ItemName); return false; }
                if (SponsorItems.IsPolicy(__instance)) { __result = Lang.T("Страховой полис", SponsorItems.PolicyName); return false; }

                var def = SkateParts.DefOf(__instance);
                if (def != null) { __result = def.Name; return false; }
                return true;
            }
        }

        /// <summary>
        /// Refuses to add any board, plain or pro, to an inventory that already holds one. Example:
        /// holding the plain board and picking up the pro board returns false, with slot set to
        /// null, and the original TryAddItem never runs.
        /// </summary>
        [HarmonyPatch(typeof(PlayerInventory), "TryAddItem", new Type[] { typeof(ItemDescriptor), typeof(InventorySlot) }, new ArgumentType[] { ArgumentType.Normal, ArgumentType.Out })]
        private static class Patch_OnlyOne
        {
            static bool Prefix(PlayerInventory __instance, ItemDescriptor item, ref InventorySlot slot, ref bool __result)
            {
                if (!Is(item.item)) return true;
                foreach (var s in __instance.slots)
                    if (Is(s.ItemInSlot.item))
                    {
                        slot = null;
                        __result = false;
                        return false;
                    }
                return true;
            }
        }

        [HarmonyPatch(typeof(Interactable), nameof(Interactable.IsValid))]
        private static class Patch_PickupValid
        {
            /// <summary>
            /// Only ever turns true into false. A board pickup stops being valid for a player who
            /// already has a board, which matches the refusal in Patch_OnlyOne.
            /// </summary>
            static void Postfix(Interactable __instance, Player player, ref bool __result)
            {
                if (!__result) return;
                if (!(__instance is Pickup pickup) || pickup.itemInstance == null || !Is(pickup.itemInstance.item))
                    return;                    

                if (HasBoard(player)) __result = false;
            }
        }
    }

    [HarmonyPatch(typeof(ItemInstance), nameof(ItemInstance.ConfigItemPosition))]
    static class Patch_SwingArm
    {
        /// <summary>
        /// Runs after the game has placed the item each call, and only while this item is swinging.
        /// The right arm's CameraPoint is the hand anchor; if it is missing, the game's placement
        /// stands. Exceptions are swallowed so a failed pose never breaks item placement.
        /// </summary>
        static void Postfix(ItemInstance __instance, Player player)
        {
            var beh = __instance.GetComponent<SkateboardItemBehaviour>();
            if (beh == null || !beh.Swinging || __instance.itemBody == null || player == null) return;
            try
            {
                var body = player.refs.ragdoll.GetBodypart(BodypartType.Arm_R);
                var handIn = body != null ? body.animationTarget.transform.Find("CameraPoint") : null;
                if (handIn == null) return;

                beh.SwingPose(out var posOffset, out var rotOffset);
                // Starts from the look direction, then applies the pose's yaw, pitch and roll in
                // that order, each in the already rotated frame.
                var aimRot = Quaternion.LookRotation(player.data.lookDirection, player.GetUpDirection());
                aimRot *= Quaternion.Euler(Vector3.up * rotOffset.y);
                aimRot *= Quaternion.Euler(Vector3.right * rotOffset.x);
                aimRot *= Quaternion.Euler(Vector3.forward * rotOffset.z);

                var anim = __instance.itemBody.animationTarget.transform;
                // Moves 60% of the way from the game's pose toward the swing pose on each call.
                // Example: a target 1 m away is reached to within 0.4 m.
                anim.SetPositionAndRotation(
                    Vector3.Lerp(anim.position, handIn.position + player.LookDirection(posOffset), 0.6f),
                    Quaternion.Slerp(anim.rotation, aimRot, 0.6f));
            }
            catch { }
        }
    }

    /// <summary>
    /// One instance lives on each board object. It keeps the board visual upright in the hand and
    /// flat on the ground, times the swing, and starts a swing from the local holder's click.
    /// </summary>
    class SkateboardItemBehaviour : ItemInstanceBehaviour
    {
        private Transform visual;
        private bool colliderHeld;
        private Transform lastParent;
        /// <summary>
        /// -1 means "not yet known" and forces the first held/ground evaluation.
        /// </summary>
        private int heldCache = -1;                
        public static readonly Vector3 HeldOffset = new Vector3(-0.02f, 0.10f, 0.085f);
        /// <summary>
        /// LookRotation with forward = up turns the board's long z axis vertical, so the board is
        /// carried upright. The held collider size in LateUpdate swaps y and z to match.
        /// </summary>
        private static readonly Quaternion HeldRotation = Quaternion.LookRotation(Vector3.up, Vector3.forward);

        private const float SwingDuration = 0.50f;
        /// <summary>
        /// -1 means idle. Any value of 0 or more is the seconds elapsed in the current swing.
        /// </summary>
        private float swingTime = -1f;     
        private bool struck;
        /// <summary>
        /// Static, so one cooldown is shared by all board instances.
        /// </summary>
        private static float nextSwing;

        private static readonly Vector3 WindUpPos = new Vector3(0.42f, 0.12f, 0.22f);
        private static readonly Vector3 WindUpRot = new Vector3(-55f, 25f, 10f);
        private static readonly Vector3 StrikePos = new Vector3(0.02f, -0.22f, 0.85f);
        private static readonly Vector3 StrikeRot = new Vector3(75f, -20f, -10f);
        private static Vector3 RestPos => SkateItem.Item != null ? SkateItem.Item.holdPos : new Vector3(0.30f, -0.32f, 0.50f);

        public override void ConfigItem(ItemInstanceData data, PhotonView playerView) { }

        /// <summary>
        /// The BoardVisual child is looked up lazily and cached. Whether a Player is among the
        /// parents is recomputed only when the parent changes, not on every frame.
        /// </summary>
        private void LateUpdate()
        {
            if (visual == null)
            {
                var v = GetComponentInChildren<BoardVisual>();   
                if (v == null) return;
                visual = v.transform;
            }
            if (transform.parent != lastParent || heldCache < 0)
            {
                lastParent = transform.parent;
                heldCache = GetComponentInParent<Player>() != null ? 1 : 0;
            }
            bool held = heldCache == 1;
            visual.localPosition = held ? HeldOffset : Vector3.zero;
            visual.localRotation = held ? HeldRotation : Quaternion.identity;
            // The collider is resized only on a change between held and ground.
            if (held != colliderHeld)
            {
                colliderHeld = held;
                var box = GetComponent<BoxCollider>();
                if (box != null)
                {
                    box.size = held ? new Vector3(0.22f, 0.80f, 0.12f) : new Vector3(0.22f, 0.12f, 0.80f);
                    box.center = held ? HeldOffset + new Vector3(0f, 0f, -0.02f) : new Vector3(0f, -0.02f, 0f);
                }
            }
        }

        public bool Swinging => swingTime >= 0f;

        /// <summary>
        /// p runs from 0 to 1 over the 0.5 s swing. Up to 0.32 the board winds up with smoothstep.
        /// From 0.32 to 0.55 it strikes with a quadratic ease-in. From 0.55 it eases back to rest.
        /// Example: swingTime 0.2 gives p 0.4, t = 0.08 / 0.23 ≈ 0.348, squared ≈ 0.12, so 12% of
        /// the way from wind-up to strike. When idle, p clamps to 0 and gives the rest pose.
        /// </summary>
        public void SwingPose(out Vector3 pos, out Vector3 euler)
        {
            float p = Mathf.Clamp01(swingTime / SwingDuration);
            if (p < 0.32f)
            {
                float t = Smooth(p / 0.32f);
                pos = Vector3.Lerp(RestPos, WindUpPos, t);
                euler = Vector3.Lerp(Vector3.zero, WindUpRot, t);
            }
            else if (p < 0.55f)
            {
                float t = (p - 0.32f) / 0.23f;
                t *= t;                     // ускорение к удару
                pos = Vector3.Lerp(WindUpPos, StrikePos, t);
                euler = Vector3.Lerp(WindUpRot, StrikeRot, t);
            }
            else
            {
                float t = Smooth((p - 0.55f) / 0.45f);
                pos = Vector3.Lerp(StrikePos, RestPos, t);
                euler = Vector3.Lerp(StrikeRot, Vector3.zero, t);
            }
        }

        /// <summary>
        /// Smoothstep, 3x² − 2x³: 0 maps to 0, 0.5 to 0.5 and 1 to 1, with zero slope at both ends.
        /// </summary>
        private static float Smooth(float x) => x * x * (3f - 2f * x);   

        /// <summary>
        /// Restarts the timer and re-arms the strike. The whoosh plays at 0.7 times the plugin
        /// volume setting.
        /// </summary>
        public void PlaySwing()
        {
            swingTime = 0f;
            struck = false;
            AudioSource.PlayClipAtPoint(SkateSounds.Whoosh, transform.position, 0.7f * SkatePlugin.Volume.Value);
        }

        /// <summary>
        /// Every instance advances its own swing timer, but only the local holder's instance
        /// strikes. The strike happens once per swing, at half the duration (0.25 s), and the timer
        /// returns to idle at 0.5 s.
        /// </summary>
        private void Update()
        {
            if (swingTime >= 0f)
            {
                swingTime += Time.deltaTime;
                if (isHeldByMe && !struck && swingTime >= SwingDuration * 0.5f)
                {
                    struck = true;
                    Melee.Strike(Player.localPlayer);     
                }
                if (swingTime >= SwingDuration) swingTime = -1f;
            }

            if (!isHeldByMe || !SkatePlugin.SwingEnabled.Value) return;
            var p = Player.localPlayer;
            if (p == null || p.HasLockedInput() || !GlobalInputHandler.CanTakeInput()) return;
            // A swing needs a fresh click, the shared cooldown to have passed, and no swing
            // already running. Example: with a cooldown of 1 at time 10, the next swing is allowed
            // from time 11.
            if (p.input.clickWasPressed && Time.time >= nextSwing && swingTime < 0f)
            {
                nextSwing = Time.time + SkatePlugin.SwingCooldown.Value;
                PlaySwing();
                NetSync.SendSwing(p);
            }
        }
    }

    class SkateManager : MonoBehaviour
    {
        private float scanTimer;

        /// <summary>
        /// All per-frame work shares one try block. An exception logs and skips the remaining calls
        /// for that frame only.
        /// </summary>
        private void Update()
        {
            try
            {
                SkateItem.EnsureRegistered();
                SkateParts.EnsureRegistered();
                SkateDeal.EnsureRegistered();
                NetSync.EnsureSubscribed();
                SettingsMenu.Tick();
                Lang.Tick();
                ThirdPerson.Tick();
                Progress.Tick();
                Skins.Tick();
                NetSync.TickAura();
                Melee.Tick();
                Boom.Tick();

                var local = Player.localPlayer;
                // The local player gets a SkateController once set up and ready. The GetComponent
                // check keeps it to one.
                if (local != null && local.data != null && local.data.playerSetUpAndReady &&
                    local.GetComponent<SkateController>() == null)
                    local.gameObject.AddComponent<SkateController>();

                // Every 0.5 unscaled seconds, each set-up, non-AI player whose view is not ours
                // gets one RemoteBoard. The early return also skips the scan between those ticks.
                scanTimer -= Time.unscaledDeltaTime;
                if (scanTimer > 0f) return;
                scanTimer = 0.5f;
                var handler = PlayerHandler.instance;
                if (handler == null || handler.players == null) return;
                foreach (var player in handler.players)
                {
                    if (player == null || player.ai || player == local ||
                        player.refs.view == null || player.refs.view.IsMine || !player.data.playerSetUpAndReady) continue;
                    if (player.GetComponent<RemoteBoard>() == null)
                        player.gameObject.AddComponent<RemoteBoard>();
                }
            }
            catch (Exception e) { SkatePlugin.Log.LogError(e); }
        }

        private void LateUpdate()
        {
            SettingsMenu.ShowCursor();     
        }

        /// <summary>
        /// Each overlay has its own try, so one failing draw does not hide the others. IMGUI draws
        /// in call order, so later overlays, SettingsMenu last, appear on top.
        /// </summary>
        private void OnGUI()
        {
            try { Mockery.Draw(); }        
            catch (Exception e) { SkatePlugin.Log.LogError(e); }
            try { RankTags.Draw(); }             
            catch (Exception e) { SkatePlugin.Log.LogError(e); }
            try { SkateHUD.Draw(SkateController.Local); }
            catch (Exception e) { SkatePlugin.Log.LogError(e); }
            try { Records.Draw(); }
            catch (Exception e) { SkatePlugin.Log.LogError(e); }
            try { SettingsMenu.Draw(); }
            catch (Exception e) { SkatePlugin.Log.LogError(e); }
        }
    }

    /// <summary>
    /// A board's upgrades are bit flags in the selectedValue of its item data's IntRangeEntry, and
    /// its fuel lives in maxValue of the same entry. Example: SpeedWheels with MapleDeck is 1 | 4 =
    /// 5.
    /// </summary>
    static class BoardUpgrades
    {
        public const int SpeedWheels = 1 << 0;
        public const int SoftWheels = 1 << 1;
        public const int MapleDeck = 1 << 2;
        public const int Rocket = 1 << 3;
        public const int FuelCan = 1 << 4;
        public const int ProBoard = 1 << 5;
        public const int WheelsMask = SpeedWheels | SoftWheels;

        /// <summary>
        /// Returns 0 for null data or data without the entry.
        /// </summary>
        public static int Of(ItemInstanceData data)
        {
            if (data != null && data.TryGetEntry<IntRangeEntry>(out var e)) return e.selectedValue;
            return 0;
        }

        /// <summary>
        /// Adds the entry when it is missing, so Set and SetFuel work on fresh data. It needs
        /// non-null data, which both callers check.
        /// </summary>
        private static IntRangeEntry Entry(ItemInstanceData data)
        {
            if (!data.TryGetEntry<IntRangeEntry>(out var e))
            {
                e = new IntRangeEntry();
                data.AddDataEntry(e);
            }
            return e;
        }

        public static void Set(ItemInstanceData data, int flags)
        {
            if (data != null) Entry(data).selectedValue = flags;
        }

        /// <summary>
        /// Clamped to 0–100, and 0 when data or the entry is absent.
        /// </summary>
        public static int FuelOf(ItemInstanceData data) =>
            data != null && data.TryGetEntry<IntRangeEntry>(out var e) ? Mathf.Clamp(e.maxValue, 0, FullTank) : 0;
        public static void SetFuel(ItemInstanceData data, int fuel)
        {
            if (data != null) Entry(data).maxValue = Mathf.Clamp(fuel, 0, FullTank);
        }

        private static float burnt;
        /// <summary>
        /// Collects fractional burn and subtracts only whole units. Example: three calls of 0.4
        /// reach 1.2, take 1 from the fuel and keep 0.2. Without local board data the amount is
        /// dropped rather than collected. Resetting cacheFrame makes the next Local read recompute.
        /// </summary>
        public static void BurnLocal(float amount)
        {
            var data = BoardWear.LocalData();
            if (data == null) return;
            burnt += amount;
            if (burnt < 1f) return;
            int whole = (int)burnt;
            burnt -= whole;
            SetFuel(data, FuelOf(data) - whole);
            cacheFrame = -1;
        }

        public const int FullTank = 100;

        public static int LocalFuel => FuelOf(BoardWear.LocalData());

        private static int cacheFrame = -1;
        private static int cacheFlags;
        /// <summary>
        /// Computed at most once per frame. The stored ProBoard bit is masked out and set again
        /// only if the local board is the pro item, so that bit follows the item, not the data.
        /// Example: stored 33 (ProBoard | SpeedWheels) on a plain board reads as 1.
        /// </summary>
        public static int Local
        {
            get
            {
                if (cacheFrame != Time.frameCount)
                {
                    cacheFrame = Time.frameCount;
                    cacheFlags = Of(BoardWear.LocalData()) & ~ProBoard;     
                    if (SkateItem.LocalIsPro) cacheFlags |= ProBoard;
                }
                return cacheFlags;
            }
        }

        public static bool Has(int flag) => (Local & flag) != 0;
        private static bool Fast => Has(SpeedWheels) || Has(ProBoard);   

        public static float MaxSpeedMul => Fast ? 1.25f : 1f;
        public static float TurnMul => Has(SpeedWheels) ? 0.80f : 1f;
        /// <summary>
        /// Example: a pro board with soft wheels gives 1.2 × 0.92 = 1.104.
        /// </summary>
        public static float PushTopMul => (Fast ? 1.2f : 1f) * (Has(SoftWheels) ? 0.92f : 1f);

        public static float TripMul => Has(SoftWheels) ? 1.6f : 1f;
        public static float RollVolumeMul => Has(SoftWheels) ? 0.60f : 1f;
        /// <summary>
        /// Example: maple deck on a pro board gives 0.5 × 0.4 = 0.2.
        /// </summary>
        public static float WearMul => (Has(MapleDeck) ? 0.5f : 1f) * (Has(ProBoard) ? 0.4f : 1f);

        /// <summary>
        /// Lists the names of set flags in SkateParts.Defs order, upper-cased and joined by " + ".
        /// Flags no def carries are left out, and 0 gives an empty string.
        /// </summary>
        public static string Describe(int flags)
        {
            string s = "";
            foreach (var def in SkateParts.Defs)
                if ((flags & def.Flag) != 0) s += (s.Length > 0 ? " + " : "") + def.Name.ToUpperInvariant();
            return s;
        }
    }

    class PartDef
    {
        public int Flag;
        public string PersistentId;
        public string NameEn;
        public string NameRu;
        public string Name => Lang.T(NameRu, NameEn);

        public int Price;
        public Color Color;
        public PartKind Kind;
        public Item Item;
        public bool Wheels => Kind == PartKind.Wheels;

        /// <summary>
        /// Lower-cases the English name, drops " booster" and turns spaces into underscores.
        /// Example: a name such as "Speed Wheels" becomes "speed_wheels".
        /// </summary>
        public string IconName => NameEn.ToLowerInvariant().Replace(" booster", "").Replace(' ', '_');
    }
}
