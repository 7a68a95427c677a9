// Stand-in for the host game: the player controller (walking, gravity, jumping) and the animation rig.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    public float movementForce = 10f;
    public float walkSpeed = 2.3f, sprintSpeed = 4.5f;
    public float jumpImpulse = 7f;
    public float gravity = 20f;

    private Player player;

    private void Awake() { player = GetComponent<Player>(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FixedUpdate()
    {
        if (player.data.dead || player.Ragdoll())
        {
            // A body lying on something counts as on the ground, so the fall timer doesn't run on.
            var hip = player.refs.ragdoll.GetBodypart(BodypartType.Hip).rig.position;
            player.data.isGrounded = Physics.Raycast(hip, Vector3.down, 0.4f, HelperFunctions.GetMask(HelperFunctions.LayerType.TerrainDetailed), QueryTriggerInteraction.Ignore);
            if (player.data.isGrounded) player.data.sinceGrounded = 0f;
            return;
        }
        Movement();
        Gravity();
        TryJump();
    }

    // Walks along the look direction at walking or sprinting speed, standing on the ground.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Movement()
    {
        var d = player.data;
        var rag = player.refs.ragdoll;
        rag.GroundRaycast(false, false, false);
        var fwd = new Vector3(d.lookDirection.x, 0f, d.lookDirection.z).normalized;
        var right = Vector3.Cross(Vector3.up, fwd);
        var move = player.input.movementInput;
        var dir = Vector3.ClampMagnitude(fwd * move.y + right * move.x, 1f);
        d.movementVector = dir;
        var v = rag.GetBodypart(BodypartType.Hip).rig.linearVelocity;
        var flat = new Vector3(v.x, 0f, v.z);
        var target = dir * (player.input.sprintIsPressed ? sprintSpeed : walkSpeed);
        float comp = (1f - rag.drag) / Time.fixedDeltaTime;
        var acc = (target - flat) * movementForce * (d.isGrounded ? 1f : 0.2f) + flat * comp;
        rag.AddForce(new Vector3(acc.x, 0f, acc.z), ForceMode.Acceleration);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Gravity()
    {
        var rag = player.refs.ragdoll;
        float comp = (1f - rag.drag) / Time.fixedDeltaTime;
        if (!player.data.isGrounded)
            rag.AddForce(Vector3.down * gravity + Vector3.up * rag.GetBodypart(BodypartType.Hip).rig.linearVelocity.y * comp, ForceMode.Acceleration);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void TryJump()
    {
        var d = player.data;
        if (!player.input.jumpWasPressed || !d.isGrounded || d.sinceJump < 0.3f) return;
        foreach (var rig in player.refs.ragdoll.rigList)
            rig.linearVelocity = new Vector3(rig.linearVelocity.x, jumpImpulse, rig.linearVelocity.z);
        d.sinceJump = 0f;
        d.isGrounded = false;
    }
}

// Poses the animation rig: a bone per body part, turned to the look direction or to the
// rotation override, reset to the rest pose every frame as an animator would.
public class PlayerAnimationHandler : MonoBehaviour
{
    private Player player;
    private readonly Dictionary<Transform, Quaternion> rest = new Dictionary<Transform, Quaternion>();

    private void Start()
    {
        player = GetComponent<Player>();
        foreach (var t in player.refs.animatorTransform.GetComponentsInChildren<Transform>(true))
            rest[t] = t.localRotation;
    }

    // Works out how high the hip stands this frame.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void HandleAnimationTarget()
    {
        player.data.targetHeight = player.data.isCrouching ? 0.8f : 1f;
    }

    private void Update()
    {
        HandleAnimationTarget();
        // A rotation override fades unless it is set again every frame.
        player.data.rotationOvverideStr = Mathf.MoveTowards(player.data.rotationOvverideStr, 0f, Time.deltaTime * 4f);
        Pose();
    }

    private void LateUpdate() => Pose();

    private void Pose()
    {
        var d = player.data;
        var rig = player.refs.animatorTransform;
        foreach (var pair in rest)
            if (pair.Key != rig) pair.Key.localRotation = pair.Value;
        var look = new Vector3(d.lookDirection.x, 0f, d.lookDirection.z);
        var facing = Quaternion.LookRotation(look.sqrMagnitude > 1e-4f ? look : rig.forward);
        rig.rotation = d.rotationOvverideStr > 0f ? Quaternion.Slerp(facing, d.rotationOvveride, Mathf.Clamp01(d.rotationOvverideStr)) : facing;
        rig.position = player.refs.ragdoll.GetBodypart(BodypartType.Hip).rig.position;
    }
}
