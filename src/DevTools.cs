/*
 * Exposes test-only flags and multipliers that apply only while both the master dev switch and the
 * matching entry are on, and that other gameplay code reads through these properties. Action
 * methods spawn items in front of the local player, start or finish contracts, and edit the local
 * board's lifetime, fuel and parts. Each action reports its outcome through a colored HUD popup in
 * the current language, and the contract methods turn exceptions into a log warning and a popup
 * instead of letting them propagate.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;
using Zorro.Core;

namespace CWSkate
{
    // Тестирование: включается конфигом, и ещё есть переключатели по одному.
    // Без износа доски, идеальные приземления, усиленный прыжок, увеличенная скорость,
    // слабая гравитация, выдача предметов и управление контрактами.
    internal static class DevTools
    {
        /// <summary>
        /// Turning off the master switch disables every feature at once while keeping the
        /// individual entries as they were.
        /// </summary>
        private static bool On(ConfigEntry<bool> e) { return SkatePlugin.DevTools.Value && e.Value; }

        public static bool NoWear         { get { return On(SkatePlugin.DevNoWear); } }
        public static bool PerfectLandings{ get { return On(SkatePlugin.DevPerfectLandings); } }
        public static float JumpMul       { get { return On(SkatePlugin.DevSuperJump) ? 1.8f : 1f; } }
        public static float SpeedMul      { get { return On(SkatePlugin.DevDoubleSpeed) ? 2f : 1f; } }
        /// <summary>
        /// With low gravity on, a configured value of 20 becomes 20 × 0.3 = 6.
        /// </summary>
        public static float AirGravity    { get { return SkatePlugin.AirGravity.Value * (On(SkatePlugin.DevLowGravity) ? 0.3f : 1f); } }

        private static void Say(string ru, string en, bool bad = false, string extra = "")
        {
            // The extra text is appended after translation, so names and exception messages appear
            // as is; failures are tinted red and other messages light blue.
            SkateHUD.Popup(Lang.T(ru, en) + extra, bad ? new Color(1f, 0.6f, 0.5f) : new Color(0.6f, 0.9f, 1f), 2f, true);
        }

        // ---- выдача предметов ----
        public static void Give(Item it)
        {
            var me = Player.localPlayer;
            if (me == null) return;
            if (it == null) { Say("Предмет ещё не зарегистрирован", "That item isn't registered yet", true); return; }
            // The look vector is flattened so the spawn offset and rotation stay horizontal;
            // looking straight up or down leaves almost nothing, so world forward is used to keep
            // normalized and LookRotation valid.
            var look = me.data.lookDirection; look.y = 0f;
            if (look.sqrMagnitude < 0.0001f) look = Vector3.forward;
            // The point sits one unit ahead of the player's center and 0.3 units above it.
            Vector3 at = me.Center() + look.normalized * 1.0f + Vector3.up * 0.3f;
            // A new Guid gives each spawned item its own instance data.
            me.RequestCreatePickup(it, new ItemInstanceData(Guid.NewGuid()), at, Quaternion.LookRotation(look.normalized));
        }

        // ---- контракты ----
        public static readonly Type[] Deals = { typeof(RideToHellDeal), typeof(GrindKingsDeal), typeof(MonsterWheelsDeal), typeof(BailInsuranceDeal), typeof(BoomRocketsDeal) };

        public static void StartDeal(Type t, DIFFICULTY dif)
        {
            try
            {
                if (NetworkDealBoss.me == null) { Say("Контракты работают только в доме", "Deals only work in the house", true); return; }
                // The type must derive from NetworkDealBase and have a parameterless constructor;
                // otherwise the exception is caught below.
                var deal = (NetworkDealBase)Activator.CreateInstance(t);
                var allowed = deal.AllowedDifficulties;
                // A difficulty the deal does not allow is replaced by the last allowed entry,
                // while a null or empty list accepts any difficulty.
                if (allowed != null && allowed.Count > 0 && !allowed.Contains(dif)) dif = allowed[allowed.Count - 1];
                deal.Init(SingletonAsset<DealRewardDatabase>.Instance.GetRandom(), dif);
                NetworkDealBoss.me.AddDeal(deal);
                Say("Контракт запущен: ", "Deal started: ", false, deal.DealName);
            }
            catch (Exception ex) { SkatePlugin.Log.LogWarning("Dev deal: " + ex); Say("Не вышло: ", "Failed: ", true, ex.Message); }
        }

        public static void CompleteDeal()
        {
            try
            {
                if (NetworkDealBoss.activeDeal == null) { Say("Нет активного контракта", "No active deal", true); return; }
                NetworkDealBoss.CompleteDealAndClaimReward();
                Say("Контракт выполнен", "Deal completed");
            }
            catch (Exception ex) { SkatePlugin.Log.LogWarning("Dev complete deal: " + ex); Say("Не вышло: ", "Failed: ", true, ex.Message); }
        }

        public static string ActiveDealText()
        {
            // Any failure returns an empty string, so callers always get text.
            try
            {
                var d = NetworkDealBoss.activeDeal;
                if (d == null) return Lang.T("Активного контракта нет.", "No active deal.");
                // The result looks like "Now: Name  3 / 10  (State)".
                return Lang.T("Сейчас: ", "Now: ") + d.DealName + "  " + d.ProgressInt + " / " + d.RequiredAmount() +
                       "  (" + d.State + ")";
            }
            catch { return ""; }
        }

        // ---- доска ----
        public static void SetWear(float left)
        {
            var data = BoardWear.LocalData();
            var e = BoardWear.Entry(data, true);
            if (e == null) { Say("Нет доски в инвентаре", "No board in your inventory", true); return; }
            // The left value is a fraction of the maximum lifetime, so 0.5 sets half; it is not
            // clamped.
            e.m_lifeTimeLeft = e.m_maxLifeTime * left;
        }

        public static void FillFuel()
        {
            var data = BoardWear.LocalData();
            if (data == null) { Say("Нет доски в инвентаре", "No board in your inventory", true); return; }
            BoardUpgrades.SetFuel(data, BoardUpgrades.FullTank);
        }

        public static void ClearParts()
        {
            var data = BoardWear.LocalData();
            if (data == null) { Say("Нет доски в инвентаре", "No board in your inventory", true); return; }
            BoardUpgrades.Set(data, 0);
        }
    }
}
