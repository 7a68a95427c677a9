using System;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using Zorro.Core;

namespace CWSkate;

/// <summary>
/// Спонсорские предметы без спавна.
/// Страховка: срабатывает в Player.Die, расходует полис, оставляет не меньше 30 hp и
/// 15 с полной неуязвимостью.
/// </summary>
internal static class SponsorItems
{
    /// <summary>Постоянный ID полиса - не менять: по нему запись находится в базе и после перезахода.</summary>
    public const string PolicyId = "4f7c1e9a-2d6b-4a8e-b3f5-9c0e1d2a7b63";
    public const string PolicyName = "Insurance Policy";
    /// <summary>Сколько здоровья оставить взамен жизни.</summary>
    public const float HealthAfterSave = 30f;
    /// <summary>Окно полной неуязвимости после срабатывания полиса.</summary>
    public const float InvulnerableTime = 15f;

    /// <summary>До этого момента игрок неуязвим; время выставляется из TryUseInsurance.</summary>
    private static float invulnerableUntil = -1f;
    public static float InvulnerableLeft => Mathf.Max(0f, invulnerableUntil - Time.time);
    /// <summary>
    /// Starts at -1, so there is no window before the first payout.
    /// </summary>
    public static bool Invulnerable => Time.time < invulnerableUntil;

    public static Item Policy { get; private set; }

    /// <summary>Сравнение не только по ссылке: после перезахода запись может быть другой.</summary>
    public static bool IsPolicy(Item it) =>
        it != null && (it == Policy || it.persistentID == PolicyId);

    /// <summary>Регистрирует полис в базе предметов - один раз, без дублей.</summary>
    public static void EnsureRegistered(ItemDatabase db)
    {
        // The pro set is registered first. If its item is missing, the policy is not registered
        // either.
        SkateItem.EnsureProRegistered(db);                            // спонсорские идут частью набора
        if (db == null || SkateItem.ProItem == null) return;

        // Looking up by persistentID before creating keeps a single entry.
        if (Policy == null)
        {
            // запись базы сама по себе жива между перезаходами: берём её, не дублируем
            foreach (Item it in db.Objects)
                if (it != null && it.persistentID == PolicyId) { Policy = it; break; }
        }
        if (Policy == null)
        {
            Policy = CreatePolicy();
            db.AddRuntimeEntry(Policy);
            SkatePlugin.Log.LogInfo("Insurance policy registered, id " + Policy.id);
        }
        else if (!db.Objects.Contains(Policy))
            db.AddRuntimeEntry(Policy);
    }

    /// <summary>
    /// Выключенный шаблон-держатель: itemObject предметов собирается кодом без AssetBundle
    /// и хранится под ним.
    /// </summary>
    private static GameObject templateHolder;

    private static Item CreatePolicy()
    {
        var it = ScriptableObject.CreateInstance<Item>();
        it.name = PolicyName;
        it.displayName = PolicyName;
        it.icon = SkateArt.EmbeddedIcon("insurance_policy") ?? SkateArt.PolicyIcon();
        it.itemObject = BuildPolicyObject();
        it.itemType = (Item.ItemType)1;
        it.toolBudgetCost = 1;
        it.spawnable = false;
        it.mass = 1f;
        it.groundSizeMultiplier = 1f;
        it.groundMassMultiplier = 1f;
        it.holdPos = new Vector3(0.3f, -0.3f, 0.5f);
        it.holdRotation = Vector3.zero;
        it.persistentID = PolicyId;
        it.purchasable = false;                        // в магазине не продаётся
        it.Category = (ShopItemCategory)7;
        it.price = 0;
        it.quantity = 0;
        it.hideFlags = HideFlags.DontUnloadUnusedAsset;
        return it;
    }

    private static GameObject BuildPolicyObject()
    {
        if (templateHolder == null)
        {
            templateHolder = new GameObject("CWSkate_SponsorTemplates");
            // An inactive parent keeps the template children inactive in the hierarchy. The hide
            // flags and DontDestroyOnLoad keep it across scenes.
            templateHolder.SetActive(false);
            templateHolder.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(templateHolder);
        }
        var go = new GameObject("InsurancePolicy");
        go.transform.SetParent(templateHolder.transform, false);

        Transform model = new GameObject("Model").transform;   // модель предмета
        model.SetParent(go.transform, false);
        // тонкий бумажный лист: куб без коллайдера с бумажным материалом
        var sheet = GameObject.CreatePrimitive(PrimitiveType.Cube);
        var col = sheet.GetComponent<Collider>();
        // DestroyImmediate removes the cube's collider at once rather than at frame end, so the
        // template never carries two colliders.
        if (col) UnityEngine.Object.DestroyImmediate(col);
        sheet.transform.SetParent(model, false);
        sheet.transform.localScale = new Vector3(0.42f, 0.003f, 0.594f);   // A2: 42 x 59.4 см при толщине 0.3 см
        sheet.GetComponent<Renderer>().sharedMaterial = SkateArt.Paper;

        // выключенный BoxCollider на корне вместо коллайдера листа
        var box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(0.44f, 0.012f, 0.62f);
        box.center = new Vector3(0f, 0.005f, 0f);
        box.enabled = false;

        var beh = go.AddComponent<SkatePartBehaviour>();
        beh.flag = 0;
        beh.SetPoses(new Vector3(0f, 0.24f, 0.07f), Quaternion.Euler(-90f, 0f, 0f),   // в руке - боком, мелко; на земле - плашмя
                     new Vector3(0f, 0.003f, 0f), Quaternion.identity);
        // The model starts in the ground pose.
        model.localPosition = beh.groundPos;
        model.localRotation = beh.groundRot;

        // точка хвата с маркером
        var grab = new GameObject("HandGizmo");
        grab.transform.SetParent(go.transform, false);
        grab.AddComponent<HandGizmo>();
        new GameObject("Marker").transform.SetParent(grab.transform, false);

        go.AddComponent<ItemInstance>();
        return go;
    }

    /// <summary>
    /// Срабатывание страховки.
    /// false - предмета нет, и ванильная смерть идёт как обычно.
    /// </summary>
    private static bool TryUseInsurance(Player p)
    {
        // Any false return lets the vanilla death run.
        if (p == null || p.ai || p.data == null || p.data.dead) return false;
        if (!p.TryGetInventory(out PlayerInventory inv)) return false;

        int slot = -1;
        for (int i = 0; i < inv.slots.Length; i++)
            if (IsPolicy(inv.slots[i].ItemInSlot.item)) { slot = i; break; }
        if (slot < 0) return false;

        // Deselect before removal, so the selected index does not point at the emptied slot.
        if (p.data.selectedItemSlot == slot) p.data.selectedItemSlot = -1;
        // If removal fails, nothing is spent and the death proceeds.
        if (!inv.TryRemoveItemFromSlot(slot, out _)) return false;

        // здоровье не ниже HealthAfterSave
        p.data.health = Mathf.Max(p.data.health, HealthAfterSave);
        // A second payout restarts the 15 s window.
        invulnerableUntil = Time.time + InvulnerableTime;
        SkatePlugin.Log.LogInfo("Insurance policy used: death cancelled, invulnerable for " + InvulnerableTime + " s");

        SkateHUD.Popup(Lang.T("СТРАХОВКА СРАБОТАЛА!", "INSURANCE PAID OUT!"),
                       new Color(1f, 0.85f, 0.3f), 3f, small: false);
        SkateHUD.Popup(Lang.F("Bail Insurance Co. оплатила твою смерть - ты неуязвим {0} сек", "Bail Insurance Co. covered your death - untouchable for {0} s", InvulnerableTime),
                       new Color(0.7f, 1f, 0.7f), 3f);
        SkateSounds.PlayUi(SkateSounds.Chime, 1f);
        PlayTotemFx(p);

        if (p.refs.view != null) NetSync.SendTotem(p);        // у остальных игроков страховка срабатывает без Die - шлём факт явно
        Progress.AddStat("insured", 1);

        SkateActivity.Local(SkateAct.Insured, 0);
        return true;
    }

    /// <summary>Эффект страховки - локально и у остальных игроков. Позиция - с тела, иначе Center().</summary>
    public static void PlayTotemFx(Player p)
    {
        if (p == null) return;
        Bodypart torso = p.refs.ragdoll != null ? p.refs.ragdoll.GetBodypart(BodypartType.Torso) : null;
        Vector3 pos = torso != null ? torso.transform.position : p.Center();
        SkateFx.TotemBurst(pos);
        // The local player already hears the chime through the UI source. Other players get it
        // positioned at the body.
        if (!p.IsLocal)
            AudioSource.PlayClipAtPoint(SkateSounds.Chime, pos, SkatePlugin.Volume.Value);
    }

    /// <summary>Окно неуязвимости режет весь урон по своему игроку.</summary>
    [HarmonyPatch(typeof(Player), nameof(Player.TakeDamage))]
    private static class Patch_Invulnerable
    {
        /// <summary>
        /// Returning false skips TakeDamage. Only the locally owned player is shielded.
        /// </summary>
        private static bool Prefix(Player __instance) =>
            !Invulnerable || __instance.refs.view == null || !__instance.refs.view.IsMine;
    }

    [HarmonyPatch(typeof(Player), nameof(Player.Die))]
    private static class Patch_Die
    {
        private static bool Prefix(Player __instance)
        {
            try
            {
                // Only the owning client decides. Remote copies die as usual.
                if (__instance.refs.view == null || !__instance.refs.view.IsMine) return true;

                if (Invulnerable)
                {
                    // в окне неуязвимости смерть отменяется
                    __instance.data.health = Mathf.Max(__instance.data.health, 1f);
                    return false;
                }
                // Die is skipped only if a policy was spent.
                return !TryUseInsurance(__instance);
            }
            catch (Exception e)
            {
                // Errors fall back to the vanilla death.
                SkatePlugin.Log.LogWarning("Insurance: " + e.Message);
                return true;
            }
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.RPCA_PlayerDie))]
    private static class Patch_RpcDie
    {
        /// <summary>
        /// Смерть, пришедшая через RPCA_PlayerDie: та же страховка или окно неуязвимости,
        /// затем остальным игрокам уходит RPCA_PlayerRevive.
        /// </summary>
        private static bool Prefix(Player __instance)
        {
            try
            {
                // A player that is already dead, or not ours, gets the vanilla RPC.
                if (__instance.refs.view == null || !__instance.refs.view.IsMine || __instance.data.dead) return true;
                if (!Invulnerable && !TryUseInsurance(__instance)) return true;

                // The local copy skipped the death, so only the other players need the revive.
                __instance.refs.view.RPC("RPCA_PlayerRevive", RpcTarget.Others);
                return false;
            }
            catch (Exception e)
            {
                SkatePlugin.Log.LogWarning("Insurance: " + e.Message);
                return true;
            }
        }
    }
}
