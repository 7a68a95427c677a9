// Stand-in for the host game: the player (data, references, input) and its health.
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;

public partial class Player : MonoBehaviour
{
    public static Player localPlayer;

    public PlayerData data = new PlayerData();
    public PlayerRefs refs = new PlayerRefs();
    public PlayerInput input = new PlayerInput();
    public bool ai;

    // Only the player made for this client is local: monsters, peers and placed players never are.
    public bool IsLocal => this == localPlayer;

    public bool HasLockedInput() => data.dead;
    public bool Ragdoll() => data.dead || data.fallTime > 0f;

    public Vector3 Center() => refs.ragdoll.GetBodypart(BodypartType.Torso).rig.position;
    public Vector3 HeadPosition() => refs.ragdoll.GetBodypart(BodypartType.Head).rig.position;
    public Vector3 GetUpDirection() => Vector3.up;
    // A point given relative to the look direction, turned into the world.
    public Vector3 LookDirection(Vector3 local) => Quaternion.LookRotation(data.lookDirection, Vector3.up) * local;

    private void Update()
    {
        if (IsLocal && !data.dead)
        {
            input.SampeInput(this);
            data.playerLookValues += new Vector2(input.lookInput.x, -input.lookInput.y);
            data.playerLookValues.y = Mathf.Clamp(data.playerLookValues.y, -85f, 85f);
        }
        if (!ai) data.lookDirection = HelperFunctions.LookToDirection(data.playerLookValues);
        data.fallTime = Mathf.Max(0f, data.fallTime - Time.deltaTime);
    }

    private void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        // Ground checks reset sinceGrounded; without one for 0.1 s the ground flag lapses.
        data.sinceGrounded += dt;
        if (data.sinceGrounded > 0.1f) data.isGrounded = false;
        data.sinceJump += dt;
        data.sinceTrampoline += dt;
        if (!Ragdoll() && data.sinceGrounded > PlayerRagdoll.RagdollIfFellForLongerThan)
            refs.ragdoll.CallFall(1.5f);
    }

    // ---- damage and death

    public void CallTakeDamage(float damage) => refs.view.RPC("RPCA_TakeDamage", Photon.Pun.RpcTarget.All, damage);

    public void CallTakeDamageAndAddForceAndFall(float damage, Vector3 force, float fall) =>
        refs.view.RPC("RPCA_TakeDamageAndAddForceAndFall", Photon.Pun.RpcTarget.All, damage, force, fall);

    private void RPCA_TakeDamage(float damage) => TakeDamage(damage);

    private void RPCA_TakeDamageAndAddForceAndFall(float damage, Vector3 force, float fall)
    {
        TakeDamage(damage);
        refs.ragdoll.AddForce(force, ForceMode.VelocityChange);
        refs.ragdoll.CallFall(fall);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_AddForceToBodyParts(int[] bodyPartIDs, Vector3[] vector3s)
    {
        for (int i = 0; i < bodyPartIDs.Length && i < vector3s.Length; i++)
        {
            var part = refs.ragdoll.GetBodypart((BodypartType)bodyPartIDs[i]);
            if (part != null) part.rig.AddForce(vector3s[i], ForceMode.VelocityChange);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TakeDamage(float damage)
    {
        if (data.dead || damage <= 0f) return;
        data.health -= damage;
        Debug.Log(name + " takes " + damage.ToString("0.0") + " damage, health " + data.health.ToString("0.0"));
        if (data.health <= 0f) Die();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Die()
    {
        if (data.dead) return;
        refs.view.RPC("RPCA_PlayerDie", Photon.Pun.RpcTarget.All);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_PlayerDie()
    {
        if (data.dead) return;
        data.dead = true;
        data.health = 0f;
        Debug.Log(name + " died");
    }

    private void RPCA_PlayerRevive()
    {
        data.dead = false;
        data.health = Mathf.Max(data.health, 1f);
    }

    public partial class PlayerData
    {
        public bool dead, isGrounded, isCrouching, playerSetUpAndReady, physicsAreReady;
        public float health = 100f;
        public float fallTime, sinceGrounded, sinceJump = 10f, sinceTrampoline = 10f, emoteTime, inWaterAmount, microphoneValue;
        public float targetHeight = 1f;
        public float rotationOvverideStr;
        public Quaternion rotationOvveride = Quaternion.identity;
        public Vector3 lookDirection = Vector3.forward, movementVector, groundNormal = Vector3.up;
        public Vector2 playerLookValues;
        public int selectedItemSlot = -1;
        public ItemInstance currentItem;
        public Bed currentBed;
        public Seat currentSeat;
    }

    public class PlayerRefs
    {
        public PlayerRagdoll ragdoll;
        public PlayerController controller;
        public PlayerAnimationHandler animationHandler;
        public PhotonView view;
        public Transform animatorTransform;
        public Transform cameraPos;
    }

    public class PlayerInput
    {
        public Vector2 movementInput, lookInput;
        public bool jumpWasPressed, sprintIsPressed, crouchWasPressed;
        public bool clickWasPressed, interactWasPressed, emoteIsPressed;
        public InputActionReference jumpAction, sprintAction, crouchAction;

        // Reads this frame's keys and mouse into the input fields.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SampeInput(Player player)
        {
            bool take = GlobalInputHandler.CanTakeInput() && !player.HasLockedInput();
            movementInput = take ? new Vector2((Input.GetKey(KeyCode.D) ? 1f : 0f) - (Input.GetKey(KeyCode.A) ? 1f : 0f),
                (Input.GetKey(KeyCode.W) ? 1f : 0f) - (Input.GetKey(KeyCode.S) ? 1f : 0f)) : Vector2.zero;
            lookInput = take ? Input.mouseDelta : Vector2.zero;
            jumpWasPressed = take && GlobalInputHandler.JumpKey.GetKeyDown();
            sprintIsPressed = take && GlobalInputHandler.SprintKey.GetKey();
            crouchWasPressed = take && GlobalInputHandler.CrouchKey.GetKeyDown();
            clickWasPressed = take && Input.GetMouseButtonDown(0);
            interactWasPressed = take && Input.GetKeyDown(KeyCode.E);
            emoteIsPressed = take && Input.GetKey(KeyCode.T);
        }
    }
}
