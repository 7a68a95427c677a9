/*
 * Turns fuel and rocket pickups into explosions when the ExplosiveFuel option is on.
 * TryExplodePickup checks the item and records the pickup in blown so it goes off only once. It
 * then asks the master client to remove the pickup and calls Explode, which plays the blast
 * locally through Effects and passes it on with NetSync.SendBoom. Effects hurts and pushes the
 * local player with a linear falloff. On the master client it also flings monsters and queues
 * nearby explosive pickups in chain. Tick has to run regularly: it fires each queued pickup once
 * its time comes, back through TryExplodePickup, which is how chains spread.
 */
using System.Collections.Generic;
using UnityEngine;
using Zorro.Core;

namespace CWSkate
{
    // Rocket fuel and rockets are explosive when the option is on: a blast hurts
    // and pushes the local player, flings monsters and chains to nearby fuel.
    internal static class Boom
    {
        /// <summary>
        /// The blast radius is this value times power: fuel gives 6, a rocket 7.8.
        /// </summary>
        public const float Radius = 6f;
        public const float MaxDamage = 55f;
        public const float Push = 14f;
        /// <summary>
        /// Ids of pickups already detonated, so a chain never blows the same pickup twice while its
        /// id is held. The set is emptied once it passes 500 entries, after which older ids are
        /// forgotten.
        /// </summary>
        private static readonly HashSet<int> blown = new HashSet<int>();
        /// <summary>
        /// Delayed detonations queued by Effects and fired by Tick.
        /// </summary>
        private static readonly List<Pending> chain = new List<Pending>();

        private struct Pending { public float at; public Pickup pickup; }

        /// <summary>
        /// Fuel gets power 1.0 and a rocket 1.3. An item with no part definition, or of another
        /// kind, is not explosive and leaves power at 0.
        /// </summary>
        public static bool IsExplosive(Item it, out float power)
        {
            power = 0f;
            PartDef d = SkateParts.DefOf(it);
            if (d == null) return false;
            if (d.Kind == PartKind.Fuel) { power = 1.0f; return true; }
            if (d.Kind == PartKind.Rocket) { power = 1.3f; return true; }
            return false;
        }

        // Ask the master client to remove a fuel/rocket pickup, then blow it up.
        // Returns true if it was an explosive and is handled.
        public static bool TryExplodePickup(Pickup p)
        {
            if (!SkatePlugin.ExplosiveFuel.Value || p == null || p.itemInstance == null) return false;
            float power;
            if (!IsExplosive(p.itemInstance.item, out power)) return false;
            // Uses the network view id so every client keys the same pickup alike, and falls back
            // to the Unity instance id when there is no view.
            int id = p.m_photonView != null ? p.m_photonView.ViewID : p.GetInstanceID();
            // A repeated id still returns true, so the caller treats it as handled, but nothing
            // explodes a second time.
            if (!blown.Add(id)) return true;
            if (blown.Count > 500) blown.Clear();
            Vector3 at = p.itemInstance.transform.position;
            try
            {
                // A failed remove request is only logged; the blast below still happens.
                if (p.m_photonView != null) p.m_photonView.RPC("RPC_Remove", Photon.Pun.RpcTarget.MasterClient);
            }
            catch (System.Exception e) { SkatePlugin.Log.LogWarning("Boom: " + e.Message); }
            Explode(at, power);
            return true;
        }

        public static void Explode(Vector3 at, float power)
        {
            SkatePlugin.Log.LogInfo("Boom at " + at + " (power " + power.ToString("0.0") + ")");
            Effects(at, power);
            NetSync.SendBoom(at, power);
        }

        // Local damage + chain detonation of nearby fuel. `at` is the blast point.
        public static void Effects(Vector3 at, float power)
        {
            SkateFx.Explosion(at, power);
            AudioSource.PlayClipAtPoint(SkateSounds.Boom, at, Mathf.Clamp01(SkatePlugin.Volume.Value * 1.3f));
            float r = Radius * power;

            Player local = Player.localPlayer;
            if (local != null && local.data != null && !local.data.dead)
            {
                Vector3 c = local.Center();
                float d = Vector3.Distance(c, at);
                if (d < r * 3f)
                {
                    // Shake reaches out to three radii and fades from 20 at the centre to 3 at the
                    // edge; halfway out it is 11.5.
                    try { GamefeelHandler.instance.perlin.AddShake(Mathf.Lerp(20f, 3f, d / (r * 3f)), 0.6f, 15f); }
                    catch { }
                    // The activity strength is 1.5 plus power inside the blast radius, and 1.0 in
                    // the outer shake zone.
                    SkateActivity.Local(SkateAct.Kaboom, 0, "", d < r ? 1.5f + power : 1.0f);
                }
                if (d < r)
                {
                    // Linear falloff from 1 at the centre to 0 at the radius. For fuel at distance
                    // 3, f is 0.5, which gives 27.5 damage, a horizontal push of 7, an upward push
                    // of 5.5 and a fall time of 1.7.
                    float f = 1f - d / r;
                    local.CallTakeDamageAndAddForceAndFall(MaxDamage * power * f,
                        Away(c, at) * (Push * power * f) + Vector3.up * (2f + 7f * f) * power, 1.2f + f);
                }
            }
            // Monsters and chain reactions are handled on the master client only; other clients
            // stop after the local player.
            if (!Photon.Pun.PhotonNetwork.IsMasterClient) return;
            foreach (Bot bot in Monsters.Bots)
            {
                if (bot == null) continue;
                Player m = Monsters.PlayerOf(bot);
                if (m == null || m.data == null || m.data.dead) continue;
                Vector3 c = bot.Center();
                float d = Vector3.Distance(c, at);
                if (d > r) continue;
                float f = 1f - d / r;
                // Monsters take no damage, only force: up to 21 times power sideways and 8 times
                // power upward.
                m.CallTakeDamageAndAddForceAndFall(0f, Away(c, at) * (21f * power * f) + Vector3.up * (8f * f * power), 2f + f);
            }

            if (!SkatePlugin.ExplosiveFuel.Value) return;
            PickupHandler ph = Singleton<PickupHandler>.Instance;
            if (ph == null || ph.m_pickup == null) return;
            foreach (Pickup pk in ph.m_pickup)
            {
                if (pk == null || pk.itemInstance == null) continue;
                if (!IsExplosive(pk.itemInstance.item, out _)) continue;
                float d = Vector3.Distance(pk.itemInstance.transform.position, at);
                // Only pickups from 0.3 out to 0.8 of the radius join the chain, which means 4.8
                // for fuel.
                if (d < 0.3f || d > r * 0.8f) continue;
                // Farther pickups wait longer: one at distance 4 goes off 0.15 + 4 × 0.06 = 0.39 s
                // later.
                chain.Add(new Pending { at = Time.time + 0.15f + d * 0.06f, pickup = pk });
            }
        }

        /// <summary>
        /// Returns the horizontal direction from the blast to the target, or forward when the
        /// target is almost straight above or below it.
        /// </summary>
        private static Vector3 Away(Vector3 from, Vector3 at)
        {
            Vector3 a = from - at;
            a.y = 0f;
            return a.sqrMagnitude > 0.01f ? a.normalized : Vector3.forward;
        }

        public static void Tick()
        {
            // Walks backward so that RemoveAt skips no entries. Blasts queued during
            // TryExplodePickup are appended past the current index and wait for the next Tick.
            for (int i = chain.Count - 1; i >= 0; i--)
            {
                if (Time.time < chain[i].at) continue;
                Pickup p = chain[i].pickup;
                chain.RemoveAt(i);
                TryExplodePickup(p);
            }
        }
    }
}
