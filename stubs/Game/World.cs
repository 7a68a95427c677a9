// Stand-in for the host game: player and monster lists, monsters, trampolines, black holes,
// furniture, input settings, camera and layer helpers.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class)]
public class ContentWarningPluginAttribute : Attribute
{
    public ContentWarningPluginAttribute(string id, string version, bool vanillaCompatible) { }
}

public class PlayerHandler
{
    public static PlayerHandler instance = new PlayerHandler();
    public List<Player> players = new List<Player>();
}

public class BotHandler
{
    public static BotHandler instance = new BotHandler();
    public List<Bot> bots = new List<Bot>();
}

// A monster's brain: when it has a target it runs at it.
public class Bot : MonoBehaviour
{
    public Player targetPlayer;
    public float chaseSpeed = 4.5f;
    private Player body;

    private void Awake() { body = GetComponent<Player>(); }

    public Vector3 Center() => body.Center();

    private void Update()
    {
        var inp = body.input;
        inp.movementInput = Vector2.zero;
        inp.sprintIsPressed = false;
        if (targetPlayer == null || targetPlayer.data.dead || body.data.dead) return;
        var to = targetPlayer.Center() - body.Center();
        to.y = 0f;
        if (to.magnitude < 1f) return;
        body.data.lookDirection = to.normalized;
        body.data.playerLookValues = HelperFunctions.DirectionToLook(to.normalized);
        inp.movementInput = new Vector2(0f, 1f);
        inp.sprintIsPressed = true;
        body.refs.controller.sprintSpeed = chaseSpeed;
    }
}

public class Trampoline : MonoBehaviour
{
    public SFX_Instance[] jumpSFX, jumpSFX_Medium, jumpSFX_Big;
    public Rigidbody rig;
    public float bounceForce = 1f;
    public float bounceSpeed = 12f;

    // Bounces every body part of a walking player that touches the top.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FixedUpdate()
    {
        var box = GetComponent<Collider>();
        var top = box.bounds;
        foreach (var player in PlayerHandler.instance.players)
        {
            if (player == null) continue;
            var hip = player.refs.ragdoll.GetBodypart(BodypartType.Hip);
            var p = hip.rig.position;
            if (p.x < top.min.x || p.x > top.max.x || p.z < top.min.z || p.z > top.max.z) continue;
            if (p.y - top.max.y > player.data.targetHeight + 0.1f || hip.rig.linearVelocity.y > 0.5f) continue;
            foreach (var part in player.refs.ragdoll.bodypartList)
                CollideWithSurface(part);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CollideWithSurface(Bodypart part)
    {
        part.rig.linearVelocity = new Vector3(part.rig.linearVelocity.x, bounceSpeed * bounceForce, part.rig.linearVelocity.z);
        if (part.bodypartType != BodypartType.Hip) return;
        var player = part.GetComponentInParent<Player>();
        player.data.sinceTrampoline = 0f;
        player.data.sinceJump = 0f;
        player.data.isGrounded = false;
        if (jumpSFX != null) foreach (var s in jumpSFX) s?.Play(transform.position, false, 1f, null);
    }
}

// Pulls players in; the pull grows toward the inner core.
public class BlackHole : MonoBehaviour
{
    public Transform scale, inner;
    public float force = 20f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FixedUpdate()
    {
        float r = scale.localScale.x * 0.5f;
        float reach = r * 1.2f + 20f;
        foreach (var player in PlayerHandler.instance.players)
        {
            if (player == null || player.data.dead) continue;
            var to = transform.position - player.Center();
            float d = to.magnitude;
            if (d > reach || d < 0.01f) continue;
            float b = Mathf.InverseLerp(reach, r * inner.localScale.x, d);
            player.refs.ragdoll.AddForce(to.normalized * force * b * b, ForceMode.Acceleration);
        }
    }
}

public class Bed : MonoBehaviour { }
public class Seat : MonoBehaviour { }
public class StandableRig : MonoBehaviour { }
public class HandGizmo : MonoBehaviour { }

public static class HelperFunctions
{
    public enum LayerType { TerrainMap, TerrainDetailed, TerrainMapMask }

    public static LayerMask GetMask(LayerType type)
    {
        switch (type)
        {
            case LayerType.TerrainMap: return LayerMask.GetMask("Terrain", "Default");
            case LayerType.TerrainMapMask: return LayerMask.GetMask("Terrain", "Default", "Prop");
            default: return LayerMask.GetMask("Terrain", "Default", "Prop");
        }
    }

    // (yaw, pitch) in degrees for a direction; pitch is positive looking down.
    public static Vector2 DirectionToLook(Vector3 dir) =>
        new Vector2(Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg, -Mathf.Asin(Mathf.Clamp(dir.normalized.y, -1f, 1f)) * Mathf.Rad2Deg);

    public static Vector3 LookToDirection(Vector2 look) => Quaternion.Euler(look.y, look.x, 0f) * Vector3.forward;
}

// A game key setting, read through the legacy input.
public class KeySetting
{
    public KeyCode key;
    public KeySetting(KeyCode key) { this.key = key; }
    public bool GetKey() => Input.GetKey(key);
    public bool GetKeyDown() => Input.GetKeyDown(key);
}

public static class GlobalInputHandler
{
    public static KeySetting JumpKey = new KeySetting(KeyCode.Space);
    public static KeySetting SprintKey = new KeySetting(KeyCode.LeftShift);
    public static KeySetting CrouchKey = new KeySetting(KeyCode.LeftControl);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool CanTakeInput() => true;
}

// Locks and hides the cursor while playing, as the game does.
public class CursorHandler : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }
}

// The first-person camera, kept at the local player's eyes looking along the look direction.
public class MainCamera : MonoBehaviour
{
    public static MainCamera instance;
    public Camera Cam;

    private void Awake()
    {
        instance = this;
        Cam = GetComponent<Camera>();
    }

    private void LateUpdate()
    {
        var p = Player.localPlayer;
        if (p == null || p.refs.cameraPos == null) return;
        transform.SetPositionAndRotation(p.refs.cameraPos.position, Quaternion.LookRotation(p.data.lookDirection));
    }
}

public class PerlinShake
{
    /// <summary>
    /// The game's PerlinShake adds camera shake; this stub's body is empty, so all three arguments
    /// are ignored and the camera never shakes.
    /// </summary>
    public void AddShake(float amount, float duration, float speed) { }
}

public class GamefeelHandler : MonoBehaviour
{
    public static GamefeelHandler instance;
    public PerlinShake perlin = new PerlinShake();
    private void Awake() { instance = this; }
}
