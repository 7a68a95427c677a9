using UnityEngine;

namespace CWSkate
{
    // The board has "durability". We reuse the hoverboard's lifetime code:
    // ItemInstanceData carries a LifeTimeEntry that the hoverboard normally burns by the second.
    // We burn it by distance instead, and when it runs out the board snaps.
    //
    // Full HP = 100, like on the hoverboard. It is per item instance: a new board starts fresh.
    internal static class BoardWear
    {
        public const float Max = 100f;

        /// <summary>
        /// With create false this never adds an entry, so reading wear leaves the item data
        /// untouched.
        /// </summary>
        public static LifeTimeEntry Entry(ItemInstanceData data, bool create)
        {
            if (data == null) return null;
            if (data.TryGetEntry<LifeTimeEntry>(out var e)) return e;
            if (!create) return null;
            e = new LifeTimeEntry { m_lifeTimeLeft = Max, m_maxLifeTime = Max };
            data.AddDataEntry(e);
            return e;
        }

        // 0..1, full board = 1. No entry yet = a fresh board = 1.
        public static float Of(ItemInstanceData data)
        {
            var e = Entry(data, false);
            if (e == null || e.m_maxLifeTime <= 0f) return 1f;
            return Mathf.Clamp01(e.m_lifeTimeLeft / e.m_maxLifeTime);
        }

        public static ItemInstanceData LocalData()
        {
            var p = Player.localPlayer;
            if (p == null || !SkateItem.FindSlot(p, out int i)
                || !p.TryGetInventory(out var inv)) return null;
            return inv.slots[i].ItemInSlot.data;
        }

        public static float Local => SkatePlugin.WearEnabled.Value ? Of(LocalData()) : 1f;
        /// <summary>
        /// This is false with no board, and a board without an entry reads as full, so it is never
        /// broken.
        /// </summary>
        public static bool LocalBroken => SkatePlugin.WearEnabled.Value && LocalData() != null && Of(LocalData()) <= 0f;

        public static void Damage(float amount)
        {
            if (!SkatePlugin.WearEnabled.Value || amount <= 0f || DevTools.NoWear) return;
            var data = LocalData();
            if (data == null) return;

            var e = Entry(data, true);
            if (e == null) return;
            // An entry with a zero max would make the ratios below divide by zero, so it is
            // treated as a 100 HP board.
            if (e.m_maxLifeTime <= 0f) e.m_maxLifeTime = Max;

            var before = e.m_lifeTimeLeft / e.m_maxLifeTime;
            // Wear is scaled by the config rate and the upgrade multiplier, and the value never
            // drops below 0. For example, amount 2 at rate 1.5 with multiplier 0.5 takes 1.5 HP.
            e.m_lifeTimeLeft = Mathf.Max(0f, e.m_lifeTimeLeft - amount * SkatePlugin.WearRate.Value * BoardUpgrades.WearMul);
            var now = e.m_lifeTimeLeft / e.m_maxLifeTime;

            // Warn once, as it crosses a threshold, not every frame.
            if (before > 0.5f && now <= 0.5f && now > 0f)
                SkateHUD.Popup(Lang.T("ДОСКА ТРЕСКАЕТСЯ", "YOUR BOARD IS CRACKING"), new Color(1f, 0.75f, 0.4f), 2f, true);
            // Because of the now > 0 checks, a hit that lands on 0 shows no warning, while one
            // large hit can cross both thresholds and show both.
            if (before > 0.2f && now <= 0.2f && now > 0f)
            {
                SkateHUD.Popup(Lang.T("ДОСКА ВОТ-ВОТ СЛОМАЕТСЯ!", "THE BOARD IS ABOUT TO SNAP!"), new Color(1f, 0.45f, 0.3f), 2.4f, true);
                SkateSounds.PlayUi(SkateSounds.Creak, 0.8f);
            }
        }

        // The board is GONE: remove it from the slot, spawn the broken pieces, tell everyone.
        public static void Snap(Player p, Vector3 pos, Quaternion rot, Vector3 vel, float scale)
        {
            if (p == null || !SkateItem.FindSlot(p, out int i) || !p.TryGetInventory(out var inv)) return;

            if (p.data.selectedItemSlot == i) p.data.selectedItemSlot = -1;
            // This is read before the slot is emptied on the next line.
            bool wasPro = SkateItem.IsPro(inv.slots[i].ItemInSlot.item);
            inv.TryRemoveItemFromSlot(i, out _);

            // Pieces keep the board's own skin.
            BrokenBoard.Spawn(pos, rot, vel, scale, wasPro ? Skins.RideToHell : Skins.Local);
            if (p.refs.view != null) NetSync.SendSnap(p, pos, rot, vel, scale);

            SkateHUD.Popup(Lang.T("ДОСКА СЛОМАЛАСЬ ПОПОЛАМ!", "YOUR BOARD SNAPPED IN HALF!"), new Color(1f, 0.35f, 0.3f), 3f, false);
            SkateHUD.Popup(Lang.T("купи новую в магазине", "buy a new one in the shop"), new Color(1f, 0.7f, 0.6f), 3f, true);

            Progress.AddStat("boards_broken", 1L, true);
            // Strength grows with speed and is capped, so 10 m/s gives 1.5 and 20 m/s or more
            // gives 2.
            SkateActivity.Local(SkateAct.BoardSnap, 0, "", Mathf.Clamp(1f + vel.magnitude * 0.05f, 1f, 2f));
        }
    }
}
