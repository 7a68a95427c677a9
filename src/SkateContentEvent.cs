/*
 * Defines the content event for skate moments, worth its kind's base value times a combo factor, a
 * scene bonus and a global multiplier. Harmony patches tie it into the game. The ID mapper returns
 * a blank event for this ID so Deserialize can fill it. The player content patch polls
 * SkateActivity.Recent for each moment kind and adds a frame for each fresh one, or a Cruise frame
 * while riding. The monster content patches credit a chased player's escape. Comment text that
 * starts with Prefix is rendered through SkateComments.Resolve. Serialize and Deserialize must
 * keep the same field order.
 */
using System.Collections.Generic;
using System.Text;
using HarmonyLib;
using UnityEngine;
using Zorro.Core.Serizalization;

namespace CWSkate
{
    /// <summary>Player highlights produced by skateboarding and monster interactions.</summary>
    internal class SkateContentEvent : PlayerBaseEvent
    {
        /// <summary>
        /// Returned by GetID and matched in Patch_IDMapper to build a blank event.
        /// </summary>
        public const ushort ID = 47123;
        /// <summary>
        /// Comments whose text starts with this are rendered by Patch_CommentText instead of the
        /// game's own text lookup.
        /// </summary>
        public const string Prefix = "CWSKATE|";

        public SkateAct kind;
        public byte combo;
        public string trick = "";
        /// <summary>
        /// Not serialized, so a deserialized event keeps the default of 1.
        /// </summary>
        public float bonus = 1f;

        /// <summary>
        /// Kinds not listed are worth 10.
        /// </summary>
        public static float BaseValue(SkateAct k)
        {
            switch (k)
            {
                case SkateAct.Cruise: return 15f;
                case SkateAct.Ollie: return 25f;
                case SkateAct.Flip: return 45f;
                case SkateAct.Grab: return 40f;
                case SkateAct.Spin: return 45f;
                case SkateAct.Grind: return 55f;
                case SkateAct.Manual: return 30f;
                case SkateAct.BigAir: return 65f;
                case SkateAct.Combo: return 50f;
                case SkateAct.Bail: return 50f;
                case SkateAct.MonsterBonk: return 130f;
                case SkateAct.SmackPlayer: return 60f;
                case SkateAct.SmackMonster: return 110f;
                case SkateAct.GodSmack: return 300f;
                case SkateAct.Wallride: return 70f;
                case SkateAct.Wallplant: return 60f;
                case SkateAct.DropIn: return 40f;
                case SkateAct.BoardThrow: return 45f;
                case SkateAct.BoardDance: return 60f;
                case SkateAct.Escape: return 90f;
                case SkateAct.HippieJump: return 60f;
                case SkateAct.BoardSnap: return 220f;
                case SkateAct.WornBoard: return 25f;
                case SkateAct.MonsterGrind: return 140f;
                case SkateAct.Skitch: return 70f;
                case SkateAct.Humbled: return 250f;
                case SkateAct.Train: return 80f;
                case SkateAct.RocketRide: return 90f;
                case SkateAct.Insured: return 200f;
                case SkateAct.Kaboom: return 160f;
                default: return 10f;
            }
        }

        /// <summary>Chains are worth more, but cannot be farmed to infinity by one player.</summary>
        public static float ComboFactor(int combo)
        {
            // A combo of 0 or 1 gives 1, a combo of 3 gives 1.4, and any combo of 11 or more is
            // capped at 3.
            return 1f + 0.2f * Mathf.Clamp(combo - 1, 0, 10);
        }

        public SkateContentEvent() { }
        public SkateContentEvent(string playerName, int actorNumber, Vector3 worldPosition, SkateAct kind, int combo, string trick)
            : base(playerName, actorNumber, worldPosition)
        {
            this.kind = kind;
            // Clamped so the value fits the single byte it is serialized as.
            this.combo = (byte)Mathf.Clamp(combo, 0, 255);
            this.trick = trick ?? "";
        }

        public override float GetContentValue()
        {
            // Flip with combo 3, bonus 2 and multiplier 1 gives 45 * 1.4 * 2 = 126.
            return BaseValue(kind) * ComboFactor(combo) * bonus * SkatePlugin.ContentMultiplier.Value;
        }

        // ------------------------------ scene scoring ------------------------------

        /// <summary>1 + scene factors: monster proximity by the closest monster,
        /// nearby skaters riding, filming right now, and the player's aura.</summary>
        public static float SceneBonus(Player p)
        {
            // Example: nearest monster at 4 m, two other riders nearby and the local player
            // filming gives 2 * 1.4 * 1.5 = 4.2.
            float b = 1f;
            Vector3 head = p.HeadPosition();
            float nearest = Monsters.Nearest(head);
            int riders = 0;
            PlayerHandler ph = PlayerHandler.instance;
            if (ph != null && ph.players != null)
                foreach (Player o in ph.players)
                {
                    // Only living, non-AI players other than p within 15 m count; at most 3 riders
                    // add up to 1.6.
                    if (o == null || o == p || o.ai || o.data == null || o.data.dead) continue;
                    if (Vector3.Distance(o.HeadPosition(), head) >= 15f) continue;
                    if (Patch_PlayerContent.IsRiding(o)) riders++;
                }
            if (nearest < 5f) b *= 2f;
            else if (nearest < 12f) b *= 1.5f;
            if (riders > 0) b *= 1f + 0.2f * Mathf.Min(riders, 3);
            // Only the local player's held item can be checked for a camera.
            if (p.IsLocal && p.data.currentItem != null && p.data.currentItem.GetComponent<VideoCamera>() != null)
                b *= 1.5f;
            long aura = p.IsLocal ? Progress.Aura : NetSync.GetAura(p);
            // Rank index 1 or lower adds nothing; rank index 3 gives 1.1.
            if (aura > 0) b *= 1f + 0.05f * Mathf.Max(0, Aura.RankIndex(aura) - 1);
            return b;
        }

        public override ushort GetID() { return ID; }
        public override string GetName() { return "Skate_" + kind; }
        /// <summary>
        /// Uses the same actor * 64 + kind packing as SkateActivity, so one player's kind maps to
        /// one ID.
        /// </summary>
        public override int GetUniqueID() { return actorNumber * 64 + (byte)kind; }
        /// <summary>
        /// No fixed list of comments; GenerateComment builds the text instead.
        /// </summary>
        public override string[] GetAllComments() { return new string[0]; }

        public override Comment GenerateComment()
        {
            // Combos show as "x" plus the count, at least "x1"; other kinds show the trick text.
            string detail = kind == SkateAct.Combo ? "x" + Mathf.Max(1, combo) : trick;
            // The text is Prefix, the section, a random number from 0 to 9999 and the detail, with
            // "|" between the parts.
            return new Comment(Prefix + SkateComments.Section(kind) + "|" + UnityEngine.Random.Range(0, 10000) + "|" + detail,
                playerName);
        }

        public override void Serialize(BinarySerializer serializer)
        {
            base.Serialize(serializer);
            // Kind, combo and trick must stay in this order to match Deserialize.
            serializer.WriteByte((byte)kind); serializer.WriteByte(combo);
            serializer.WriteString(trick ?? "", Encoding.UTF8);
        }

        public override void Deserialize(BinaryDeserializer deserializer)
        {
            base.Deserialize(deserializer);
            kind = (SkateAct)deserializer.ReadByte();
            combo = deserializer.ReadByte();
            trick = deserializer.ReadString(Encoding.UTF8);
        }

        #region Registration and providers

        [HarmonyPatch(typeof(ContentEventIDMapper), nameof(ContentEventIDMapper.GetContentEvent))]
        private static class Patch_IDMapper
        {
            /// <summary>
            /// Returning false skips the original mapper, which does not know this ID.
            /// </summary>
            private static bool Prefix(ushort id, ref ContentEvent __result)
            {
                if (id != ID) return true;
                __result = new SkateContentEvent();
                return false;
            }
        }

        [HarmonyPatch(typeof(PlayerContentProvider), nameof(PlayerContentProvider.GetContent))]
        private static class Patch_PlayerContent
        {
            /// <summary>
            /// Frames are added in this order; Cruise is left out and is only added when none of
            /// these is fresh.
            /// </summary>
            private static readonly SkateAct[] Moments =
            {
                SkateAct.Ollie, SkateAct.Flip, SkateAct.Grab, SkateAct.Spin, SkateAct.Grind,
                SkateAct.Manual, SkateAct.BigAir, SkateAct.Combo, SkateAct.Bail, SkateAct.MonsterBonk,
                SkateAct.SmackPlayer, SkateAct.SmackMonster, SkateAct.GodSmack, SkateAct.Wallride,
                SkateAct.Wallplant, SkateAct.DropIn, SkateAct.BoardThrow, SkateAct.BoardDance, SkateAct.Escape,
                SkateAct.HippieJump, SkateAct.BoardSnap, SkateAct.WornBoard, SkateAct.MonsterGrind,
                SkateAct.Skitch, SkateAct.Humbled, SkateAct.Train, SkateAct.RocketRide,
                SkateAct.Insured, SkateAct.Kaboom
            };

            private static void Postfix(PlayerContentProvider __instance, List<ContentEventFrame> contentEvents, float seenAmount, float time)
            {
                try
                {
                    if (!SkatePlugin.SkateContent.Value) return;
                    Player player = __instance.player;
                    if (player == null) return;
                    // A filmed monster credits its target's recent escape.
                    if (player.ai) { ChaseOnCamera(player, contentEvents, seenAmount, time); return; }
                    if (player.refs.view == null || player.refs.view.Owner == null) return;
                    string pname = player.refs.view.Owner.NickName;
                    int actor = player.refs.view.Owner.ActorNumber;
                    Vector3 pos = player.HeadPosition();
                    bool bonus = SkatePlugin.ContentBonuses.Value;
                    // A value of -1 means not yet computed, so the first fresh moment pays for
                    // SceneBonus once per call.
                    float scene = -1f;   // computed lazily: scanning monsters every frame is waste
                    bool produced = false;
                    foreach (SkateAct k in Moments)
                    {
                        if (!SkateActivity.Recent(actor, k, out int combo, out string trick, out float power))
                            continue;
                        if (bonus && scene < 0f) scene = SceneBonus(player);
                        SkateContentEvent evt = new SkateContentEvent(pname, actor, pos, k, combo, trick)
                        { bonus = bonus ? Mathf.Clamp(power * scene, 1f, 10f) : 1f };
                        contentEvents.Add(new ContentEventFrame(evt, seenAmount, time));
                        produced = true;
                    }
                    // Cruise is only added when no other moment was fresh.
                    if (!produced && IsRiding(player))
                    {
                        // Between discrete trick events, riding footage still counts as cruising.
                        SkateContentEvent evt = new SkateContentEvent(pname, actor, pos, SkateAct.Cruise, 0, "")
                        { bonus = bonus ? Mathf.Clamp(SceneBonus(player), 1f, 10f) : 1f };
                        contentEvents.Add(new ContentEventFrame(evt, seenAmount, time));
                    }
                }
                catch (System.Exception e) { SkatePlugin.Log.LogWarning("Skate content: " + e.Message); }
            }

            /// <summary>When a monster is filmed, its target's recent escape is emitted
            /// as content credited to that target.</summary>
            internal static void ChaseOnCamera(Player monster, List<ContentEventFrame> contentEvents, float seenAmount, float time)
            {
                Bot bot = Monsters.BotOf(monster);
                Player target = bot != null ? bot.targetPlayer : null;
                // The escape is credited to the monster's target, at the monster's head position.
                if (target == null || target.ai || target.refs.view == null || target.refs.view.Owner == null) return;
                int actor = target.refs.view.Owner.ActorNumber;
                if (!SkateActivity.Recent(actor, SkateAct.Escape, out int combo, out string trick, out float power))
                    return;
                bool bonus = SkatePlugin.ContentBonuses.Value;
                SkateContentEvent evt = new SkateContentEvent(target.refs.view.Owner.NickName, actor,
                        monster.HeadPosition(), SkateAct.Escape, combo, trick)
                { bonus = bonus ? Mathf.Clamp(power * SceneBonus(target), 1f, 10f) : 1f };
                contentEvents.Add(new ContentEventFrame(evt, seenAmount, time));
            }

            /// <summary>
            /// The local player is read from the controller; other players are read from the state
            /// NetSync holds for them.
            /// </summary>
            internal static bool IsRiding(Player p)
            {
                if (p.IsLocal)
                    return SkateController.Local != null && SkateController.Local.Riding;
                return NetSync.GetState(p) == NetSync.StateRiding;
            }
        }

        /// <summary>Base monsters are separate content providers.  Patch their
        /// GetContent overrides so chase footage is credited too.</summary>
        [HarmonyPatch]
        private static class Patch_MonsterContent
        {
            /// <summary>
            /// Collects the GetContent declared on each MonsterContentProvider subclass, skipping
            /// abstract ones. The set keeps any method from being patched twice.
            /// </summary>
            private static System.Collections.Generic.IEnumerable<System.Reflection.MethodBase> TargetMethods()
            {
                System.Collections.Generic.HashSet<System.Reflection.MethodBase> seen =
                    new System.Collections.Generic.HashSet<System.Reflection.MethodBase>();
                foreach (System.Type t in AccessTools.GetTypesFromAssembly(typeof(MonsterContentProvider).Assembly))
                {
                    if (t == null || !typeof(MonsterContentProvider).IsAssignableFrom(t))
                        continue;
                    System.Reflection.MethodInfo m = AccessTools.DeclaredMethod(
                        t, nameof(ContentProvider.GetContent));
                    if (m != null && !m.IsAbstract && seen.Add(m))
                        yield return m;
                }
            }

            private static readonly System.Collections.Generic.Dictionary<ContentProvider, Player> owners =
                new System.Collections.Generic.Dictionary<ContentProvider, Player>();

            /// <summary>
            /// Parameters are bound by position; the third one (index 2) is not used.
            /// </summary>
            private static void Postfix(ContentProvider __instance, List<ContentEventFrame> __0, float __1, float __3)
            {
                List<ContentEventFrame> contentEvents = __0;
                float seenAmount = __1;
                float time = __3;
                try
                {
                    if (!SkatePlugin.SkateContent.Value || __instance == null || contentEvents == null) return;
                    // Owner lookups are cached per provider.
                    if (!owners.TryGetValue(__instance, out Player player) || player == null)
                    {
                        player = __instance.GetComponentInParent<Player>();
                        // Falls back to searching the whole hierarchy under the root when no
                        // parent holds a Player.
                        if (player == null) player = __instance.transform.root.GetComponentInChildren<Player>();
                        // The cache is cleared once it grows past 128 entries.
                        if (owners.Count > 128) owners.Clear();
                        owners[__instance] = player;
                    }
                    // Only providers owned by an AI player pass on chase content.
                    if (player != null && player.ai)
                        SkateContentEvent.Patch_PlayerContent.ChaseOnCamera(player, contentEvents, seenAmount, time);
                }
                catch (System.Exception e) { SkatePlugin.Log.LogWarning("Chase content: " + e.Message); }
            }
        }

        [HarmonyPatch(typeof(CommentUI), nameof(CommentUI.GetLocalizedText))]
        private static class Patch_CommentText
        {
            private static bool Prefix(Comment comment, ref string __result)
            {
                if (comment == null || comment.Text == null || !comment.Text.StartsWith(SkateContentEvent.Prefix))
                    return true;   // not ours: vanilla text rendering (and other mods) keep going
                // Resolves the text together with the commenting player.
                __result = SkateComments.Resolve(comment.Text, comment.Player);
                return false;
            }
        }

        #endregion
    }
}
