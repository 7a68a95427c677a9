// Stand-in for the host game: the player's ragdoll, its body parts and how they follow the animation.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public enum BodypartType
{
    Hip, Torso, Head, Shoulder_L, Arm_L, Elbow_L, Hand_L, Shoulder_R, Arm_R, Elbow_R, Hand_R,
    Hip_L, Leg_L, Knee_L, Foot_L, Hip_R, Leg_R, Knee_R, Foot_R
}

public class Bodypart : MonoBehaviour
{
    public BodypartType bodypartType;
    public Rigidbody rig;
    public GameObject animationTarget;
    public Player player;

    // Landing on something flat counts as ground, as the game's body parts report it.
    private void OnCollisionEnter(Collision collision)
    {
        if (player == null || collision.collider.GetComponentInParent<Player>() == player) return;
        if (collision.GetContact(0).normal.y > 0.5f)
        {
            player.data.isGrounded = true;
            player.data.sinceGrounded = 0f;
        }
    }
}

public class PlayerRagdoll : MonoBehaviour
{
    public static float RagdollIfFellForLongerThan = 2f;

    public Player player;
    public float drag = 0.9f;
    public List<Bodypart> bodypartList = new List<Bodypart>();
    public List<Rigidbody> rigList = new List<Rigidbody>();
    private readonly Dictionary<BodypartType, Bodypart> byType = new Dictionary<BodypartType, Bodypart>();
    private float groundY;

    public void Register(Bodypart part)
    {
        bodypartList.Add(part);
        rigList.Add(part.rig);
        byType[part.bodypartType] = part;
    }

    public Bodypart GetBodypart(BodypartType type) => byType.TryGetValue(type, out var b) ? b : null;

    private Rigidbody Hip => GetBodypart(BodypartType.Hip).rig;

    // Standing, the body is damped by drag and follows the animation; fallen, it falls under
    // gravity as one limp piece that tips over.
    private void FixedUpdate()
    {
        bool limp = player.Ragdoll();
        if (limp && !wasLimp)
        {
            var hip = GetBodypart(BodypartType.Hip).rig;
            var flat = new Vector3(hip.linearVelocity.x, 0f, hip.linearVelocity.z);
            var axis = Vector3.Cross(Vector3.up, flat.sqrMagnitude > 0.01f ? flat.normalized : hip.transform.forward);
            hip.angularVelocity = axis * 4f;
        }
        wasLimp = limp;
        foreach (var rig in rigList)
        {
            if (rig == null || rig.isKinematic) continue;
            rig.useGravity = limp;
            // Drag takes (1 - drag) of this step's velocity away, as an acceleration, so the
            // controllers' compensation and velocities they set this step stay exact.
            if (!limp) rig.AddForce(-rig.linearVelocity * (1f - drag) / Time.fixedDeltaTime, ForceMode.Acceleration);
        }
        if (limp) HoldTogether();
        else FollowAnim();
    }

    private bool wasLimp;

    private void HoldTogether()
    {
        var hip = GetBodypart(BodypartType.Hip);
        var anim = player.refs.animatorTransform;
        var animHip = hip.animationTarget.transform.position;
        if (Vector3.Dot(hip.rig.rotation * Vector3.up, Vector3.up) < 0.1f) hip.rig.angularVelocity = Vector3.zero;
        foreach (var part in bodypartList)
        {
            if (part == hip) continue;
            var offset = Quaternion.Inverse(anim.rotation) * (part.animationTarget.transform.position - animHip);
            var want = hip.rig.position + hip.rig.rotation * offset;
            var acc = (want - part.rig.position) * 250f - (part.rig.linearVelocity - hip.rig.linearVelocity) * 22f;
            part.rig.AddForce(Vector3.ClampMagnitude(acc, 600f), ForceMode.Acceleration);
            part.rig.rotation = hip.rig.rotation;
        }
    }

    // Pulls every part toward its animation target, measured from the physical hip.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FollowAnim()
    {
        var hip = GetBodypart(BodypartType.Hip);
        var animHip = hip.animationTarget.transform.position;
        var hipVel = hip.rig.linearVelocity;
        foreach (var part in bodypartList)
        {
            var target = part.animationTarget.transform;
            if (part != hip)
            {
                var want = hip.rig.position + (target.position - animHip);
                var acc = (want - part.rig.position) * 250f - (part.rig.linearVelocity - hipVel) * 22f;
                part.rig.AddForce(Vector3.ClampMagnitude(acc, 600f), ForceMode.Acceleration);
            }
            part.rig.rotation = Quaternion.Slerp(part.rig.rotation, target.rotation, 0.5f);
            part.rig.angularVelocity *= 0.5f;
        }
    }

    // The balance helper: finds the ground under the hip and holds the hip at standing height above it.
    // Standing, it reaches well below the hip; coming down, the feet must be near the ground first.
    // Other players' bodies and loose props (a rigidbody that isn't kinematic) are not ground.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GroundRaycast(bool a, bool b, bool c)
    {
        var d = player.data;
        var hip = Hip;
        float reach = d.targetHeight + (d.isGrounded ? 0.35f : 0.1f);
        RaycastHit best = default;
        bool found = false;
        foreach (var h in Physics.RaycastAll(hip.position, Vector3.down, reach, HelperFunctions.GetMask(HelperFunctions.LayerType.TerrainDetailed) | LayerMask.GetMask("Interactable", "Item"), QueryTriggerInteraction.Ignore))
        {
            if (h.collider.GetComponentInParent<Player>() == player || (found && h.distance >= best.distance)
                || (h.rigidbody != null && !h.rigidbody.isKinematic)) continue;
            best = h;
            found = true;
        }
        d.isGrounded = found && d.sinceJump > 0.1f;
        if (!d.isGrounded) return;
        d.groundNormal = best.normal;
        d.sinceGrounded = 0f;
        groundY = best.point.y;
        float err = groundY + d.targetHeight - hip.position.y;
        float vy = hip.linearVelocity.y;
        var up = Vector3.up * ((err * 12f - vy) * 18f + vy * (1f - drag) / Time.fixedDeltaTime);
        foreach (var rig in rigList)
            if (rig != null && !rig.isKinematic) rig.AddForce(up, ForceMode.Acceleration);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddForce(Vector3 force, ForceMode forceMode)
    {
        foreach (var rig in rigList)
            if (rig != null) rig.AddForce(force, forceMode);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddForce(Vector3 force, ForceMode forceMode, Vector3 position, float range)
    {
        foreach (var rig in rigList)
        {
            if (rig == null) continue;
            float falloff = range > 0f ? Mathf.Clamp01(1f - Vector3.Distance(rig.position, position) / range) : 1f;
            rig.AddForce(force * falloff, forceMode);
        }
    }

    public void CallFall(float seconds)
    {
        player.data.fallTime = Mathf.Max(player.data.fallTime, seconds);
    }
}
