/*
 * Harmony prefixes watch forces, damage and black-hole pull aimed at the local rider's ragdoll and
 * add them to static accumulators, without changing how the game applies them. IsRider limits each
 * hook to the rider, and Add turns every force mode into either Impulse or Accel. Two flags
 * silence the hooks so those forces are never counted: Self while the player's own controller runs
 * FixedUpdate, and fromTrampoline while a trampoline runs FixedUpdate.
 */
using HarmonyLib;
using UnityEngine;

namespace CWSkate;

/// <summary>
/// Captures external forces and damage targeted at the skating player into impulse, acceleration
/// and damage accumulators that SkateController reads and clears.
/// </summary>
static class ExternalForces
{
    public static Vector3 Impulse, Accel;
    public static float Damage;
    public static bool Self;
    static bool fromTrampoline;

    /// <summary>
    /// True only while the local SkateController is riding and the given ragdoll belongs to its
    /// player, so forces on other players are ignored.
    /// </summary>
    static bool IsRider(PlayerRagdoll rag)
    {
        var sc = SkateController.Local;
        return sc != null && sc.Riding && sc.player != null && sc.player.refs.ragdoll == rag;
    }

    /// <summary>
    /// Impulse and Force modes are divided by 60. For example, an Impulse of (60,0,0) at scale 1
    /// adds (1,0,0) to Impulse, and at the falloff scale of 0.6 it adds (0.6,0,0).
    /// </summary>
    static void Add(Vector3 force, ForceMode mode, float scale)
    {
        if (Self || fromTrampoline) return;
        switch (mode)
        {
            case ForceMode.VelocityChange: Impulse += force * scale; break;
            case ForceMode.Acceleration: Accel += force * scale; break;
            case ForceMode.Impulse: Impulse += force * (scale / 60f); break;
            case ForceMode.Force: Accel += force * (scale / 60f); break;
        }
    }

    public static void Clear() { Impulse = Accel = Vector3.zero; Damage = 0f; }

    [HarmonyPatch(typeof(PlayerRagdoll), nameof(PlayerRagdoll.AddForce), new[] { typeof(Vector3), typeof(ForceMode) })]
    static class Patch_AddForce
    {
        static void Prefix(PlayerRagdoll __instance, Vector3 force, ForceMode forceMode)
        {
            if (IsRider(__instance)) Add(force, forceMode, 1f);
        }
    }

    [HarmonyPatch(typeof(PlayerRagdoll), nameof(PlayerRagdoll.AddForce), new[] { typeof(Vector3), typeof(ForceMode), typeof(Vector3), typeof(float) })]
    static class Patch_AddForceFalloff
    {
        static void Prefix(PlayerRagdoll __instance, Vector3 force, ForceMode forceMode)
        {
            if (IsRider(__instance)) Add(force, forceMode, 0.6f);
        }
    }

    [HarmonyPatch(typeof(Player), "RPCA_AddForceToBodyParts")]
    static class Patch_BodyParts
    {
        static void Prefix(Player __instance, Vector3[] vector3s)
        {
            // Only the strongest body-part force counts, at 0.4 of its size, so several parts
            // pushed at once do not add up.
            if (vector3s == null || !IsRider(__instance.refs.ragdoll)) return;
            Vector3 biggest = Vector3.zero;
            foreach (var v in vector3s) if (v.sqrMagnitude > biggest.sqrMagnitude) biggest = v;
            Add(biggest, ForceMode.VelocityChange, 0.4f);
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.TakeDamage))]
    static class Patch_Damage
    {
        static void Prefix(Player __instance, float damage)
        {
            if (SponsorItems.Invulnerable) return;
            if (!fromTrampoline && IsRider(__instance.refs.ragdoll)) Damage += damage;
        }
    }

    [HarmonyPatch(typeof(PlayerController), "FixedUpdate")]
    static class Patch_OwnController
    {
        /// <summary>
        /// The previous value is kept in __state and restored by the Finalizer. Harmony runs the
        /// Finalizer even if FixedUpdate throws, so Self cannot stay stuck at true.
        /// </summary>
        static void Prefix(out bool __state) { __state = Self; Self = true; }
        static void Finalizer(bool __state) => Self = __state;
    }

    [HarmonyPatch(typeof(BlackHole), "FixedUpdate")]
    static class Patch_BlackHole
    {
        static void Postfix(BlackHole __instance)
        {
            try
            {
                var p = Player.localPlayer;
                if (p == null || !IsRider(p.refs.ragdoll) || __instance.scale == null || __instance.inner == null) return;
                // Worked example: a scale x of 10 and an inner x of 0.4 give r 5, r2 2 and an
                // outer reach of 26. At distance 14, InverseLerp gives 0.5, so force * 0.125 is
                // applied along the unnormalized offset, whose length grows with distance.
                float r = __instance.scale.localScale.x * 0.5f;
                float r2 = r * __instance.inner.localScale.x;
                r = r * 1.2f + 20f;
                Vector3 c = p.Center();
                float d = Vector3.Distance(__instance.transform.position, c);
                if (d > r) return;
                float b = Mathf.InverseLerp(r, r2, d);
                Accel += (__instance.transform.position - c) * (__instance.force * b * b * 0.5f);
            }
            catch { }
        }
    }

    /// <summary>Skips trampoline collisions for the rider's body parts.</summary>
    [HarmonyPatch(typeof(Trampoline), nameof(Trampoline.CollideWithSurface))]
    static class Patch_TrampolineCollide
    {
        static bool Prefix(Bodypart part)
        {
            try
            {
                // Returning false makes Harmony skip the original collision, so only the rider's
                // body parts do not bounce. Any error falls back to the normal collision.
                var p = part != null ? part.GetComponentInParent<Player>() : null;
                return p == null || !IsRider(p.refs.ragdoll);
            }
            catch { return true; }
        }
    }

    [HarmonyPatch(typeof(Trampoline), "FixedUpdate")]
    static class Patch_TrampolineFixed
    {
        static void Prefix() => fromTrampoline = true;
        static void Finalizer() => fromTrampoline = false;
    }
}
