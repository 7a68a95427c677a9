/*
 * Renders another player's skateboard on this machine from networked state and from event calls.
 * The event methods (push, grab, flip, salto, skitch, throw, bail, snap, hippie, rocket, grind)
 * only store values. The riding state is re-polled every quarter second. LateUpdate uses all of
 * this each frame to choose one outcome: hide the board, let it fly or roll, carry it on the back,
 * or place it under the feet with flip, grab and salto rotations blended in. FixedUpdate adds the
 * matching ragdoll forces. The same file holds Harmony patches that give the local rider's
 * movement, gravity, jump and input to the skate controller, plus a performance switch and a
 * collider-to-component cache.
 */
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using Zorro.Core;

namespace CWSkate
{
    // Visual board for a remote rider.
    internal class RemoteBoard : MonoBehaviour
    {
        /// <summary>
        /// Local aliases for the networked state codes. The state field holds whatever
        /// NetSync.GetState returns, and only these two values get their own branches.
        /// </summary>
        private const int StateOff = NetSync.StateNone;
        private const int StateRiding = NetSync.StateRiding;
        /// <summary>
        /// Upgrade bit that switches both the live board skin and the broken-board skin to
        /// Skins.RideToHell.
        /// </summary>
        private const int RideToHellUpgrade = BoardUpgrades.ProBoard;

        private Player player;
        private BoardVisual board;
        private Flip flip;
        /// <summary>
        /// Number of flip rotations the current flip spans. It is at least 1; flipProgress counts
        /// in units of one flip.
        /// </summary>
        private int flipCount;
        private float flipProgress;
        private float yaw;
        private float bailTimer;
        /// <summary>
        /// Countdown to the next NetSync.GetState poll. OnSnap and OnBail set it to 0.6, so a state
        /// they force locally holds for at least that long before polling replaces it.
        /// </summary>
        private float checkTimer;
        private int state;
        private Grab grab;
        private Grab lastGrab;
        private float grabBlend;
        /// <summary>
        /// Smoothed vertical gap between feet and board, clamped to 0.02–0.4. It is learned while
        /// grounded and reused to hang the board under the feet in the air.
        /// </summary>
        private float feetOffset = 0.12f;
        /// <summary>
        /// Hip-to-board height, clamped to 0.3–1.6. It is captured only with no grab or salto
        /// active, and anchors hand grabs.
        /// </summary>
        private float hipToBoard = 0.9f;
        /// <summary>
        /// Seconds of continuous ground contact. Past 0.3 it cancels any grab.
        /// </summary>
        private float groundedFor;
        private float supermanBlend;
        private BodypartType grabHand;
        private Vector3 grabLocal;
        /// <summary>
        /// Start time and clamped length of the latest push. ApplyPoseIK turns them into a push
        /// phase.
        /// </summary>
        private float pushStart;
        private float pushDur;
        private AuraHalo halo;
        private Transform skitchTo;
        private Player skitchPlayer;
        private bool skitchRight;
        private bool skitchTrain;
        private float trainBlend;
        /// <summary>
        /// Seconds left of the board rolling on its own after OnHippie. While positive,
        /// UpdateHippie takes over board placement.
        /// </summary>
        private float hippieTimer;
        private float hippieYaw;
        private float hippieSpeed;
        private Vector3 hippiePos;
        private Vector3 hippieUp = Vector3.up;
        /// <summary>
        /// Floor normal smoothed toward the raycast hit. It tilts the board and, scaled by
        /// BodySlopeLean, the body.
        /// </summary>
        private Vector3 up = Vector3.up;
        private Vector3 bodySlopeUp = Vector3.up;
        private int saltoDir;
        private int saltoCount;
        private int lastSaltoDir;
        private bool onGround;
        private GrindSparks sparks;
        private WheelTrails trails;
        private bool remoteGrinding;
        private bool remoteSlide;
        private bool remoteRocket;
        private AudioSource rocketSrc;
        private float rocketVol;
        /// <summary>
        /// Salto spin rate in degrees per second, clamped by OnSalto to 100–2000.
        /// </summary>
        private float saltoSpeed = 600f;
        private float saltoProgress;
        /// <summary>
        /// Blends 0..1 toward the weld pose from SaltoAssist.WeldBoard while a salto runs, and back
        /// afterwards.
        /// </summary>
        private float saltoWeld;
        private float tuckBlend;
        /// <summary>
        /// Lifetime of the thrown-board copy; OnThrow sets it to 12 seconds.
        /// </summary>
        private float thrownTimer;
        private float rollSpeed;
        private Vector3 rollDir;
        private bool rollLanded;

        private void Awake()
        {
            // Sits on the rider's own GameObject. Most later code reads player.data and
            // player.refs through this reference.
            player = GetComponent<Player>();
        }

        public void OnPush(float duration)
        {
            pushStart = Time.time;
            // A duration of 0.1 becomes 0.2 and 0.8 becomes 0.5.
            pushDur = Mathf.Clamp(duration, 0.2f, 0.5f);
        }

        public void OnGrab(Grab g)
        {
            grab = g;
            // GrabPose.Target fills the gripping hand and the board-local grip point used to pull
            // the board toward the hand. On Grab.None they keep the last grab's values while
            // lastGrab blends out.
            if (g != Grab.None) GrabPose.Target(g, false, out grabHand, out grabLocal);
        }

        // Grab pulling and salto torque are physics forces, so they run in the fixed step.
        private void FixedUpdate()
        {
            // Salto torque applies only while riding, not falling and not dead.
            if (saltoDir != 0 && player != null && state == StateRiding
                && player.data.fallTime <= 0f && !player.data.dead)
            {
                // Same horizontal axis as SaltoRotation, so the torque and the target rotation
                // agree.
                Vector3 axis = Vector3.Cross(Vector3.up, SkateController.YawDir(yaw + 90f)).normalized;
                SaltoAssist.Spin(player.refs.ragdoll, axis, saltoDir * saltoSpeed, SaltoRotation());
            }
            // Grab forces need a grounded-state board that is not flying and a riding rider.
            if (grab == Grab.None || board == null || board.Flying || state != StateRiding || player == null) return;
            // A fall cancels the grab outright rather than pausing it.
            if (player.data.fallTime > 0f) { grab = Grab.None; return; }
            GrabPose.ApplyForces(player.refs.ragdoll, grab, false, board.model, grabBlend);
        }

        public void ApplyPoseIK()
        {
            // Same guards as FixedUpdate, plus death. At most one of the feet, tuck and grab poses
            // runs per call, in that priority.
            if (board == null || board.Flying || state != StateRiding || player == null) return;
            if (player.data.fallTime > 0f || player.data.dead) return;
            // While skitching, train mode holds the target player. Otherwise the chosen hand
            // reaches 0.25 above the target's hip.
            if (skitchTo != null)
            {
                if (skitchTrain && skitchPlayer != null)
                    GrabPose.ApplyTrainHold(player.refs.ragdoll, skitchPlayer, SkateController.YawDir(yaw + 90f), 1f);
                else
                    GrabPose.ApplyReach(player.refs.ragdoll,
                        skitchRight ? BodypartType.Hand_R : BodypartType.Hand_L,
                        skitchTo.position + Vector3.up * 0.25f, 1f);
            }
            if (onGround)
            {
                // Push phase example: with pushDur 0.4 and 0.1 s since the push, phase is 0.25.
                // Once it reaches 1, or before any push, -1 is passed instead.
                float phase = pushDur > 0f ? (Time.time - pushStart) / pushDur : -1f;
                GrabPose.ApplyFeetOnDeck(player.refs.ragdoll, false, board.model, 1f, phase < 1f ? phase : -1f);
            }
            else if (tuckBlend > 0.01f)
                GrabPose.ApplyTuck(player.refs.ragdoll, tuckBlend, lastSaltoDir < 0);
            else if (lastGrab != Grab.None && grabBlend > 0.01f)
                GrabPose.ApplyIK(player.refs.ragdoll, lastGrab, false, board.model, grabBlend);
        }

        private void OnDestroy()
        {
            // Unity's implicit bool test skips effects never created or already destroyed. Those
            // that exist are destroyed together with the rider.
            if (board) Destroy(board.gameObject);
            if (halo) Destroy(halo.gameObject);
            if (sparks) Destroy(sparks.gameObject);
            if (rocketSrc) Destroy(rocketSrc.gameObject);
        }

        private void UpdateHalo(float dt)
        {
            // Glow is -1 whenever the rider is not riding, is falling or is dead, which hides the
            // halo. Performance mode hides it too.
            int glow = state == StateRiding && player.data.fallTime <= 0f && !player.data.dead
                ? NetSync.GetGlow(player) : -1;
            if (glow < 0 || Perf.Low) { if (halo) halo.Hide(); return; }
            if (halo == null) halo = AuraHalo.Create(false);
            // Negative aura is clamped to 0 before ranking.
            long aura = System.Math.Max(0L, NetSync.GetAura(player));
            float strength = Aura.RankGlow(aura) * 0.35f;
            // Example: glow 3 adds 0.2 + 0.15 = 0.35. Glow is capped at 10, so the most it adds is
            // 0.7.
            if (glow > 0) strength += 0.2f + Mathf.Min(glow, 10) * 0.05f;
            // At glow 5 or more the hue cycles every 1/0.6 ≈ 1.67 seconds instead of using the
            // rank colour.
            Color color = glow >= 5 ? Color.HSVToRGB(Time.time * 0.6f % 1f, 0.5f, 1f) : Aura.RankColor(aura);
            var bp = player.refs.ragdoll.GetBodypart(BodypartType.Head);
            if (bp != null) halo.Set(bp.transform.position, color, strength, dt);
        }

        /// <summary>
        /// True while a skitch target's hip transform is held.
        /// </summary>
        public bool Holding => skitchTo != null;

        /// <summary>
        /// Any negative view id just releases. A view with no Player or no ragdoll hip also leaves
        /// the skitch cleared.
        /// </summary>
        public void OnSkitch(int targetViewID, bool rightHand, bool train)
        {
            skitchRight = rightHand;
            skitchTrain = train;
            skitchTo = null;
            skitchPlayer = null;
            if (targetViewID < 0) return;
            var view = PhotonView.Find(targetViewID);
            var target = view != null ? view.GetComponent<Player>() : null;
            var hip = target != null && target.refs.ragdoll != null ? target.refs.ragdoll.GetBodypart(BodypartType.Hip) : null;
            if (hip != null) { skitchTo = hip.transform; skitchPlayer = target; }
        }

        public void OnSnap(Vector3 pos, Quaternion rot, Vector3 vel, float scale)
        {
            // Actor 0 is used when the rider has no view. It only picks the broken board's skin.
            int actor = player != null && player.refs.view != null ? player.refs.view.OwnerActorNr : 0;
            BrokenBoard.Spawn(pos, rot, vel, scale,
                (NetSync.GetUpgrades(player) & RideToHellUpgrade) != 0 ? Skins.RideToHell : Skins.ForActor(actor));
            // The live board is hidden and the rider set off. The 0.6 checkTimer keeps this off
            // state until the next poll.
            if (board != null) { board.StopFling(); board.gameObject.SetActive(false); }
            state = StateOff;
            checkTimer = 0.6f;
            // Ends any hippie roll, so a later revived board is placed normally.
            hippieTimer = 0f;
        }

        public void OnHippie(Vector3 pos, float yaw, float speed)
        {
            hippiePos = pos;
            hippieYaw = yaw;
            hippieSpeed = speed;
            hippieUp = Vector3.up;
            // The board rolls alone for up to 3 seconds from the given position, heading and
            // speed.
            hippieTimer = 3f;
        }

        private bool UpdateHippie(float dt)
        {
            // Returning false hands placement back to the normal riding path in LateUpdate.
            if (hippieTimer <= 0f || board == null) return false;
            hippieTimer -= dt;
            // After the first 0.3 seconds (timer below 2.7), the rider touching ground ends the
            // roll early.
            if (hippieTimer < 2.7f && player.data.sinceGrounded < 0.1f) { hippieTimer = 0f; return false; }
            float bs = SkatePlugin.RideBoardScale.Value;
            // Speed falls linearly by RollFriction per second until it reaches 0.
            hippieSpeed = Mathf.MoveTowards(hippieSpeed, 0f, SkatePlugin.RollFriction.Value * dt);
            Vector3 dir = SkateController.YawDir(hippieYaw);
            Vector3 p = hippiePos + dir * (hippieSpeed * dt);
            // Probes terrain from 0.3 above the step point down 2.5. A hit snaps the board to the
            // floor plus the scaled wheel drop; a miss lets it sink at 4 per second.
            if (Physics.Raycast(p + Vector3.up * 0.30f, Vector3.down, out var floor, 2.5f,
                    HelperFunctions.GetMask(HelperFunctions.LayerType.TerrainMap), QueryTriggerInteraction.Ignore))
            {
                p.y = floor.point.y + BoardVisual.WheelDrop * bs;
                hippieUp = Vector3.Slerp(hippieUp, floor.normal, dt * 12f);
            }
            else p.y -= 4f * dt;
            hippiePos = p;
            Vector3 forward = Vector3.ProjectOnPlane(dir, hippieUp);
            // Falls back to the flat heading when the projection onto the slope is nearly zero.
            if (forward.sqrMagnitude < 1e-4f) forward = dir;
            board.transform.localScale = Vector3.one * bs;
            board.Place(p, Quaternion.LookRotation(forward.normalized, hippieUp), Quaternion.identity, Vector3.zero);
            return true;
        }

        public void OnGrindFx(bool on, bool slide) { remoteGrinding = on; remoteSlide = slide; }

        public void OnRocket(bool on) { remoteRocket = on; }

        private void UpdateRocket(bool rolling, float flatSpeed, float dt)
        {
            // Flame and sound are on only while the rocket flag is set and the rider is truly
            // riding.
            bool on = remoteRocket && rolling;
            if (board != null) board.SetRocketFlame(on);
            // The audio source is created lazily, the first time the rocket turns on.
            if (rocketSrc == null) { if (!on) return; CreateRocketSource(); }
            // Fades in over 1/8 second and out over 1/3 second.
            rocketVol = Mathf.MoveTowards(rocketVol, on ? 1f : 0f, dt * (on ? 8f : 3f));
            rocketSrc.volume = rocketVol * 0.7f * SkatePlugin.Volume.Value;
            // Pitch example: flatSpeed 20 gives 0.85 + 0.25 = 1.1. Speed is capped at 40, giving
            // at most 1.35.
            rocketSrc.pitch = 0.85f + Mathf.Min(flatSpeed, 40f) / 80f;
            // The sound follows the rider's hip.
            var hip = player.refs.ragdoll.GetBodypart(BodypartType.Hip);
            if (hip != null) rocketSrc.transform.position = hip.transform.position;
        }

        private void CreateRocketSource()
        {
            // A looping 3D source that starts silent. UpdateRocket raises its volume, which falls
            // off linearly from 3 to 45 units.
            var go = new GameObject("CWSkate_RemoteRocketAudio");
            rocketSrc = go.AddComponent<AudioSource>();
            rocketSrc.clip = SkateSounds.Rocket;
            rocketSrc.loop = true;
            rocketSrc.spatialBlend = 1f;
            rocketSrc.rolloffMode = AudioRolloffMode.Linear;
            rocketSrc.minDistance = 3f;
            rocketSrc.maxDistance = 45f;
            rocketSrc.playOnAwake = false;
            rocketSrc.volume = 0f;
            rocketSrc.Play();
        }

        private void UpdateFx(bool riding, float flatSpeed, float dt)
        {
            if (board == null) return;
            // Trails and sparks are created the first time a board exists.
            if (trails == null) trails = WheelTrails.Attach(board);
            if (sparks == null) sparks = GrindSparks.Create();
            long aura = System.Math.Max(0, NetSync.GetAura(player));
            // Trails show only when rolling on the ground faster than 2, not grinding and not in a
            // hippie roll.
            bool trailsOn = SkatePlugin.ShowWheelTrails.Value && riding && onGround && !remoteGrinding
                            && hippieTimer <= 0f && flatSpeed > 2f;
            trails.Tick(trailsOn, Aura.RankColor(aura), dt,
                (NetSync.GetUpgrades(player) & RideToHellUpgrade) != 0);
            bool fx = SkatePlugin.ShowGrindSparks.Value && riding && remoteGrinding;
            // Sparks sit just below the board and point backward. Rate example: grinding at speed
            // 3 gives 70 × 0.5 = 35; at 12 or more the factor caps at 1.6.
            sparks.Set(fx, board.transform.position - Vector3.up * 0.05f, -SkateController.YawDir(yaw),
                      (remoteSlide ? 25f : 70f) * Mathf.Clamp(flatSpeed / 6f, 0.4f, 1.6f));
        }

        public void OnSalto(int dir, int count, float speed)
        {
            // Progress resets only when the direction changes, so a repeated event continues the
            // same salto. The comparison uses the raw dir before clamping.
            if (dir != saltoDir) saltoProgress = 0f;
            saltoDir = Mathf.Clamp(dir, -1, 1);
            // lastSaltoDir outlives saltoDir being zeroed elsewhere, so the tuck pose keeps its
            // side while blending out.
            lastSaltoDir = saltoDir;
            saltoCount = Mathf.Clamp(count, 1, 3);
            saltoSpeed = Mathf.Clamp(speed, 100f, 2000f);
        }

        private Quaternion SaltoRotation()
        {
            if (saltoDir == 0) return Quaternion.identity;
            Vector3 axis = Vector3.Cross(Vector3.up, SkateController.YawDir(yaw + 90f)).normalized;
            // Progress counts whole turns. For example, 1.25 at direction -1 gives -450° about the
            // axis.
            return Quaternion.AngleAxis(saltoDir * saltoProgress * 360f, axis);
        }

        public void OnFlip(Flip f, int count)
        {
            // Progress restarts only for a different flip; the count is forced to at least 1.
            if (f != flip) flipProgress = 0f;
            flip = f;
            flipCount = Mathf.Max(1, count);
        }

        // The owner threw the board; this is a local visual copy.
        public void OnThrow(Vector3 vel)
        {
            // With no board there is nothing to throw.
            if (board == null) return;
            board.StopFling();
            board.gameObject.SetActive(true);
            board.transform.localScale = Vector3.one;
            var hip = player.refs.ragdoll.GetBodypart(BodypartType.Hip);
            Vector3 h = new Vector3(vel.x, 0, vel.z);
            // A nearly vertical throw borrows the look direction for its heading.
            if (h.sqrMagnitude < 0.01f) h = player.data.lookDirection;
            // The copy appears 0.6 ahead of the hip, facing the throw.
            board.transform.SetPositionAndRotation(hip.transform.position + h.normalized * 0.6f,
                Quaternion.LookRotation(h.normalized, Vector3.up));
            board.Fling(vel, 0f, true);
            if (board.FlyRig != null)
                board.FlyRig.constraints = RigidbodyConstraints.FreezeRotation;
            // LateUpdate uses these to drive the landed roll.
            rollDir = h.normalized;
            rollSpeed = new Vector3(vel.x, 0, vel.z).magnitude;
            rollLanded = false;
            thrownTimer = 12f;
        }

        public void OnBail(bool dropped)
        {
            // These clear on every bail, even when there is no board.
            hippieTimer = 0f;
            remoteRocket = false;
            skitchTo = null;
            if (board == null || board.Flying) return;
            // A dropped board vanishes and the rider goes off, held for 0.6 seconds before polling
            // resumes.
            if (dropped)
            {
                board.gameObject.SetActive(false);
                state = StateOff;
                checkTimer = 0.6f;
                flip = Flip.None;
                grab = Grab.None;
                return;
            }
            // Otherwise the board is flung with the hip's horizontal velocity ×1.1 plus 2 forward,
            // and bailTimer sets how long it flies.
            Vector3 v = player.refs.ragdoll.GetBodypart(BodypartType.Hip).rig.linearVelocity;
            board.Fling(new Vector3(v.x, 0, v.z) * 1.1f + SkateController.YawDir(yaw) * 2f, 14f, false);
            bailTimer = 1f;
            flip = Flip.None;
            saltoDir = 0;
        }

        private void LateUpdate()
        {
            // Nothing runs until the player is fully set up.
            if (player == null || !player.data.playerSetUpAndReady) return;
            checkTimer -= Time.deltaTime;
            if (checkTimer <= 0f)
            {
                // The networked state is polled every 0.25 seconds.
                checkTimer = 0.25f;
                state = NetSync.GetState(player);
            }
            UpdateHalo(Time.deltaTime);
            if (state != StateRiding) skitchTo = null;

            // In the off state, board, sparks and rocket sound are shut off every frame.
            if (state == StateOff)
            {
                if (board) { board.StopFling(); board.gameObject.SetActive(false); }
                if (sparks) sparks.Set(false, Vector3.zero, Vector3.zero, 0f);
                remoteRocket = false;
                if (rocketSrc) rocketSrc.volume = 0f;
                return;
            }
            if (board == null) board = BoardVisual.Create("CWSkate_RemoteBoard");
            board.gameObject.SetActive(true);
            int upgrades = NetSync.GetUpgrades(player);
            // The skin and upgrades are reapplied every frame, so upgrade changes show without an
            // event.
            if ((upgrades & RideToHellUpgrade) != 0) board.ApplySkin(Skins.RideToHell);
            else if (player.refs.view != null) board.ApplySkin(Skins.ForActor(player.refs.view.OwnerActorNr));
            board.ApplyUpgrades(upgrades);

            float dt = Time.deltaTime;
            var hipPart = player.refs.ragdoll.GetBodypart(BodypartType.Hip);
            Vector3 flatVel = hipPart != null && hipPart.rig != null ? hipPart.rig.linearVelocity : Vector3.zero;
            flatVel.y = 0f;
            // This is truly riding: the board is not flying, and the rider is neither dead nor
            // falling.
            bool riding = state == StateRiding && !board.Flying && !player.data.dead
                          && player.data.fallTime <= 0f;
            UpdateFx(riding, flatVel.magnitude, dt);
            UpdateRocket(riding, flatVel.magnitude, dt);
            // Thrown-copy handling. It owns the board until the rider rides again or the 12
            // seconds run out.
            if (board.Flying && thrownTimer > 0f)
            {
                thrownTimer -= dt;
                Vector3 p = board.transform.position;
                // Landing is checked only after the first 0.15 seconds, with a short 0.35 ray
                // below the board.
                if (!rollLanded && thrownTimer < 11.85f &&
                    Physics.Raycast(p + Vector3.up * 0.10f, Vector3.down, 0.35f,
                        HelperFunctions.GetMask(HelperFunctions.LayerType.TerrainMap), QueryTriggerInteraction.Ignore))
                    rollLanded = true;
                if (rollLanded && board.FlyRig != null)
                {
                    // Once landed, it rolls on the throw heading, slowing by 1.2 per second².
                    // Vertical velocity is capped at 0 so it can drop but not rise.
                    rollSpeed = Mathf.MoveTowards(rollSpeed, 0f, 1.2f * dt);
                    board.FlyRig.linearVelocity = rollDir * rollSpeed
                                                  + Vector3.up * Mathf.Min(board.FlyRig.linearVelocity.y, 0f);
                }
                // Outside these two cases the rest of the frame is skipped, leaving the copy to
                // physics.
                if (state == StateRiding || thrownTimer <= 0f)
                {
                    thrownTimer = 0f;
                    board.StopFling();
                }
                else return;
            }
            if (board.Flying)
            {
                // For a bail fling, the timer is held at 0.5 while the rider is down, then counts
                // out after recovery before the board is recalled.
                if (player.data.fallTime > 0f) bailTimer = 0.5f;
                else bailTimer -= dt;
                if (bailTimer <= 0f) board.StopFling();
                else return;
            }
            // Off the board or dead, the board is shown carried on the back.
            if (state != StateRiding || player.data.dead)
            {
                board.PlaceOnBack(player);
                return;
            }

            if (UpdateHippie(dt)) return;

            float bs = SkatePlugin.RideBoardScale.Value;
            board.transform.localScale = Vector3.one * bs;
            PlayerRagdoll ragdoll = player.refs.ragdoll;
            Vector3 hip = ragdoll.GetBodypart(BodypartType.Hip).transform.position;
            Vector3 feet = SkateController.FeetPos(ragdoll, hip);
            Vector3 v = ragdoll.GetBodypart(BodypartType.Hip).rig.linearVelocity;
            v.y = 0f;
            Vector3 look = player.data.lookDirection;
            // Heading follows velocity above 1.5, otherwise the look direction, and turns at most
            // 540° per second.
            Vector3 steer = v.magnitude > 1.5f ? v : new Vector3(look.x, 0, look.z);
            if (steer.sqrMagnitude > 1e-4f)
                yaw = Mathf.MoveTowardsAngle(yaw, Mathf.Atan2(steer.x, steer.z) * Mathf.Rad2Deg, 540f * dt);

            bool grounded = player.data.sinceGrounded < 0.1f;
            onGround = grounded;
            Vector3 floorN = Vector3.up;
            Vector3 target;
            // Grounded: the board sits on the floor raycast hit raised by the scaled wheel drop,
            // and feetOffset learns the current feet height above it.
            if (grounded && Physics.Raycast(hip, Vector3.down, out var floor, 2.2f,
                    HelperFunctions.GetMask(HelperFunctions.LayerType.TerrainMap), QueryTriggerInteraction.Ignore))
            {
                target = floor.point + floor.normal * (BoardVisual.WheelDrop * bs);
                floorN = floor.normal;
                feetOffset = Mathf.Clamp(Mathf.Lerp(feetOffset, feet.y - target.y, dt * 5f), 0.02f, 0.4f);
            }
            else
                target = feet - Vector3.up * feetOffset;
            up = Vector3.Slerp(up, floorN, dt * 12f);

            Quaternion tilt = Quaternion.identity;
            Vector3 flipLift = Vector3.zero;
            if (flip != Flip.None)
            {
                flipProgress += dt / Tricks.FlipDuration(flip);
                // A flip ends after its full count, or early on landing once 0.3 of a flip has
                // passed.
                if (flipProgress >= flipCount || (grounded && flipProgress > 0.3f))
                {
                    flip = Flip.None;
                    flipProgress = 0f;
                }
                else
                {
                    tilt = Tricks.FlipRotation(flip, flipProgress);
                    // The lift arcs over the whole flip sequence. With count 2 and progress 1, it
                    // is sin(π/2) × 0.16 = 0.16 at the peak.
                    flipLift.y = Mathf.Sin(Mathf.PI * Mathf.Clamp01(flipProgress / flipCount)) * 0.16f;
                }
            }

            Vector3 forward = Vector3.ProjectOnPlane(SkateController.YawDir(yaw), up);
            // Falls back to the flat heading when up is nearly parallel to it.
            if (forward.sqrMagnitude < 1e-4f) forward = SkateController.YawDir(yaw);
            Quaternion boardRot = Quaternion.LookRotation(forward.normalized, up);

            groundedFor = grounded ? groundedFor + dt : 0f;
            // A grab lasting into 0.3 seconds of ground contact is dropped.
            if (groundedFor > 0.3f) grab = Grab.None;
            // lastGrab keeps the pose alive while grabBlend fades out over 1/9 second.
            if (grab != Grab.None) lastGrab = grab;
            grabBlend = Mathf.MoveTowards(grabBlend, grab != Grab.None ? 1f : 0f, dt * 9f);

            if (saltoDir != 0)
            {
                // At the default 600° per second, progress grows by about 1.67 turns per second.
                saltoProgress += dt * saltoSpeed / 360f;
                if (saltoProgress >= saltoCount || (grounded && saltoProgress > 0.3f))
                {
                    saltoDir = 0;
                    saltoProgress = 0f;
                }
            }

            // Hip height is learned only in the neutral pose, so grabs and saltos do not feed back
            // into their own anchor.
            if (grabBlend <= 0.01f && saltoDir == 0)
                hipToBoard = Mathf.Clamp(hip.y - target.y, 0.3f, 1.6f);
            if (grabBlend > 0f)
            {
                tilt = Quaternion.Slerp(Quaternion.identity, Tricks.GrabRotation(lastGrab), grabBlend) * tilt;
                // Hand grabs pull the board to two thirds of the hip-to-board height below the
                // hip. Body grabs use GrabPose's anchor.
                Vector3 anchor = GrabPose.IsBody(lastGrab)
                    ? GrabPose.BodyAnchor(ragdoll, lastGrab, hip, SkateController.YawDir(yaw))
                    : hip - Vector3.up * (hipToBoard * 0.66f);
                target = Vector3.Lerp(target, anchor, grabBlend);
                // Shifts the board so the grip point meets the gripping hand, including flip lift
                // and grab tilt.
                target += GrabPose.MeetOffset(
                    ragdoll,
                    grabHand,
                    target + boardRot * (flipLift + tilt * grabLocal),
                    grabBlend);
            }

            Quaternion spin = SaltoRotation();
            saltoWeld = Mathf.MoveTowards(saltoWeld, saltoDir != 0 ? 1f : 0f, dt * 6f);
            // The tuck pose runs only for an airborne salto and blends over 1/8 second.
            tuckBlend = Mathf.MoveTowards(tuckBlend, saltoDir != 0 && !grounded ? 1f : 0f, dt * 8f);
            // While welded, board position and rotation blend toward the salto weld pose.
            if (saltoWeld > 0f && SaltoAssist.WeldBoard(ragdoll, false, spin * SkateController.YawDir(yaw),
                    feetOffset, out var weldPos, out var weldRot))
            {
                target = Vector3.Lerp(target, weldPos, saltoWeld);
                boardRot = Quaternion.Slerp(boardRot, weldRot, saltoWeld);
            }

            board.Place(target, boardRot, tilt, flipLift);

            // The superman body pose fades in only while that grab is held in the air.
            supermanBlend = Mathf.MoveTowards(supermanBlend,
                grab == Grab.Superman && !grounded ? 1f : 0f, dt * 6f);

            // The body rotation is overridden only while not falling.
            if (player.data.fallTime <= 0f)
            {
                trainBlend = Mathf.MoveTowards(trainBlend,
                    skitchTrain && skitchTo != null ? 1f : 0f, dt * 6f);
                Vector3 want = grounded ? Vector3.SlerpUnclamped(Vector3.up, up, SkatePlugin.BodySlopeLean.Value) : Vector3.up;
                // Body lean from slopes is capped at 45° from vertical.
                if (Vector3.Angle(Vector3.up, want) > 45f)
                    want = Vector3.RotateTowards(Vector3.up, want, 45f * Mathf.Deg2Rad, 0f);
                bodySlopeUp = Vector3.Slerp(bodySlopeUp, want, dt * 8f);
                player.data.rotationOvveride = Quaternion.FromToRotation(Vector3.up, bodySlopeUp) * spin
                    * GrabPose.SupermanRotation(
                        Quaternion.LookRotation(SkateController.YawDir(yaw + 90f * (1f - trainBlend)), Vector3.up),
                        SkateController.YawDir(yaw), supermanBlend);
                player.data.rotationOvverideStr = 2f;
            }
        }
    }

    // Only act on our own board; everything else falls through to the vanilla controller.
    [HarmonyPatch(typeof(PlayerController), "Movement")]
    internal static class Patch_Movement
    {
        /// <summary>
        /// Returning false skips the original Movement. Only the local rider's own controller is
        /// replaced, by SkateFixedUpdate.
        /// </summary>
        private static bool Prefix(PlayerController __instance)
        {
            var s = SkateController.Local;
            if (s == null || !s.Riding || s.player == null || s.player.refs.controller != __instance)
                return true;
            s.SkateFixedUpdate();
            return false;
        }
    }

    [HarmonyPatch(typeof(PlayerController), "Gravity")]
    internal static class Patch_Gravity
    {
        private static bool Prefix(PlayerController __instance)
        {
            var s = SkateController.Local;
            // Skips vanilla gravity only for the local rider's own controller.
            return s == null || !s.Riding || s.player == null || s.player.refs.controller != __instance;
        }
    }

    [HarmonyPatch(typeof(PlayerController), "TryJump")]
    internal static class Patch_TryJump
    {
        private static bool Prefix(PlayerController __instance)
        {
            var s = SkateController.Local;
            // Skips vanilla jumping only for the local rider's own controller.
            return s == null || !s.Riding || s.player == null || s.player.refs.controller != __instance;
        }
    }

    // Hands the sampled input to the local skate controller.
    [HarmonyPatch(typeof(Player.PlayerInput), "SampeInput")]
    internal static class Patch_SampleInput
    {
        private static void Postfix(Player.PlayerInput __instance, Player player)
        {
            var s = SkateController.Local;
            if (s == null || s.player != player) return;

            // ReceiveInput reads the sampled values before they are cleared below.
            s.ReceiveInput(__instance);
            if (!s.Riding) return;

            // While riding, the vanilla controller gets no movement, jump, sprint or crouch input.
            __instance.movementInput = Vector2.zero;
            __instance.jumpWasPressed = false;
            __instance.sprintIsPressed = false;
            __instance.crouchWasPressed = false;
        }
    }

    // While riding, raise the target height so the rider stands on the board.
    [HarmonyPatch(typeof(PlayerAnimationHandler), "HandleAnimationTarget")]
    internal static class Patch_AnimTarget
    {
        private static void Postfix(PlayerAnimationHandler __instance)
        {
            var s = SkateController.Local;
            if (s == null || !s.Riding || s.player == null) return;
            if (s.player.refs.animationHandler != __instance) return;
            // Board scale adds 0.08 per unit above 1. For example, scale 1.5 adds 0.04 on top of
            // RideHeight.
            if (s.player.data.physicsAreReady)
                s.player.data.targetHeight += SkatePlugin.RideHeight.Value
                    + (SkatePlugin.RideBoardScale.Value - 1f) * 0.08f;
        }
    }

    internal static class Perf
    {
        /// <summary>
        /// Reads false until the config entry exists.
        /// </summary>
        public static bool Low => SkatePlugin.PerformanceMode != null && SkatePlugin.PerformanceMode.Value;
        public static float ParticleMul => Low ? 0.35f : 1f;
    }

    internal static class Owner<T> where T : Component
    {
        /// <summary>
        /// Each component type T has its own static cache keyed by collider instance id.
        /// </summary>
        private static readonly Dictionary<int, T> known = new Dictionary<int, T>();

        // Colliders with a rigidbody are looked up every time; all others are cached by
        // instance id, including misses.
        public static T Of(Collider c)
        {
            if (c == null) return null;
            // A collider with a rigidbody bypasses the cache entirely.
            if (c.attachedRigidbody != null) return c.GetComponentInParent<T>();
            int id = c.GetInstanceID();
            if (known.TryGetValue(id, out T hit)) return hit;
            hit = c.GetComponentInParent<T>();
            // Keep the cache bounded.
            if (known.Count > 4000) known.Clear();
            known[id] = hit;
            return hit;
        }
    }
}
