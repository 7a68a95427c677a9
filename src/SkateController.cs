/*
 * Drives skateboard riding for the local player's ragdoll. Update turns buffered input into trick
 * state such as ollie charge, manuals, grabs, flips, saltos, tows and the rocket. SkateFixedUpdate
 * turns that state into accelerations and velocities on the ragdoll's rigidbodies, and LateUpdate
 * places the visual board under the feet, on the rail or wall, or on the back. Scored tricks
 * collect in a shared Combo that Commit pays out as Aura, while Bail ends a run, clears every
 * mode, applies damage and wear, and throws the rider and board. The mode flags (airborne,
 * grinding, wallriding, monsterGrinding, hippie, skitching, bailed) share one set of fields, and
 * each start and end method resets the others. Changes in state, grabs, flips and effects are
 * mirrored to other clients through NetSync.
 */
using System.Collections.Generic;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.InputSystem;

namespace CWSkate
{
    /// <summary>
    /// One component per player object. The instance that last ran Awake or Update is published as
    /// Local, and it drives only its own player field.
    /// </summary>
    internal class SkateController : MonoBehaviour
    {
        public bool Riding { get; private set; }
        /// <summary>
        /// Set in Awake and again in each Update if another instance took it. OnDestroy clears it
        /// only while it still points here, so destroying an older instance cannot null out a newer
        /// one.
        /// </summary>
        public static SkateController Local;
        /// <summary>
        /// Static and tied to Player.localPlayer rather than this.player, so every read asks
        /// whether the local player has a board, whichever instance reads it.
        /// </summary>
        public static bool Owns => SkateItem.HasBoard(Player.localPlayer);
        /// <summary>
        /// Collects scored trick names and points during a run. Commit turns its Value into Aura
        /// and clears it; Bail clears it without paying, except when a knock-off from a monster
        /// keeps the combo.
        /// </summary>
        public readonly Combo combo = new Combo();

        public Player player;

        // State exposed to the UI.
        public float Speed => speed;
        public bool Airborne => airborne;
        public bool Grinding => grinding;

        public string GrindName
        {
            get
            {
                if (!grinding)
                    return "";
                // grindSlide is decided in StartGrind: a body turned between 50 and 130 degrees
                // off the rail is a boardslide, anything else is a 50-50.
                return grindSlide ? "Boardslide" : "50-50 Grind";
            }
        }

        /// <summary>
        /// Like the other UI getters, this reads zero or false outside its mode, so a timer left
        /// over from the last grind or manual never reaches the HUD.
        /// </summary>
        public float GrindTime => grinding ? grindTime : 0f;
        public bool Manualing => manual;
        public bool NoseManualing => manual && noseManual;
        public bool Kickturning => kickturning;
        public float ManualTime => manual ? manualTime : 0f;
        public bool Grabbing => grab != Grab.None;
        public bool Sliding => sliding;
        public bool Fakie => fakie;
        /// <summary>
        /// Normalised 0 to 1 for the UI: holding jump for 0.25 s gives charge 0.25 and Charge 0.5.
        /// It reads 0 whenever not charging.
        /// </summary>
        public float Charge => charging ? charge / MaxCharge : 0f;
        public bool ShowHelp;
        public float SpawnTime;
        /// <summary>
        /// Starts far in the past so the stale-input check in Update clears raw input until
        /// ReceiveInput has run at least once.
        /// </summary>
        private int inputFrame = -100;
        /// <summary>
        /// Starts 10 s in the past so CameraFollow, which waits 0.6 s after the last mouse move,
        /// can act from the first ride.
        /// </summary>
        private float lastMouseMove = -10f;
        /// <summary>
        /// Seconds of held jump that give a full-strength ollie in DoOllie; Update clamps charge to
        /// this.
        /// </summary>
        private const float MaxCharge = 0.5f;

        private bool GettingUp => getUpTimer > 0f;
        /// <summary>
        /// The rider stands sideways on the deck, so 90 degrees (or -90 when goofy) is added to
        /// bodyYaw wherever the body's real facing is built: the rotation override, salto axis and
        /// tow hand choice.
        /// </summary>
        private float StanceOffset => SkatePlugin.GoofyStance.Value ? -90f : 90f;
        private bool Bails => SkatePlugin.Bails.Value;

        // ------------------------------------------------------------------
        // inputs
        // ------------------------------------------------------------------
        private Vector2 rawMove;
        private bool rawJump;
        private bool rawSprint;
        private bool rawCrouch;
        private bool prevJump;

        // ------------------------------------------------------------------
        // riding state
        // ------------------------------------------------------------------
        private float heading; // direction velocity should point, degrees
        private float bodyYaw; // direction the player faces, degrees
        private float speed; // forward speed while grounded, m/s
        /// <summary>
        /// When true, the body's target yaw is heading plus 180, so the rider rolls backwards. Land
        /// and StartGrind set it from how far the body is turned from the direction of travel, and
        /// DoRevert toggles it.
        /// </summary>
        private bool fakie;
        private float pushTimer;
        private float pushDip; // head-bob timer when pumping
        /// <summary>
        /// Starts high so the just-landed checks (crash probe waits 0.08 s, blocked check 0.3 s)
        /// and the 0.7 s revert window don't treat the first frame of a ride as a landing.
        /// </summary>
        private float sinceLanded = 10f;
        private float lean; // visual body lean from turning
        private float blockedTime;
        /// <summary>
        /// Progress of the pushing kick, 0 to 1 over kickDur seconds. -1 means no kick; Update
        /// resets it to -1 when it finishes, when the feet leave the deck, or when a manual or
        /// slide starts.
        /// </summary>
        private float kickT = -1f;
        private float kickDur = 0.45f;

        // ------------------------------------------------------------------
        // airborne state
        // ------------------------------------------------------------------
        private bool airborne;
        private float airTime;
        private Vector3 airVel; // world-space velocity while in the air
        /// <summary>
        /// Vertical hip speed from the last airborne step before contact. Land, TrampolineBounce
        /// and WearLanding read it after contact has already cut the real velocity.
        /// </summary>
        private float lastAirVy;
        /// <summary>
        /// True when this air began with a pop (ollie, rail, wall or monster pop, trampoline)
        /// rather than rolling off an edge. Grinds require it, and early air spins are allowed with
        /// it.
        /// </summary>
        private bool ollieThisAir;
        /// <summary>
        /// Signed degrees turned in the air. Positive scores as FS and negative as BS in ScoreAir.
        /// </summary>
        private float spinAccum;
        /// <summary>
        /// Set by Update from input and consumed by the next fixed step in whichever branch runs
        /// (ground, rail, wall or monster), which decides whether a pop can actually happen there.
        /// </summary>
        private bool pendingOllie;
        private float charge;
        private bool charging;

        private Flip flip;
        /// <summary>
        /// flipCount is the number of rotations ordered, 1 to 3, and flipProgress counts rotations
        /// done, so a flip is finished when progress reaches flipCount.
        /// </summary>
        private int flipCount;
        private float flipProgress;
        /// <summary>
        /// Finished flips of this air as (flip, rotations), scored and cleared by ScoreAir.
        /// </summary>
        private readonly List<KeyValuePair<Flip, int>> flipsThisAir = new List<KeyValuePair<Flip, int>>();
        private Grab grab;
        /// <summary>
        /// The grab that gets scored: the first fresh grab of the air, or whatever a grab was
        /// switched to. It survives letting go so the board pose can blend out.
        /// </summary>
        private Grab grabThisAir;
        /// <summary>
        /// grabTime sums all grab time in this air for scoring. grabHold restarts on each fresh
        /// grab and limits switching between non-body grabs to its first 0.15 s.
        /// </summary>
        private float grabTime;
        private float grabHold;
        /// <summary>
        /// Hip-to-board height measured while no grab or salto is on. It is the reference when a
        /// grab pulls the board up toward the hips.
        /// </summary>
        private float hipToBoard = 0.9f;
        private float supermanBlend;

        // ------------------------------------------------------------------
        // grind state. grindYawOffset == the angle between the direction of
        // travel and the way the body faces: 0 fs 50-50, 180 bs 50-50,
        // +-90 boardslide.
        // ------------------------------------------------------------------
        private bool grinding;
        private bool grindSlide;
        /// <summary>
        /// Starts high so the 0.4 s re-grind lockout and the 0.3 s post-grind guard on mid-air wall
        /// bails don't apply at the start.
        /// </summary>
        private float sinceGrind = 10f;
        private float grindYawOffset;
        /// <summary>
        /// Contact point on the rail. GrindFixed advances it by speed each step and re-samples its
        /// height; the sparks and the board are placed from it.
        /// </summary>
        private Vector3 railPoint;
        private Vector3 railDir;
        private float grindTime;

        // ------------------------------------------------------------------
        // manual state
        // ------------------------------------------------------------------
        private bool manual;
        private bool noseManual;
        private float manualTime;
        private bool kickturning;
        private float kickAccum;

        // ------------------------------------------------------------------
        // other tricks
        // ------------------------------------------------------------------
        private bool pendingBoneless;
        private bool bonelessThisAir;
        private bool prevSprint;
        private float slideDir = 1f;
        private float revertCooldown;
        private const float KickturnMaxSpeed = 2.5f;
        private const float KickturnSpeed = 260f;
        private bool sliding;
        private float slideTime;

        // ------------------------------------------------------------------
        // bailing
        // ------------------------------------------------------------------
        private bool bailed;
        private float recoverTimer;
        private float getUpTimer;
        private Vector3 extVel; // slow drift left over from a push or a tug
        private float pullTime;
        private float wobble; // visual shake after a push

        // ------------------------------------------------------------------
        // feet
        // ------------------------------------------------------------------
        private Grab sentGrab;
        /// <summary>
        /// Which hand reaches for the board and the deck point it reaches, filled by
        /// GrabPose.Target when a grab is set. UpdateBoard uses them to bring board and hand
        /// together.
        /// </summary>
        private BodypartType grabHand;
        private Vector3 grabLocal;

        // ------------------------------------------------------------------
        // visual body pose. Tweened so a trick doesn't snap the body around.
        // ------------------------------------------------------------------
        private float slideBlend;
        private float manualBlend;
        private float noseBlend;
        private float grabBlend;
        private float airPitch;
        private float leanVis;

        // ------------------------------------------------------------------
        private Trampoline trampUnder; // set while grounded if we're on one
        /// <summary>
        /// Learned hip height above plain static ground, blended 10% per fixed step and clamped to
        /// 0.6 to 1.6 m. It decides what counts as standing on something and sets the height held
        /// on props, rails and monsters.
        /// </summary>
        private float standHipHeight = 1.05f;

        // ------------------------------------------------------------------
        // FIXED UPDATE
        // ------------------------------------------------------------------
        private float slideOffCooldown;
        /// <summary>
        /// Time spent nearly still after 0.5 s of air. After 0.3 s of it the air velocity is reset
        /// and the rider is pushed off whatever is underneath.
        /// </summary>
        private float stuckTimer;

        // ------------------------------------------------------------------
        // visuals
        // ------------------------------------------------------------------
        private Vector3 boardUp = Vector3.up;
        /// <summary>
        /// Learned vertical gap from the feet midpoint down to the board. It places the board when
        /// no terrain is close below and aims the rail probe in TryStartGrind.
        /// </summary>
        private float feetOffset = 0.12f;
        /// <summary>
        /// Static, so the game-value log is written once per process however many rides start.
        /// </summary>
        private static bool loggedValues;
        private BoardVisual board;
        private GrindSparks sparks;
        private WheelTrails trails;
        private bool sentGrindFx;
        /// <summary>
        /// The game's global fall threshold from before riding. StartRiding raises the global value
        /// to 3.2 s, and StopRiding or OnDestroy put this one back.
        /// </summary>
        private float oldFallThreshold = 1.5f;
        private AuraHalo halo;
        private AudioSource rollSrc;
        private AudioSource grindSrc;
        private AudioSource sfxSrc;
        private float rollVol;
        private float grindVol;

        // ------------------------------------------------------------------
        // crashing: a shared "what's ahead" check, and what we hit
        // ------------------------------------------------------------------
        private static readonly Collider[] overlapHits = new Collider[24];
        private static readonly RaycastHit[] probeHits = new RaycastHit[12];
        private static readonly RaycastHit[] castHits = new RaycastHit[16];
        /// <summary>
        /// -1 means not built yet. The masks are built on first use from layer names.
        /// </summary>
        private static int crashMask = -1;
        private static int grindMask = -1;
        /// <summary>
        /// The last blocking hit found by AnyBlocking, kept for the invisibility check before a
        /// wall bail and for the crash log.
        /// </summary>
        private RaycastHit lastBlock;
        /// <summary>
        /// Metres rolled but not yet added to the stats. FlushDistance moves whole metres out and
        /// keeps the fraction.
        /// </summary>
        private float distanceTravelled;

        // ------------------------------------------------------------------
        // board dance
        // ------------------------------------------------------------------
        private float danceTime;
        private float danceBlend;
        private float danceTick;
        /// <summary>
        /// Duck amount from 0 to 1 that rises while the microphone is active and scales every sound
        /// through SoundMul.
        /// </summary>
        private float voiceDuck = 0f;

        // ------------------------------------------------------------------
        // escape logic
        // ------------------------------------------------------------------
        private float escapeCheck;
        private float escapeTime;
        private float escapeLostFor;
        /// <summary>
        /// 999 stands for no close pass yet; an escape pays only when the chaser came under 12 m.
        /// </summary>
        private float escapeClosest = 999f;
        private float chaserDistance;
        private float lastChaseSample;
        private Player chaser;
        /// <summary>
        /// Per-bot position at the last escape sample and the last time each bot was seen closing
        /// in. Both are cleared together once more than 128 bots are tracked.
        /// </summary>
        private readonly Dictionary<Bot, Vector3> botLastPos = new Dictionary<Bot, Vector3>();
        private readonly Dictionary<Bot, float> botRunAt = new Dictionary<Bot, float>();
        /// <summary>
        /// Minimum closing speed in m/s, measured along the line to the rider, for a bot to count
        /// as running after them.
        /// </summary>
        private const float ChaseRunSpeed = 1.5f;
        private float stepTimer;

        // ------------------------------------------------------------------
        // leg colliders
        // ------------------------------------------------------------------
        private bool legsGhosted;

        // ------------------------------------------------------------------
        // hippie jump
        // ------------------------------------------------------------------
        private bool hippie;
        private bool pendingHippie;
        private bool hippieOver;
        private bool hippieOverMonster;
        /// <summary>
        /// World position of the board rolling on alone during a hippie jump. HippieMissed measures
        /// the landing feet against it.
        /// </summary>
        private Vector3 hippieBoardPos;
        private Vector3 hippieUp = Vector3.up;
        private float hippieYaw;
        private float hippieSpeed;

        // ------------------------------------------------------------------
        // monster grind (grind on a monster's back)
        // ------------------------------------------------------------------
        private bool monsterGrinding;
        private Player grindMonster;
        private Bodypart mgHip;
        private float monsterGrindTime;
        /// <summary>
        /// Height of the contact point above the monster's hip at touchdown. The rider is held at
        /// that height plus standHipHeight as the monster moves.
        /// </summary>
        private float mgTop;
        /// <summary>
        /// Flat offset from the monster's hip, capped at 0.35 m, so the rider stays about where
        /// they landed on its back.
        /// </summary>
        private Vector3 mgOffset;
        /// <summary>
        /// Time the last monster grind ended. A new one is blocked for 1.2 s, and an outside
        /// knock-off within 1.5 s still keeps the combo.
        /// </summary>
        private float monsterGrindEndedAt = -10f;

        // ------------------------------------------------------------------
        // rocket - only owned by boards with the nitro part installed
        // ------------------------------------------------------------------
        private bool rocketOn;
        private float rocketTime;
        private float rocketVideoTick;
        private float rocketPopup;
        private AudioSource rocketSrc;
        private float rocketVol;
        /// <summary>
        /// RocketAccel is m/s added to ground speed per second. FuelPerSecond is passed to
        /// BoardUpgrades.BurnLocal for each second of burn.
        /// </summary>
        private const float RocketAccel = 14f;
        private const float FuelPerSecond = 5f;

        // ------------------------------------------------------------------
        // salto - a full backflip or frontflip
        // ------------------------------------------------------------------
        private int salto;
        private int saltoCount;
        private float saltoProgress;
        /// <summary>
        /// Upward speed added once per air by the first salto; a backflip adds 0.8 more.
        /// </summary>
        private const float SaltoPop = 2.2f;
        /// <summary>
        /// Keeps the direction after the salto ends so the tuck pose blends out the right way.
        /// </summary>
        private int lastSaltoDir;
        /// <summary>
        /// saltoWeld blends the board onto the spinning feet and tuckBlend blends the tucked body
        /// pose; both are eased in UpdateBoard.
        /// </summary>
        private float saltoWeld;
        private float tuckBlend;
        /// <summary>
        /// Makes sure only the first salto of an air gets the upward pop. ClearSalto resets it on
        /// take-off, on a bail and on a reset.
        /// </summary>
        private bool saltoPopped;
        /// <summary>
        /// Finished saltos of this air as (direction, rotations), scored by ScoreSaltos.
        /// </summary>
        private readonly List<KeyValuePair<int, int>> saltosThisAir = new List<KeyValuePair<int, int>>();

        // ------------------------------------------------------------------
        // skitch
        // ------------------------------------------------------------------
        private bool skitching;
        private bool train;
        private Player skitchTarget;
        private Bodypart skitchHip;
        private BodypartType skitchHand = BodypartType.Hand_R;
        private float skitchTime;
        /// <summary>
        /// Rope length the tow pulls toward: TrainGap for a train, otherwise the starting distance
        /// clamped to 0.9 to 1.6 m.
        /// </summary>
        private float skitchLen;
        private float skitchBlend;
        private float skitchMissPopup;
        private float trainBlend;
        private const float SkitchReach = 3f;
        private const float TrainReach = 2.2f;

        /// <summary>
        /// Fixed rope length for a train, shorter than a skitch's reach so the riders stay close.
        /// </summary>
        private const float TrainGap = 0.85f;
        private const bool TrainBehindMonsters = false;

        // ------------------------------------------------------------------
        // tutorial. First-time riders get one short tip at a time.
        // ------------------------------------------------------------------
        private int tutStep = -1;
        private float tutTime;
        public string TutorialTip { get; private set; }
        /// <summary>
        /// One-based for display: tutStep 2 shows "3 / 7".
        /// </summary>
        public string TutorialCounter => (tutStep + 1) + " / " + TipCount;
        public float TutorialAlpha { get; private set; }
        private const float TipTime = 6.5f;
        private const int TipCount = 7;

        // ------------------------------------------------------------------
        // wallride
        // ------------------------------------------------------------------
        private float wallTrickCooldown;
        private bool wallriding;
        private Vector3 wallNormal;
        private Vector3 wallAlong;
        private Vector3 wallPoint;
        private float wallTime;
        /// <summary>
        /// Vertical speed along the wall. It starts from the entry speed and is pulled down by
        /// reduced gravity in WallFixed.
        /// </summary>
        private float wallVy;
        /// <summary>
        /// Seconds without finding the wall; past 0.15 s the wallride ends.
        /// </summary>
        private float wallLost;
        private const float WallrideMaxTime = 2.6f;
        /// <summary>
        /// Minimum dot between travel and the wall's inward normal. TryStartWallride rejects
        /// anything under 0.2 (too glancing) and anything over 0.85 (nearly head-on).
        /// </summary>
        private const float WallrideMinInto = 0.2f;
        /// <summary>
        /// Fraction of air gravity on the wall at the start of a ride. WallFixed raises it toward
        /// 0.35 near the time limit.
        /// </summary>
        private const float WallGravity = 0.14f;
        private static int wallMask = -1;
        /// <summary>
        /// Angles in degrees off the direction of travel for the wall rays. They are tried widest
        /// first and on both sides, so walls to the side are found before walls straight ahead.
        /// </summary>
        private static readonly float[] WallRayAngles = { 90f, 60f, 35f, 15f };

        // ------------------------------------------------------------------
        // landing faster than you can take
        // ------------------------------------------------------------------
        private bool dropIn;
        /// <summary>
        /// Hip height when rolling off an edge without popping. ScoreDropIn scores the height lost
        /// by the time of landing.
        /// </summary>
        private float dropStartY;

        // ------------------------------------------------------------------
        // throwing the board
        // ------------------------------------------------------------------
        private bool thrown;
        private float thrownTime;
        private float stoppedFor;
        private bool thrownLanded;
        /// <summary>
        /// The thrown board's rolling direction and speed after it lands. rollBlocked times how
        /// long the board has been held well below that speed.
        /// </summary>
        private Vector3 rollDir;
        private float rollSpeed;
        private float rollBlocked;
        public bool BoardThrown => thrown;

        // ------------------------------------------------------------------
        // wear from hard use
        // ------------------------------------------------------------------
        private float squeakTimer = 1f;
        private float creakTimer = 4f;
        /// <summary>
        /// Worn is 1 minus BoardWear.Local. WearWeakness is 0 while Local is 0.5 or more and rises
        /// to 1 at 0. For example, Local 0.25 gives 0.5, which trims push top speed by 10% and the
        /// landing limit by 12.5%.
        /// </summary>
        private float Worn => 1f - BoardWear.Local;
        private float WearWeakness => Mathf.InverseLerp(0.5f, 0f, BoardWear.Local);

        /// <summary>
        /// Caches the player, publishes this as Local, and builds one child object with three
        /// silent looping sources and one one-shot source, all 2D. StartRiding starts the loops and
        /// UpdateAudio sets their volume each frame.
        /// </summary>
        private void Awake()
        {
            player = GetComponent<Player>();
            Local = this;
            SpawnTime = Time.time;
            var go = new GameObject("CWSkate_Audio");
            go.transform.SetParent(transform, false);
            rollSrc = MakeLoop(go, SkateSounds.Roll);
            grindSrc = MakeLoop(go, SkateSounds.Grind);
            rocketSrc = MakeLoop(go, SkateSounds.Rocket);
            sfxSrc = go.AddComponent<AudioSource>();
            sfxSrc.spatialBlend = 0f;
            sfxSrc.playOnAwake = false;
        }

        /// <summary>
        /// Loops start at zero volume, so starting them in StartRiding makes no sound until
        /// UpdateAudio ramps them up.
        /// </summary>
        private static AudioSource MakeLoop(GameObject go, AudioClip clip)
        {
            var s = go.AddComponent<AudioSource>();
            s.clip = clip;
            s.loop = true;
            s.spatialBlend = 0f;
            s.volume = 0f;
            s.playOnAwake = false;
            return s;
        }

        private void Start()
        {
            // The second argument is true only here; every other SetState call in this class
            // passes false.
            NetSync.SetState(CurrentState, true);
        }

        /// <summary>
        /// The fall threshold is restored only while riding, since only StartRiding changed it. The
        /// board and halo objects this instance created are destroyed with it.
        /// </summary>
        private void OnDestroy()
        {
            if (Riding)
                PlayerRagdoll.RagdollIfFellForLongerThan = oldFallThreshold;
            if (board)
                Destroy(board.gameObject);
            if (halo)
                Destroy(halo.gameObject);
            if (Local == this)
                Local = null;
        }

        /// <summary>
        /// None when the board isn't owned or is held as an item; otherwise riding, or the board on
        /// the back. Update pushes it to NetSync every frame, and each mode change pushes it too.
        /// </summary>
        private int CurrentState
        {
            get
            {
                if (Owns && !Riding && SkateItem.HoldingBoard(player))
                    return NetSync.StateNone;
                if (!Owns)
                    return NetSync.StateNone;
                return Riding ? NetSync.StateRiding : NetSync.StateBack;
            }
        }

        // ------------------------------------------------------------------
        // visuals
        // ------------------------------------------------------------------
        public void OnOwnershipChanged()
        {
            // The board visual must exist before the state changes so LateUpdate has something to
            // show.
            EnsureBoard();
            NetSync.SetState(CurrentState, false);
        }

        private void EnsureBoard()
        {
            // Created on first need and then reused; OnDestroy destroys it.
            if (board == null) board = BoardVisual.Create("CWSkate_Board");
        }

        /// <summary>
        /// Attaches trails and sparks to the board on first use, then switches each on only for the
        /// modes it fits. LateUpdate calls this after EnsureBoard, so board is set here.
        /// </summary>
        private void UpdateFx(float dt)
        {
            if (trails == null) trails = WheelTrails.Attach(board);
            if (sparks == null) sparks = GrindSparks.Create();

            bool active = Riding && !bailed && !board.Flying;
            board.SetRocketFlame(rocketOn && active);
            // Trails show only while rolling on the ground above 2 m/s, coloured by the current
            // aura rank.
            trails.Tick(SkatePlugin.ShowWheelTrails.Value && active && !airborne
                && !grinding && !wallriding && !monsterGrinding && !hippie && speed > 2f,
                Aura.RankColor(Progress.Aura), dt, BoardUpgrades.Has(BoardUpgrades.ProBoard));
            // Spark rate is 70 for a 50-50 or 25 for a slide, times speed/6 clamped to 0.4 to 1.6.
            // At 9 m/s a 50-50 gives 70 x 1.5 = 105.
            sparks.Set(SkatePlugin.ShowGrindSparks.Value && active && grinding,
                railPoint, -YawDir(heading), (grindSlide ? 25f : 70f) * Mathf.Clamp(speed / 6f, 0.4f, 1.6f));

            // Only changes are sent, so a grind costs one message when it starts and one when it
            // ends.
            if (grinding != sentGrindFx)
            {
                sentGrindFx = grinding;
                NetSync.SendGrindFx(player, grinding, grindSlide);
            }
        }

        // ------------------------------------------------------------------
        // input
        // ------------------------------------------------------------------
        public void ReceiveInput(Player.PlayerInput inp)
        {
            // Jump, sprint and crouch count as held from either the input action or the game's raw
            // key, and all three read false while the game isn't taking input. Movement is copied
            // as given.
            bool canInput = GlobalInputHandler.CanTakeInput();
            rawMove = inp.movementInput;
            rawJump = canInput && (IsPressed(inp.jumpAction) || GlobalInputHandler.JumpKey.GetKey());
            rawSprint = canInput && (IsPressed(inp.sprintAction) || GlobalInputHandler.SprintKey.GetKey());
            rawCrouch = canInput && (IsPressed(inp.crouchAction) || GlobalInputHandler.CrouchKey.GetKey());
            // A look input longer than 0.02 counts as a mouse move and pauses CameraFollow for 0.6
            // s.
            if (inp.lookInput.sqrMagnitude > 0.0004f)
                lastMouseMove = Time.time;
            // Update clears raw input when this frame stamp is more than 2 frames old.
            inputFrame = Time.frameCount;
        }

        // Read both the input actions and the raw keys.
        private static bool IsPressed(InputActionReference r)
        {
            // Any exception from the action reads as not pressed, so a bad binding cannot stop
            // input handling.
            try { return r != null && r.action != null && r.action.IsPressed(); }
            catch { return false; }
        }

        /// <summary>
        /// Returns the first reason riding isn't allowed right now (in water over 0.2, in a bed, in
        /// a seat) as a translated string, or null when riding may go on. StartRiding refuses on it
        /// and Update ends the ride on it.
        /// </summary>
        private string BlockReason()
        {
            if (player.data.inWaterAmount > 0.2f)
                return Lang.T("ДОСКА НЕ ПЛАВАЕТ", "THE BOARD DOESN'T FLOAT");
            if (player.data.currentBed != null)
                return Lang.T("НЕ В КРОВАТИ", "NOT IN BED");
            if (player.data.currentSeat != null)
                return Lang.T("НЕ СИДЯ", "NOT WHILE SITTING");
            return null;
        }

        public void StartRiding()
        {
            // Refuses silently when already riding, dead, ragdolled or without a board.
            if (Riding || player.data.dead || player.Ragdoll()) return;
            if (!Owns) return;
            string block = BlockReason();
            if (block != null)
            {
                SkateHUD.Popup(block, new Color(1f, 0.7f, 0.5f), 2f, small: true);
                return;
            }
            thrown = false;
            // Deselecting the item slot takes the board out of the hands, which also stops
            // CurrentState from reading as held.
            if (SkateItem.HoldingBoard(player))
                player.data.selectedItemSlot = -1;
            Riding = true;
            // A ride starts facing where the camera looks, not where the body faces.
            heading = CamYaw();
            bodyYaw = heading;
            // Current flat hip speed carries over, capped at the push top speed, so stepping on
            // while running can't exceed a push.
            speed = Mathf.Min(new Vector3(Hip().linearVelocity.x, 0f, Hip().linearVelocity.z).magnitude,
                SkatePlugin.PushSpeed.Value);
            fakie = false;
            airborne = grinding = false;
            bailed = false;
            pendingOllie = false;
            // Copying the current jump state means a jump held while stepping on is not seen as a
            // fresh press.
            prevJump = rawJump;
            manual = sliding = charging = wallriding = false;
            grab = Grab.None;
            flip = Flip.None;
            flipsThisAir.Clear();
            ResetTrickState();
            sinceLanded = 10f;
            blockedTime = 0f;
            getUpTimer = 0f;
            extVel = Vector3.zero;
            pullTime = wobble = 0f;
            ExternalForces.Clear();
            EnsureBoard();
            board.StopFling();
            board.gameObject.SetActive(true);
            // Saves the game's global fall threshold and raises it, so short drops while riding
            // don't ragdoll the player. StopRiding and OnDestroy put it back.
            oldFallThreshold = PlayerRagdoll.RagdollIfFellForLongerThan;
            PlayerRagdoll.RagdollIfFellForLongerThan = 3.2f;
            NetSync.SetState(NetSync.StateRiding, false);
            StartTutorialIfFirst();
            rollSrc.Play(); grindSrc.Play(); rocketSrc.Play();
            if (!loggedValues)
            {
                loggedValues = true;
                var c = player.refs.controller;
                SkatePlugin.Log.LogInfo(
                    $"Game values: movementForce={c.movementForce} jumpImpulse={c.jumpImpulse} " +
                    $"gravity={c.gravity} drag={player.refs.ragdoll.drag} fixedDt={Time.fixedDeltaTime}");
            }
        }

        /// <summary>
        /// Ends the modes that have their own cleanup (rocket, salto, hippie, monster grind, tow,
        /// drop-in) through their own methods, so their scoring and network messages run. Shared by
        /// StartRiding and StopRiding.
        /// </summary>
        private void ResetTrickState()
        {
            SetRocket(false);
            ClearSalto();
            saltoWeld = tuckBlend = 0f;
            hippie = pendingHippie = false;
            monsterGrinding = false;
            grindMonster = null;
            mgHip = null;
            StopSkitch();
            dropIn = false;
        }

        /// <summary>
        /// Ends the grind first so its points join the combo, commits the combo unless the stop
        /// follows a bail, saves progress, then resets every mode, the sounds and the body's
        /// rotation override.
        /// </summary>
        public void StopRiding()
        {
            if (!Riding) return;
            if (grinding) EndGrind();
            ResetDanceAndEscape();
            if (combo.Active && !bailed)
                Commit();
            // Distance is flushed before the save so rolled metres are written with it.
            combo.Clear(); FlushDistance(); Progress.Save();
            Riding = false;
            PlayerRagdoll.RagdollIfFellForLongerThan = oldFallThreshold;
            NetSync.SetState(CurrentState, false);
            if (board) board.StopFling();
            airborne = manual = sliding = charging = pendingOllie = grinding = wallriding = false;
            kickturning = noseManual = pendingBoneless = bonelessThisAir = false;
            grab = Grab.None;
            SyncGrab();
            ResetTrickState();
            StopTutorial();
            bailed = false;
            ExternalForces.Clear();
            player.data.isCrouching = false;
            // Strength 0 hands body rotation back to the game; Update sets it to 2 each frame
            // while riding.
            player.data.rotationOvverideStr = 0f;
            rollSrc.Stop();
            grindSrc.Stop();
            rocketSrc.Stop();
            if (halo) halo.Hide();
        }

        // ------------------------------------------------------------------
        // update
        // ------------------------------------------------------------------
        private void Update()
        {
            // Nothing runs until the player is set up. The toggle, throw and help keys are read
            // only while the game accepts input and the player's input isn't locked.
            if (player == null || !player.data.playerSetUpAndReady) return;
            if (Local != this) Local = this;
            bool canInput = GlobalInputHandler.CanTakeInput() && !player.HasLockedInput();
            if (canInput && UnityEngine.Input.GetKeyDown(SkatePlugin.ToggleKey.Value))
            {
                if (Riding) StopRiding();
                else StartRiding();
            }
            if (canInput && !Riding && UnityEngine.Input.GetKeyDown(SkatePlugin.ThrowKey.Value))
                ThrowBoard();
            if (canInput && UnityEngine.Input.GetKeyDown(SkatePlugin.HelpKey.Value))
                ShowHelp = !ShowHelp;
            // Network state, upgrade bits and glow are pushed every frame, riding or not. Glow
            // sends the combo count, or -1 for off.
            NetSync.SetState(CurrentState, false);
            NetSync.SetUpgrades(Owns ? BoardUpgrades.Local : 0);
            NetSync.SetGlow(Riding && !bailed && SkatePlugin.AuraGlow.Value ? combo.Count : -1);

            if (!Riding) return;
            // Death, losing the board or taking it out as an item ends the ride. Only death drops
            // the combo unpaid, since StopRiding commits it otherwise.
            if (!Owns || player.data.dead || SkateItem.HoldingBoard(player))
            {
                if (player.data.dead) combo.Clear();
                StopRiding();
                return;
            }

            string block = BlockReason();
            if (block != null)
            {
                // Only water shows a popup; a bed or a seat ends the ride silently. The combo is
                // dropped unpaid in both cases.
                if (player.data.inWaterAmount > 0.2f)
                    SkateHUD.Popup(block, new Color(0.5f, 0.8f, 1f), 2f, small: true);
                combo.Clear();
                StopRiding();
                return;
            }

            // If no input reached us this frame, don't keep using old values.
            if (Time.frameCount - inputFrame > 2)
            {
                rawMove = Vector2.zero;
                rawJump = rawSprint = rawCrouch = false;
            }

            float dt = Time.deltaTime;
            TickTutorial(dt);
            // An emote zeroes forward input and all buttons so the dance happens in place, while
            // left and right still steer.
            bool dancing = player.data.emoteTime > 0f && !bailed && !player.Ragdoll();
            if (dancing)
            {
                rawMove.y = 0f;
                rawJump = rawSprint = rawCrouch = false;
            }
            TickDance(dt, dancing);
            TickEscape(dt);
            WearSounds(dt);
            // Grinds, wallrides and monster grinds wear the board by 0.5 per second.
            if ((grinding || wallriding || monsterGrinding) && !bailed)
                Wear(0.5f * dt);
            TickSkitch(dt, canInput);
            if (!Riding) return;

            TickRocket(dt, canInput);

            // Knocked over: let go and wait for the ragdoll to get up.
            if (player.Ragdoll())
            {
                // A knock-down by the game bails once with external set, and the recover timer
                // stays pinned at 0.5 s until the ragdoll stands again.
                if (!bailed)
                    Bail(Lang.T("СБИЛИ С НОГ", "WIPEOUT"), external: true);
                recoverTimer = 0.5f;
                return;
            }

            // After a bail the rider waits out recoverTimer, then starts again from a standstill
            // facing the camera, with a get-up period in which no tricks are read.
            if (bailed)
            {
                recoverTimer -= dt;
                if (recoverTimer > 0f) return;
                // Got back up: resume from a standing stop.
                bailed = false;
                board.StopFling();
                speed = 0f;
                heading = CamYaw();
                bodyYaw = heading;
                fakie = false;
                airborne = grinding = false;
                sinceLanded = 0f;
                blockedTime = 0f;
                // GetUpCooldown seconds during which canTrick is false, jump edges are dropped and
                // some bail checks are skipped.
                getUpTimer = SkatePlugin.GetUpCooldown.Value;
                prevJump = rawJump;
                extVel = Vector3.zero;
                pullTime = wobble = 0f;
                ExternalForces.Clear();
            }

            getUpTimer -= dt;
            bool canTrick = !GettingUp;

            // Edges are worked out before canTrick filters them, so prevJump stays in step even
            // while getting up.
            bool jumpDown = rawJump && !prevJump;
            bool jumpUp = !rawJump && prevJump;
            prevJump = rawJump;
            if (!canTrick) jumpDown = jumpUp = false;
            // The previous sprint state is saved before it's overwritten so a revert fires on the
            // press only.
            bool wasSprinting = prevSprint;
            prevSprint = rawSprint;

            // On a monster's back only the ollie and steering are read; heading follows the body,
            // turned back 180 when fakie.
            if (monsterGrinding)
            {
                if (jumpDown) pendingOllie = true;
                if (Mathf.Abs(rawMove.x) > 0.2f)
                {
                    bodyYaw += rawMove.x * 180f * dt;
                    heading = bodyYaw - (fakie ? 180f : 0f);
                }
                grab = Grab.None;
            }
            else if (grinding || wallriding)
            {
                if (jumpDown) pendingOllie = true;
                // Spin in line with the rail / the wall.
                float target = grinding ? Yaw(railDir) + grindYawOffset
                                        : Yaw(wallAlong) + (fakie ? 180f : 0f);
                // The body turns at up to 720 degrees per second toward the rail's yaw plus the
                // grind offset, or along the wall.
                bodyYaw = Mathf.MoveTowardsAngle(bodyYaw, target, 720f * dt);
                grab = Grab.None;
            }
            else if (!airborne)
            {
                // The ollie is the way off the ground: a quick jump on the
                // board, a hippie jump going over something, or a boneless.
                bool hippieSpot = jumpDown && rawMove.y < -0.5f && !rawCrouch
                    && speed > 2f && player.data.sinceGrounded < 0.15f && !pendingOllie;
                // Hippie: jump with back held, not crouching, above 2 m/s, within 0.15 s of ground
                // contact. Boneless: jump while crouching. Both go straight to a pending pop;
                // otherwise holding jump charges and releasing it pops.
                bool bonelessSpot = jumpDown && rawCrouch
                    && player.data.sinceGrounded < 0.15f && !pendingBoneless;
                if (hippieSpot && canTrick)
                {
                    pendingOllie = pendingHippie = true;
                    charging = false;
                    charge = 0f;
                }
                else if (bonelessSpot && canTrick)
                {
                    pendingOllie = pendingBoneless = true;
                    charging = false;
                    charge = 0f;
                    pushDip = 0.25f;
                }
                else if (rawJump && !rawCrouch && canTrick && player.data.sinceGrounded < 0.15f)
                {
                    charging = true;
                    charge = Mathf.Min(charge + dt, MaxCharge);
                }
                // Any release after charging pops, so a quick tap still ollies at minimum
                // strength.
                if (jumpUp && charging)
                {
                    pendingOllie = true;
                }

                // Crouching on the ground is how to turn around when it's hard
                // to do while moving: a kickturn. At speed, a manual.
                if (rawCrouch && canTrick && speed < KickturnMaxSpeed
                    && Mathf.Abs(rawMove.x) > 0.2f && !charging && !pendingBoneless)
                {
                    // Kickturn: crouch with left or right held under 2.5 m/s. Heading turns at 260
                    // degrees per second, about 4.2 degrees a frame at full stick and 60 frames
                    // per second. Starting one ends and scores a running manual.
                    if (!kickturning)
                    {
                        kickturning = true;
                        kickAccum = 0f;
                        if (manual) EndManual();
                    }
                    float s = rawMove.x * KickturnSpeed * dt;
                    heading += s;
                    kickAccum += Mathf.Abs(s);
                    combo.KeepAlive();
                }
                else if (kickturning)
                {
                    EndKickturn();
                }

                // A manual needs crouch above 1.5 m/s. Nose or tail is chosen by holding forward
                // when it starts and may be switched only in its first 0.3 s.
                bool wantManual = rawCrouch && canTrick && speed > 1.5f && !charging
                    && !kickturning && !pendingBoneless;
                bool nose = rawMove.y > 0.5f;
                if (wantManual && !manual)
                {
                    manual = true;
                    noseManual = nose;
                    manualTime = 0f;
                    if (sliding) EndSlide();
                    SkateActivity.Local(SkateAct.Manual, combo.Count, noseManual ? "Nose Manual" : "Manual");
                }
                else if (wantManual && manual && nose != noseManual && manualTime < 0.3f)
                {
                    noseManual = nose; // flip to nose manual before it gets going
                }
                else if (!wantManual && manual)
                {
                    EndManual();
                }

                if (manual)
                {
                    manualTime += dt;
                    combo.KeepAlive();
                }

                // Sprint is a revert: spin around while rolling along the tail /
                // nose. The board spins under you, you don't turn the corner.
                bool wantRevert = rawSprint && !wasSprinting;
                // Revert: a fresh sprint press above 1 m/s within 0.7 s of landing, at most once
                // per 0.5 s, and not during a manual or kickturn.
                revertCooldown -= dt;
                if (wantRevert && canTrick && speed > 1f && !manual && !kickturning
                    && revertCooldown <= 0f && sinceLanded < 0.7f)
                    DoRevert();

                // Powerslide needs back held above 4.5 m/s and no manual. It turns the deck left
                // when the stick leans left past 0.2, otherwise right.
                bool wantSlide = rawMove.y < -0.5f && canTrick && speed > 4.5f && !manual;
                if (wantSlide && !sliding)
                {
                    sliding = true;
                    slideTime = 0f;
                    slideDir = rawMove.x < -0.2f ? -1f : 1f;
                }
                else if (!wantSlide && sliding)
                {
                    EndSlide();
                }
                if (sliding) slideTime += dt;

                grab = Grab.None;
                // On the ground the body turns at up to 900 degrees per second toward heading, or
                // heading plus 180 when fakie.
                bodyYaw = Mathf.MoveTowardsAngle(bodyYaw, heading + (fakie ? 180f : 0f), 900f * dt);
            }
            else
            {
                // In the air the ground-only states end here, which also scores a manual, kickturn
                // or slide carried into the air.
                charging = false;
                charge = 0f;
                if (manual) EndManual();
                if (kickturning) EndKickturn();
                if (sliding) EndSlide();

                // Spinning in the air: hold left / right.
                if (canTrick && Mathf.Abs(rawMove.x) > 0.2f)
                {
                    // Air spin is allowed right after a pop, or after 0.25 s of any air, so
                    // rolling off a kerb can't start a spin at once.
                    if (ollieThisAir || airTime > 0.25f)
                    {
                        float s = rawMove.x * SkatePlugin.SpinSpeed.Value * dt;
                        bodyYaw += s;
                        spinAccum += s;
                    }
                }

                // Grabs: hold sprint and pick one with the movement keys.
                if (rawSprint && canTrick && flip == Flip.None && salto == 0 && !hippie)
                {
                    // Crouch with forward or back picks crail or stalefish, forward or back alone
                    // picks nose or tail grab, crouch alone picks melon, and nothing held picks
                    // indy. A jump press while grabbing switches to superman with forward held,
                    // airwalk otherwise.
                    Grab best = rawCrouch && rawMove.y > 0.5f ? Grab.Crail
                        : rawCrouch && rawMove.y < -0.5f ? Grab.Stalefish
                        : rawMove.y > 0.5f ? Grab.Nosegrab
                        : rawMove.y < -0.5f ? Grab.Tailgrab
                        : rawCrouch ? Grab.Melon : Grab.Indy;
                    if (grab != Grab.None && jumpDown)
                        best = rawMove.y > 0.5f ? Grab.Superman : Grab.Airwalk;
                    // A first grab is fresh and restarts grabHold; a change of grab goes through
                    // the switching rule below.
                    if (grab == Grab.None)
                        SetGrab(best, fresh: true);
                    else if (best != grab)
                    {
                        // A body grab can be switched to any time; the others
                        // only right after the grab started.
                        if (GrabPose.IsBody(best) || (grabHold < 0.15f && !GrabPose.IsBody(grab)))
                            SetGrab(best, fresh: false);
                    }
                    // Timers run only while sprint holds the grab. Letting go sets grab to None,
                    // but grabThisAir stays for scoring and the pose blend-out.
                    grabTime += dt;
                    grabHold += dt;
                }
                else
                {
                    grab = Grab.None;
                }

                // Jump with forward / back held starts a salto.
                if (jumpDown && canTrick && grab == Grab.None
                    && !rawSprint && flip == Flip.None && !hippie && Mathf.Abs(rawMove.y) > 0.5f)
                    StartSalto(rawMove.y > 0f ? 1 : -1);
                // TickSalto runs every airborne frame, so a salto started here already advances
                // this frame.
                TickSalto(dt);

                // Flip keys are read directly, and only the first matching key in this order
                // counts each frame.
                if (canInput && canTrick && grab == Grab.None && salto == 0 && !hippie && !skitching)
                {
                    if (UnityEngine.Input.GetKeyDown(SkatePlugin.KickflipKey.Value))
                        StartFlip(Flip.Kickflip);
                    else if (UnityEngine.Input.GetKeyDown(SkatePlugin.HeelflipKey.Value))
                        StartFlip(Flip.Heelflip);
                    else if (UnityEngine.Input.GetKeyDown(SkatePlugin.ShoveItKey.Value))
                        StartFlip(Flip.ShoveIt);
                    else if (UnityEngine.Input.GetKeyDown(SkatePlugin.TreFlipKey.Value))
                        StartFlip(Flip.TreFlip);
                    else if (UnityEngine.Input.GetKeyDown(SkatePlugin.ImpossibleKey.Value))
                        StartFlip(Flip.Impossible);
                }
                if (flip != Flip.None)
                {
                    // Progress is in rotations: with FlipSpeed 1 and a flip duration of 0.5 s it
                    // grows by 2 per second, so a double kickflip takes 1 s.
                    flipProgress += dt * SkatePlugin.FlipSpeed.Value / Tricks.FlipDuration(flip);
                    // A finished flip is stored and cleared, so a flip key can start another one
                    // in the same air.
                    if (flipProgress >= flipCount)
                    {
                        flipsThisAir.Add(new KeyValuePair<Flip, int>(flip, flipCount));
                        flip = Flip.None;
                        flipProgress = 0f;
                    }
                }
            }

            // Gentle head-bob that makes pumping and landing push feel alive.
            pushDip -= dt;
            // kickT runs over kickDur and stops as soon as the feet leave the deck or a manual or
            // slide starts.
            if (kickT >= 0f)
            {
                kickT += dt / kickDur;
                if (kickT >= 1f || !FeetOnDeck || manual || sliding) kickT = -1f;
            }
            // The game's crouch flag gives the crouched pose while charging, grabbing, pumping or
            // in a salto.
            player.data.isCrouching = charging || grab != Grab.None || pushDip > 0f || salto != 0;
            SyncGrab();

            // Lean follows the stick, scaled by speed up to 4 m/s, and returns to zero in the air
            // or on a rail, at 4 per second.
            lean = Mathf.MoveTowards(lean, (airborne || grinding) ? 0f : rawMove.x * Mathf.Clamp01(speed / 4f), dt * 4f);
            wobble = Mathf.MoveTowards(wobble, 0f, dt * 2.5f);

            Vector3 headingDir = YawDir(heading);
            Vector3 right = Vector3.Cross(Vector3.up, headingDir);
            Vector3 flatExt = new Vector3(extVel.x, 0f, extVel.z);
            Vector3 bodyDir = YawDir(bodyYaw);
            // The body's up vector mixes leaning into turns, the drift from outside pushes (capped
            // at 0.35), leaning back for a manual or forward for a nose manual, leaning into the
            // wall while wallriding, and a shake scaled by wobble.
            Vector3 comLean = (Vector3.up + right * lean * 0.22f + Vector3.ClampMagnitude(flatExt * 0.12f, 0.35f)
                - bodyDir * 0.2f * manualBlend + bodyDir * 0.2f * noseBlend
                + (wallriding ? wallNormal * 0.9f : Vector3.zero)
                + right * Mathf.Sin(Time.time * 17f) * wobble * 0.15f).normalized;
            // Blends the superman stretch in and out at 6 per second, so it only shows while
            // airborne in that grab.
            supermanBlend = Mathf.MoveTowards(supermanBlend, airborne && grab == Grab.Superman ? 1f : 0f, dt * 6f);
            // On a slope the body leans with the board, with a cap on how much
            // so it never reads like the body is sliding off the deck itself.
            Vector3 wantedUp = Vector3.up;
            // Only plain ground riding leans the body with the board, by the BodySlopeLean share.
            // Whatever the share, the target stays within 45 degrees of vertical.
            if (!airborne && !grinding && !wallriding && !monsterGrinding)
                wantedUp = Vector3.SlerpUnclamped(Vector3.up, boardUp, SkatePlugin.BodySlopeLean.Value);
            if (Vector3.Angle(Vector3.up, wantedUp) > 45f)
                wantedUp = Vector3.RotateTowards(Vector3.up, wantedUp, 45f * Mathf.Deg2Rad, 0f);
            // Eased at 8 per second so slope changes don't snap the body.
            bodySlopeUp = Vector3.Slerp(bodySlopeUp, wantedUp, dt * 8f);
            Quaternion slopeTilt = Quaternion.FromToRotation(Vector3.up, bodySlopeUp);
            // The final body rotation is slope tilt, then salto spin, then the superman blend, all
            // applied to the facing built from bodyYaw plus the stance offset. trainBlend removes
            // the stance offset so a rider in a train faces forward.
            player.data.rotationOvveride = slopeTilt * SaltoRotation() * GrabPose.SupermanRotation(
                       Quaternion.LookRotation(YawDir(bodyYaw + StanceOffset * (1f - trainBlend)), comLean),
                       bodyDir, supermanBlend);
            player.data.rotationOvverideStr = 2f;
            CameraFollow(dt);

            // combo.Tick gets whether a trick is still running; when it returns true the combo is
            // paid out.
            if (combo.Tick(dt,
                    airborne || manual || sliding || charging || grinding || wallriding || monsterGrinding || skitching))
                Commit();
        }

        // Where a trick wants the hands and feet, as IK.
        internal void ApplyPoseIK()
        {
            // IK runs only while the board is under the rider, not while bailed or while the board
            // flies.
            if (!Riding || bailed || board == null || board.Flying) return;
            // On the ground the feet go on the deck, following the push kick, and the hands reach
            // for any tow target.
            if (!airborne)
            {
                if (FeetOnDeck)
                    GrabPose.ApplyFeetOnDeck(player.refs.ragdoll, SkatePlugin.GoofyStance.Value, board.model, 1f, kickT);
                SkitchPose();
                return;
            }
            // In the air only one pose applies per call, in priority order: tow reach, salto tuck,
            // then grab.
            if (skitchBlend > 0.01f && tuckBlend <= 0.01f && grabBlend <= 0.01f)
            {
                SkitchPose();
                return;
            }
            if (tuckBlend > 0.01f)
            {
                GrabPose.ApplyTuck(player.refs.ragdoll, tuckBlend, lastSaltoDir < 0);
                return;
            }
            if (grabBlend <= 0.01f) return;
            // While a grab blends out after release, grabThisAir keeps the pose.
            Grab g = grab != Grab.None ? grab : grabThisAir;
            GrabPose.ApplyIK(player.refs.ragdoll, g, SkatePlugin.GoofyStance.Value,
                board.model, grabBlend);
        }

        /// <summary>
        /// Sets the current grab, plays a whoosh for body grabs, reports it to SkateActivity, and
        /// looks up the hand and deck point that UpdateBoard uses.
        /// </summary>
        private void SetGrab(Grab g, bool fresh)
        {
            grab = g;
            // A fresh grab only becomes the scored grab if none was recorded yet this air; a
            // switch always replaces it.
            if (grabThisAir == Grab.None || !fresh) grabThisAir = g;
            if (fresh) grabHold = 0f;
            if (GrabPose.IsBody(g))
                Play(SkateSounds.Whoosh, 0.55f);
            SkateActivity.Local(SkateAct.Grab, combo.Count, Tricks.GrabName(g));
            GrabPose.Target(g, SkatePlugin.GoofyStance.Value, out grabHand, out grabLocal);
        }

        // Send the grab to the other riders when it changes.
        private void SyncGrab()
        {
            // Sends only on change, so holding a grab costs one message.
            if (grab == sentGrab) return;
            sentGrab = grab;
            NetSync.SendGrab(player, grab);
        }

        /// <summary>
        /// In keyboard steering with follow turned on, and 0.6 s after the last mouse move, eases
        /// the camera's yaw toward the direction of travel.
        /// </summary>
        private void CameraFollow(float dt)
        {
            if (SkatePlugin.Steering.Value != SteeringMode.Keyboard) return;
            if (!SkatePlugin.CameraFollow.Value) return;
            if (Time.time - lastMouseMove < 0.6f) return;
            // Standing nearly still on the ground, the camera is left alone.
            if (!airborne && !grinding && speed < 0.6f) return;
            // Direction of travel: the rail while grinding, the wall while wallriding, air
            // velocity when it is over 1 m/s, otherwise the heading.
            float yaw = grinding ? Yaw(railDir) : wallriding ? Yaw(wallAlong)
                : airborne && airVel.sqrMagnitude > 1f ? Yaw(airVel) : heading;
            try
            {
                Vector2 camLook = HelperFunctions.DirectionToLook(YawDir(yaw));
                float cur = player.data.playerLookValues.x;
                // Moves by a share of the remaining angle each frame: CameraFollowSpeed 5 at dt
                // 0.016 closes 8% of the gap.
                player.data.playerLookValues.x = cur + Mathf.DeltaAngle(cur, camLook.x)
                    * Mathf.Clamp01(SkatePlugin.CameraFollowSpeed.Value * dt);
            }
            catch { }
        }

        // ------------------------------------------------------------------
        // late update: put the board where the feet are
        // ------------------------------------------------------------------
        private void LateUpdate()
        {
            // Runs after animation so the board is placed from the final feet. Leg collisions are
            // updated before any early return so they come back on after a ride ends.
            if (player == null || !player.data.playerSetUpAndReady) return;

            UpdateLegCollisions();

            // With no board, or the board held as an item, the visual, halo and sparks are hidden
            // and any throw is forgotten.
            if (!Owns || (!Riding && SkateItem.HoldingBoard(player)))
            {
                if (board) { board.StopFling(); board.gameObject.SetActive(false); }
                if (halo) halo.Hide();
                if (sparks) sparks.Set(false, Vector3.zero, Vector3.zero, 0f);
                thrown = false;
                return;
            }

            EnsureBoard();
            board.gameObject.SetActive(true);
            // Skin and upgrades are applied every frame so changes show at once.
            board.ApplySkin(BoardUpgrades.Has(BoardUpgrades.ProBoard) ? Skins.RideToHell : Skins.Local);
            board.ApplyUpgrades(BoardUpgrades.Local);
            float dt = Time.deltaTime;
            UpdateFx(dt);

            // Off the board, a thrown board is tracked; otherwise the board is placed on the back.
            if (!Riding)
            {
                if (halo) halo.Hide();
                if (thrown)
                {
                    UpdateThrownBoard();
                    // UpdateThrownBoard may have left the board on the ground (thrown now false
                    // with the visual hidden) or caught it (Riding now true); either way it must
                    // not be put on the back this frame.
                    if (thrown || Riding) return;
                }
                if (board.Flying) board.StopFling();
                board.PlaceOnBack(player);
                return;
            }

            UpdateBoard(dt);
            UpdateAudio(dt);
            UpdateGlow(dt);
        }

        // ------------------------------------------------------------------
        // fixed update: the actual physics
        // ------------------------------------------------------------------
        public void SkateFixedUpdate()
        {
            // One physics step of riding: timers tick, outside forces and monsters are checked,
            // feet are pinned, then one mode branch (rail, wall, monster, or ground and air)
            // pushes the ragdoll. Mode branches return early, so the ground probe, pop and landing
            // code run only in plain ground or air.
            Player.PlayerData d = player.data;
            PlayerRagdoll rag = player.refs.ragdoll;
            float dt = Time.fixedDeltaTime;
            Rigidbody hip = Hip();
            Vector3 v = hip.linearVelocity;
            Vector3 flat = new Vector3(v.x, 0f, v.z);
            // Adding velocity times comp cancels what one step of the ragdoll's drag would remove,
            // so target speeds hold instead of bleeding away.
            float comp = (1f - rag.drag) / dt;   // keeps the body's natural drag out
            float g = DevTools.AirGravity;   // the pull in the air

            sinceLanded += dt;
            sinceGrind += dt;
            slideOffCooldown -= dt;
            pushTimer -= dt;
            wallTrickCooldown -= dt;
            // While bailed nothing is pushed, and outside forces are discarded so they don't pile
            // up for the recovery.
            if (bailed) { ExternalForces.Clear(); return; }

            // Pushes, hits and tugs from other people.
            if (HandleExternal(v, dt)) return;

            // Riding into a monster bails before anything else runs this step.
            if (CheckMonster(hip.position, flat)) return;
            // Feet are pinned and the body leaned before the mode branches, so every mode gets
            // them.
            PinFeet(rag, v);
            LeanBody(rag);

            // Each special mode owns the whole step and returns.
            if (grinding)
            {
                GrindFixed(hip, v, comp, dt);
                return;
            }

            if (wallriding)
            {
                WallFixed(hip, v, comp, dt);
                return;
            }

            if (monsterGrinding)
            {
                MonsterGrindFixed(hip, v, comp, dt);
                return;
            }

            // Hold the feet where the grab wants them.
            if (airborne && grab != Grab.None && board != null && !board.Flying)
                GrabPose.ApplyForces(rag, grab, SkatePlugin.GoofyStance.Value, board.model, grabBlend);

            // Hold the feet on the tilted deck for manual / nose manual.
            if (!airborne && board != null && !board.Flying && (manualBlend > 0.05f || noseBlend > 0.05f))
                FeetOnTiltedDeck(rag, hip.linearVelocity);

            // Keep the balance helper working on the ground and while rising.
            // While dropping into a spin on the way down it comes off, or it
            // pulls the rotation back to standing the second you hit the limit.
            if ((!airborne || (airTime > 0.15f && v.y < 0.5f)) && salto == 0)
                rag.GroundRaycast(false, false, false);

            // Is there something soft underneath, like a bed or a trampoline?
            bool wasGrounded = d.isGrounded;
            // Casts down from the hips, ignoring the rider and the board.
            bool below = ProbeBelow(hip.position, out RaycastHit under);
            // While riding, how tall we stand above the ground becomes the
            // reference.
            if (!airborne && wasGrounded && below && under.distance < 2f
                && under.rigidbody == null)
                standHipHeight = Mathf.Clamp(Mathf.Lerp(standHipHeight, under.distance, 0.1f), 0.6f, 1.6f);
            // soft: something within standing height plus 0.08 m below the hips.
            bool soft = below && under.distance <= standHipHeight + 0.08f;
            trampUnder = soft ? Owner<Trampoline>.Of(under.collider) : null;
            // On a rigidbody it only counts as stood on when it isn't a player and is a
            // trampoline, kinematic, heavier than 40, or has a StandableRig owner. Other loose
            // objects are slid off instead.
            bool soRig = soft && under.rigidbody != null;
            bool onPlayer = soRig && Owner<Player>.Of(under.collider) != null;
            bool stood = soRig && !onPlayer && (trampUnder != null || under.rigidbody.isKinematic || under.rigidbody.mass > 40f
                    || Owner<StandableRig>.Of(under.collider) != null);
            // Only a forgiving object counts while we're coming down.
            bool propGround = stood && (!airborne || (v.y <= 0.5f && airTime > 0.12f));
            // probeGround covers ground the game didn't report: a static surface within standing
            // height plus 0.3 m while rolling.
            bool probeGround = !airborne && below && under.rigidbody == null
                && under.distance <= standHipHeight + 0.3f;
            // Grounded if the game says so or if either probe rule holds.
            bool ground = wasGrounded || propGround || probeGround;
            if (propGround)
            {
                // Hold the body at standing height on it.
                float top = under.point.y + standHipHeight;
                // A spring toward standing height: 0.1 m low with no vertical speed asks for 1 m/s
                // up, times 20 gives 20 m/s², plus the drag correction.
                Vector3 push = Vector3.up * ((((top - hip.position.y) * 10f) - v.y) * 20f + v.y * comp);
                AddToAllRigs(push);
                // Resetting sinceGrounded keeps the edge roll-off check below from firing while
                // riding on a prop.
                d.sinceGrounded = 0f;
            }

            // The pop requested in Update is taken in the physics step, where it sets rigidbody
            // velocities directly.
            if (pendingOllie)
            {
                pendingOllie = false;
                // A bed under the rider cancels the pop with a popup.
                if (soft && Owner<Bed>.Of(under.collider) != null)
                    SkateHUD.Popup(Lang.T("НА КРОВАТИ НЕ ПРЫГАЕМ", "NO JUMPING ON THE BED"),
                        new Color(1f, 0.8f, 0.5f), 1.5f, small: true);
                else if (!airborne && d.sinceGrounded < 0.2f)
                {
                    // A hippie jump pops like a normal ollie (never boneless), then StartHippie
                    // hands the board to UpdateHippieBoard.
                    DoOllie(trampUnder, boneless: pendingBoneless && !pendingHippie);
                    if (pendingHippie) StartHippie();
                }
                // The pending flags clear whether or not a pop happened, so a missed pop isn't
                // retried later.
                pendingBoneless = pendingHippie = false;
                charging = false;
                charge = 0f;
            }

            if (airborne)
            {
                airTime += dt;
                // A grind, wallride or a monster's back all take this.
                if (salto == 0 && !hippie)
                {
                    // Rails are checked before wallrides and wallplants, so a rail under the board
                    // wins. None are tried during a salto or a hippie jump.
                    if (TryStartGrind(hip, v)) return;
                    if (TryStartWallride(hip, v, 3f)) return;
                    TryWallplant(hip);
                }
                // Landing waits 0.12 s of air so the ground contact at take-off isn't taken as a
                // landing.
                if ((wasGrounded || (propGround && v.y <= 0.5f)) && airTime > 0.12f)
                {
                    Land();
                    if (bailed) return;   // hit something at speed in the air
                }
                else
                {
                    // Saved on every airborne step that isn't a landing, so on the landing step it
                    // holds the speed just before impact.
                    lastAirVy = v.y;
                    // Coming down onto a monster: ride its back. Onto something
                    // loose: slide off it.
                    if (v.y <= 0.5f && onPlayer && airTime > 0.12f && TryStartMonsterGrind(under))
                        return;
                    // A loose object under a falling rider pushes them off.
                    if (v.y <= 0.5f && soRig && !stood && airTime > 0.12f)
                        SlideOff(hip.position, under);
                    // Hanging in the air on something: push them clear.
                    if (airTime > 0.5f && v.magnitude < 0.8f)
                        stuckTimer += dt;
                    else
                        stuckTimer = 0f;
                    // Stuck in mid-air for 0.3 s: the air velocity drops to the real flat
                    // velocity, and if something soft is underneath the rider is pushed off it.
                    if (stuckTimer > 0.3f)
                    {
                        airVel = flat;
                        if (soft)
                            SlideOff(hip.position, under);
                        stuckTimer = 0f;
                    }
                }
            }
            else if (!ground && d.sinceGrounded > 0.15f)
            {
                // Walked / rolled off an edge without jumping.
                TakeOff(ollie: false);
                // Rolling off an edge starts a drop-in measurement with no ollie.
                StartDrop();
            }

            // The rocket runs in both ground and air, before those branches read speed or airVel.
            RocketFixed(dt);
            if (skitching) SkitchFixed(dt);

            if (!airborne)
            {
                // The crash probe starts at the surface point under the hips, or at standing
                // height below them when nothing soft was found.
                GroundFixed(hip, v, flat, comp, dt, ground, soft ? under.point : hip.position - Vector3.up * standHipHeight);
                // When only the probe sees ground, the game isn't holding the rider up, so air
                // gravity is added and the step ends.
                if (probeGround && !wasGrounded && !propGround)
                {
                    // Held up only by our own probe: keep the pull on.
                    AddToAllRigs(Vector3.down * DevTools.AirGravity);
                    return;
                }
            }
            else
            {
                // Saltos add their spin only if the air branch didn't end the air or bail.
                AirFixed(v, flat, comp, g);
                if (airborne && !bailed) SaltoFixed();
            }
        }

        // A tug, a shove, or getting run into. Sets how far it pushes us off.
        private bool HandleExternal(Vector3 v, float dt)
        {
            // Reads the forces gathered since the last step once and clears them, so each push
            // counts in exactly one step. In order, a big impulse, enough damage or 0.35 s of
            // strong pull bails; otherwise the push feeds air velocity or the ground drift.
            // Returns true only after a bail, which ends the fixed step.
            Vector3 impulse = ExternalForces.Impulse;
            Vector3 accel = ExternalForces.Accel;
            float dmg = ExternalForces.Damage;
            ExternalForces.Clear();

            // With outside forces turned off, drift is dropped and nothing else happens.
            if (!SkatePlugin.ExternalForcesOn.Value)
            {
                extVel = Vector3.zero;
                return false;
            }

            float knock = SkatePlugin.KnockOffStrength.Value;
            int hurt = SkatePlugin.HitDamageBail.Value;
            if (Bails && impulse.magnitude > knock)
            {
                Bail(Lang.T("СБИЛИ С ДОСКИ", "KNOCKED OFF THE BOARD"), knocked: true);
                return true;
            }
            if (Bails && hurt > 0 && dmg >= hurt)
            {
                Bail(Lang.T("ПОДСТРЕЛИЛИ С ДОСКИ", "SHOT OFF THE BOARD"), knocked: true);
                return true;
            }

            float pull = SkatePlugin.PullOffStrength.Value;
            // pullTime builds while the pull is over the limit and drains twice as fast, so short
            // tugs don't add up.
            if (accel.magnitude > pull) pullTime += dt;
            else pullTime = Mathf.Max(0f, pullTime - dt * 2f);
            if (Bails && pullTime > 0.35f)
            {
                Bail(Lang.T("СТАЩИЛО С ДОСКИ", "PULLED OFF THE BOARD"), knocked: true);
                return true;
            }

            // Any real hit shakes the body: wobble grows by half the impulse, capped at 1.5.
            if (impulse.sqrMagnitude > 0.01f)
                wobble = Mathf.Min(1.5f, wobble + impulse.magnitude * 0.5f);

            Vector3 push = impulse + accel * dt;
            // In the air and on rails a push changes the air velocity directly. A push stronger
            // than 1.5 knocks the rider off the rail into the air, carrying the push.
            if (airborne || grinding)
            {
                // A push stronger than 1.5 on a rail ends the grind and starts an air without an
                // ollie, carrying the push.
                if (grinding && push.magnitude > 1.5f)
                {
                    EndGrind();
                    TakeOff(ollie: false);
                }
                airVel += new Vector3(push.x, 0f, push.z);
                return false;
            }

            // Ground drift decays at 2 plus its own size per second: 3 m/s of drift loses 5 m/s²
            // at first, so it dies out in under a second.
            extVel += new Vector3(push.x, 0f, push.z);
            extVel = Vector3.MoveTowards(extVel, Vector3.zero, (2f + extVel.magnitude) * dt);
            // Drift above 1.5 times the knock limit bails.
            if (Bails && extVel.magnitude > knock * 1.5f)
            {
                Bail(Lang.T("СТОЛКНУЛИ С ДОСКИ", "PUSHED OFF THE BOARD"), knocked: true);
                return true;
            }
            // Launched upwards: let them fly with it.
            if (impulse.y > 2.5f)
            {
                // An upward impulse over 2.5 launches the rider and hands the drift over to the
                // air velocity.
                TakeOff(ollie: false);
                airVel += extVel;
                extVel = Vector3.zero;
            }
            return false;
        }

        // ------------------------------------------------------------------
        // monsters and bonks
        // ------------------------------------------------------------------
        private bool CheckMonster(Vector3 hipPos, Vector3 flat)
        {
            // At or above TripSpeed, a capsule just ahead of the hips looks for living AI players;
            // touching one is a monster bonk. The tow target is skipped, and in the air a monster
            // whose top is over 0.2 m below the hips is left for a monster grind.
            if (monsterGrinding) return false;   // sitting on one is the point
            if (!Bails) return false;
            Vector3 vel = airborne ? airVel : flat;
            float spd = new Vector3(vel.x, 0f, vel.z).magnitude;
            // Slower than TripSpeed, or while getting up, nothing is checked.
            if (spd < SkatePlugin.TripSpeed.Value || GettingUp) return false;
            Vector3 dir = new Vector3(vel.x, 0f, vel.z) / spd;
            // The capsule sits 0.35 m ahead in the direction of travel, from 0.6 m below to 0.5 m
            // above the hips, with a 0.45 m radius.
            Vector3 p0 = hipPos + dir * 0.35f - Vector3.up * 0.6f;
            Vector3 p1 = hipPos + dir * 0.35f + Vector3.up * 0.5f;
            // All layers except 29; overlaps past the 24-slot buffer are not seen.
            int n = Physics.OverlapCapsuleNonAlloc(p0, p1, 0.45f, overlapHits, ~(1 << 29), QueryTriggerInteraction.Ignore);
            for (int i = 0; i < n; i++)
            {
                Collider c = overlapHits[i];
                if (c == null) continue;
                Player owner = Owner<Player>.Of(c);
                if (owner == null || owner == player || !owner.ai || owner.data.dead)
                    continue;
                if (skitching && (skitchTarget == owner)) continue;
                // Standing on their own head is the monster grind.
                if (airborne && SkatePlugin.MonsterGrinds.Value
                    && c.bounds.max.y < hipPos.y - 0.2f)
                    continue;
                MonsterBonk(owner);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Bails as a monster bonk, then pays MonsterBonkAura times the aura multiplier, rounded:
        /// 50 at 1.5 gives 75.
        /// </summary>
        private void MonsterBonk(Player monster)
        {
            int pts = Mathf.RoundToInt(SkatePlugin.MonsterBonkAura.Value * SkatePlugin.AuraMultiplier.Value);
            Bail(Lang.T("БУМ В МОНСТРА!", "MONSTER BONK!"), trip: true, monster: true);
            if (pts > 0)
            {
                Progress.Aura += pts;
                SkateHUD.Popup("+" + pts.ToString("N0") + Lang.T(" АУРЫ", " AURA"), new Color(1f, 0.85f, 0.3f), 2.4f, small: false);
                Play(SkateSounds.Chime, 0.8f);
            }
        }

        /// <summary>
        /// A terrain-only mask for placing the riding board and the hippie board, so props don't
        /// lift the visual.
        /// </summary>
        private static int TerrainMask =>
            (int)HelperFunctions.GetMask(HelperFunctions.LayerType.TerrainMap);

        /// <summary>
        /// Updates heading and speed from steering, pushes, slope, friction and crash checks, then
        /// drives the body toward the heading at that speed. Returns early after a bail.
        /// </summary>
        private void GroundFixed(Rigidbody hip, Vector3 v, Vector3 flat, float comp, float dt,
            bool grounded, Vector3 groundPoint)
        {
            Player.PlayerData d = player.data;

            // Steering.
            float topNow = SkatePlugin.MaxSpeed.Value * BoardUpgrades.MaxSpeedMul * DevTools.SpeedMul;
            // Turn factor is 0.7 when nearly stopped and falls from 1 to 0.5 as speed rises to top
            // speed: at half of top speed it's 0.75. A manual keeps 70% of it, a powerslide 30%.
            float turn = speed < 0.3f ? 0.7f : Mathf.Lerp(1f, 0.5f, speed / topNow);
            if (manual) turn *= 0.7f;
            if (sliding) turn *= 0.3f;
            float turnSpeed = SkatePlugin.TurnSpeed.Value * turn * BoardUpgrades.TurnMul * RocketTurnMul(topNow) * dt;
            // Keyboard steering turns by the stick. The other mode steers heading toward the
            // camera's yaw, shifted up to 30 degrees by the stick.
            if (SkatePlugin.Steering.Value == SteeringMode.Keyboard)
                heading += kickturning ? 0f : rawMove.x * turnSpeed;
            else
                heading = Mathf.MoveTowardsAngle(heading, CamYaw() + rawMove.x * 30f, turnSpeed * 1.3f);

            // Ride along the slope of the ground itself, so the board follows it.
            Vector3 n = d.sinceGrounded < 0.2f && d.groundNormal.sqrMagnitude > 0.5f
                ? d.groundNormal : Vector3.up;
            // The travel direction is laid on the ground plane for slope gravity, then flattened
            // again for the horizontal drive.
            Vector3 slopedDir = Vector3.ProjectOnPlane(YawDir(heading), n).normalized;
            Vector3 dir = new Vector3(slopedDir.x, 0f, slopedDir.z).normalized;

            // Push.
            float topSpeed = SkatePlugin.PushSpeed.Value * (1f - 0.2f * WearWeakness) *
                BoardUpgrades.PushTopMul * DevTools.SpeedMul;
            // A push needs forward held, no manual or slide, ground contact, the push interval
            // over, and room under the push top speed.
            if (rawMove.y > 0.5f && !manual && !sliding && grounded && pushTimer <= 0f && speed < topSpeed)
            {
                // Push size fades as speed nears the top: PushImpulse 2, topSpeed 6 and speed 3
                // give 2 x 0.75 = 1.5. Under 1 m/s it's 1.4 times as much, and at least 0.3 is
                // always added.
                float push = SkatePlugin.PushImpulse.Value * (speed < 1f ? 1.4f : 1f) * Mathf.Clamp01(1.25f - speed / topSpeed);
                speed = Mathf.Min(topSpeed, speed + Mathf.Max(push, 0.3f));
                pushTimer = SkatePlugin.PushInterval.Value;
                // The kick animation lasts 85% of the push interval, clamped to 0.2 to 0.5 s; an
                // interval of 0.5 s gives 0.425 s and a 0.3 s head dip.
                kickDur = Mathf.Clamp(SkatePlugin.PushInterval.Value * 0.85f, 0.2f, 0.5f);
                kickT = 0f;
                pushDip = kickDur * 0.7f;
                NetSync.SendPush(player, kickDur);
                Play(SkateSounds.Push, 0.35f * SkatePlugin.PushVolume.Value);
            }

            // Slopes.
            if (grounded)
                speed += Vector3.Dot(Vector3.down * 9.81f, slopedDir) * 0.8f * dt;

            // Roll-out and braking.
            speed = Mathf.MoveTowards(speed, 0f, (SkatePlugin.RollFriction.Value + speed * 0.008f) * dt);
            // A powerslide brakes at 6 m/s² and holding back at 4 m/s², on top of rolling friction
            // that grows with speed.
            if (sliding)
                speed = Mathf.MoveTowards(speed, 0f, 6f * dt);
            else if (rawMove.y < -0.5f)
                speed = Mathf.MoveTowards(speed, 0f, 4f * dt);

            // Running into things.
            if (grounded && speed > 0.6f && sinceLanded > 0.08f)
            {
                // The crash probe runs only on the ground, above 0.6 m/s, and 0.08 s after
                // landing.
                int hit = CheckCrash(groundPoint, n, dir, speed, dt, out Player hitMonster);
                // Code 3 is a monster: at trip speed it bonks, otherwise the rider just stops.
                if (hit == 3)
                {
                    if (Bails && speed >= SkatePlugin.TripSpeed.Value)
                    { MonsterBonk(hitMonster); return; }
                    speed = 0f;
                }
                else if (hit == 1)
                {
                    // A low obstacle is stepped over unless on Hard or above StepOverMaxSpeed.
                    // Otherwise, at trip speed scaled by the upgrade, it trips; below that the
                    // rider stops.
                    if (!Hard && speed < StepOverMaxSpeed)
                        StepOver();
                    else if (Bails && speed >= SkatePlugin.TripSpeed.Value * BoardUpgrades.TripMul)
                    {
                        Bail(TripReasons[Random.Range(0, TripReasons.Length)], trip: true);
                        return;
                    }
                    else
                        speed = 0f;
                }
                else if (hit == 2)
                {
                    // Walked into something tall.
                    if (Bails && speed >= WallGroundBailSpeed)
                    {
                        // A tall hit bails only if something visible is near the hit point; an
                        // invisible collider just stops the rider.
                        if (lastBlock.collider == null || !Invisible(lastBlock))
                        {
                            LogCrash("ground", lastBlock);
                            Bail(Lang.T("ВРЕЗАЛСЯ В СТЕНУ", "SLAMMED INTO A WALL"), wall: true);
                            return;
                        }
                    }
                    speed = 0f;
                }
            }

            // Blocked by something you can't get past: fall there.
            float pointed = Vector3.Dot(flat, dir);
            // Moving along the heading at under 45% of the intended speed means something is
            // holding the body; past 0.08 s (0.25 s on Easy) that crashes. Skipped while towed.
            if (Bails && !skitching && sinceLanded > 0.3f && speed > SkatePlugin.TripSpeed.Value + 0.5f && pointed < speed * 0.45f)
            {
                blockedTime += dt;
                if (blockedTime > (Easy ? 0.25f : 0.08f))
                { Bail(Lang.T("РАЗБИЛСЯ", "CRASHED"), trip: true); return; }
            }
            else blockedTime = 0f;

            // Held back by something: don't keep much more speed than the
            // body really has.
            if (speed > pointed + 2.5f)
                speed = Mathf.MoveTowards(speed, Mathf.Max(0f, pointed), 20f * dt);

            // Without the rocket, speed above normal top eases back at 4 m/s².
            speed = CapSpeed(speed, topNow, dt);
            // Only ground rolling counts toward the distance stat.
            if (grounded && speed > 0.3f)
                distanceTravelled += speed * dt;

            Vector3 target = dir * speed + extVel;
            // Velocity error times 9 plus the drag correction; the force is clamped to 150 m/s²
            // below.
            Vector3 wanted = (target - flat) * 9f + target * comp;

            // Self marks this force as the rider's own, and the finally block resets it even if
            // AddForce throws.
            ExternalForces.Self = true;
            try { player.refs.ragdoll.AddForce(Vector3.ClampMagnitude(wanted, 150f), ForceMode.Acceleration); }
            finally { ExternalForces.Self = false; }
            d.movementVector = dir;

            // When the ground here came only from the game's own flag lapsing, air gravity is
            // added on top.
            if (!grounded)
                AddToAllRigs(Vector3.down * DevTools.AirGravity);
        }

        /// <summary>
        /// Keeps the body moving at airVel horizontally while gravity drives the fall. When the
        /// body's speed along airVel falls more than 3.5 below it, something got in the way: that
        /// becomes a wallride, a mid-air wall bail, or a reset of airVel to the real velocity.
        /// </summary>
        private void AirFixed(Vector3 v, Vector3 flat, float comp, float gravity)
        {
            // The body has lost much of the air speed: something stopped it.
            if (airVel.magnitude > 2f && !skitching)
            {
                float fwd = Vector3.Dot(flat, airVel.normalized);
                if (airVel.magnitude - fwd > 3.5f)
                {
                    // Bails only above WallBailSpeed plus a margin of 5, 2.5 or 1 by difficulty,
                    // not in the first 0.3 s after a grind, and only when AirWallAhead finds a
                    // real wall.
                    if (Bails && airVel.magnitude > SkatePlugin.WallBailSpeed.Value + ByDifficulty(5f, 2.5f, 1f)
                        && sinceGrind > 0.3f && AirWallAhead(Hip(), out RaycastHit wallHit) == 2)
                    {
                        if (TryStartWallride(Hip(), v, 2f)) return;
                        LogCrash("mid-air", wallHit);
                        Bail(Lang.T("ВЛЕТЕЛ В СТЕНУ", "HIT A WALL MID-AIR"), wall: true);
                        return;
                    }
                    airVel = flat;
                }
            }
            // Steer the body toward the air velocity; the fall is left to gravity.
            Vector3 acc = (airVel - flat) * 3f + flat * comp;
            // Vertically, drag on the fall speed is cancelled and only the air gravity pulls down.
            acc.y = v.y * comp - gravity;
            AddToAllRigs(acc);
            player.data.movementVector = Vector3.zero;
        }

        // Something solid ahead in the air: 0 nothing, 1 something we don't
        // crash on, 2 a wall.
        private int AirWallAhead(Rigidbody hip, out RaycastHit hit)
        {
            // Casts a capsule from 0.4 m behind the hips along flat air travel, reaching 1 m plus
            // two steps of travel: at 10 m/s and 0.02 s steps that's 1.4 m.
            hit = default(RaycastHit);
            Vector3 dir = new Vector3(airVel.x, 0f, airVel.z);
            // Under 0.5 m/s of flat travel there's no direction to check.
            if (dir.sqrMagnitude < 0.25f) return 0;
            dir.Normalize();
            if (crashMask == -1)
                crashMask = LayerMask.GetMask("Terrain", "Prop", "Default", "Player", "Interactable");
            Vector3 back = -dir * 0.4f;
            Vector3 p0 = hip.position + back - Vector3.up * 0.45f;
            Vector3 p1 = hip.position + back + Vector3.up * 0.6f;
            float dist = 1f + airVel.magnitude * Time.fixedDeltaTime * 2f;
            int count = Physics.CapsuleCastNonAlloc(p0, p1, 0.25f, dir, castHits, dist, crashMask, QueryTriggerInteraction.Ignore);
            float nearest = float.MaxValue;
            for (int i = 0; i < count; i++)
            {
                RaycastHit h = castHits[i];
                // Keeps the nearest valid hit, skipping zero-distance overlaps, the rider's board,
                // board items, the rider and light loose props.
                if (h.collider == null || h.distance <= 0f || h.distance >= nearest) continue;
                if (board != null && h.collider.transform.IsChildOf(board.transform)) continue;
                if (h.collider.GetComponentInParent<SkateboardItemBehaviour>() != null) continue;
                Player owner = h.collider.GetComponentInParent<Player>();
                if (owner == player) continue;
                Rigidbody rb = h.rigidbody;
                if (rb != null && !rb.isKinematic && rb.mass < 10f && owner == null) continue;
                nearest = h.distance;
                hit = h;
            }
            if (nearest == float.MaxValue) return 0;
            // Floors (normal y over 0.55), glancing surfaces and invisible colliders return 1,
            // which doesn't bail.
            if (hit.normal.y > 0.55f) return 1;
            if (Vector3.Dot(hit.normal, -dir) < 0.3f) return 1;
            if (Invisible(hit)) return 1;
            return 2;
        }

        // No visible renderer close to where we hit it.
        private static bool Invisible(RaycastHit h)
        {
            // True when none of the renderers gathered around the collider has bounds within 0.6 m
            // (0.36 squared) of the hit point.
            foreach (Renderer r in VisibleAround(h.collider))
            {
                if (r != null && r.enabled && r.bounds.SqrDistance(h.point) < 0.36f)
                    return false;
            }
            return true;
        }

        private static Renderer[] VisibleAround(Collider c)
        {
            // Gathers renderers from the collider's object and up to two parents with all their
            // active children, leaving out particle, trail and line renderers. Colliders without a
            // rigidbody are cached by instance id, and the cache is emptied once it passes 2000
            // entries.
            bool cacheable = c.attachedRigidbody == null;
            int id = c.GetInstanceID();
            if (cacheable && aroundCache.TryGetValue(id, out Renderer[] cached))
                return cached;
            gather.Clear();
            gatherSeen.Clear();
            Transform t = c.transform;
            for (int up = 0; up < 3 && t != null; up++, t = t.parent)
            {
                Renderer[] found;
                // A lookup that throws counts as finding no renderers.
                try { found = t.GetComponentsInChildren<Renderer>(false); }
                catch { found = noRenderers; }
                foreach (Renderer r in found)
                {
                    if (r == null || r is ParticleSystemRenderer || r is TrailRenderer || r is LineRenderer)
                        continue;
                    if (gatherSeen.Add(r))
                        gather.Add(r);
                }
            }
            Renderer[] result = gather.ToArray();
            if (cacheable)
            {
                if (aroundCache.Count > 2000) aroundCache.Clear();
                aroundCache[id] = result;
            }
            return result;
        }

        /// <summary>
        /// Logs the hierarchy path of what was hit, plus collider type, layer, normal and whether
        /// it looked invisible, to trace what caused each crash.
        /// </summary>
        private static void LogCrash(string kind, RaycastHit h)
        {
            if (h.collider == null)
            {
                SkatePlugin.Log.LogInfo("Crash (" + kind + "): nothing found ahead");
                return;
            }
            string path = h.collider.name;
            for (Transform t = h.collider.transform.parent; t != null; t = t.parent)
                path = t.name + "/" + path;
            SkatePlugin.Log.LogInfo("Crash (" + kind + ") into " + path + " [" + h.collider.GetType().Name
                + ", layer " + LayerMask.LayerToName(h.collider.gameObject.layer)
                + ", normal " + h.normal.ToString("0.00") + (Invisible(h) ? ", INVISIBLE" : "") + "]");
        }

        // Checks ahead at deck height, then at body height, for anything
        // solid. 0 nothing, 1 low obstacle, 2 tall obstacle, 3 a monster.
        private int CheckCrash(Vector3 groundPoint, Vector3 n, Vector3 dir, float spd, float dt, out Player monster)
        {
            if (crashMask == -1)
                crashMask = LayerMask.GetMask("Terrain", "Prop", "Default", "Player", "Interactable");
            // The box is turned to face along travel, with its up on the ground normal.
            Quaternion rot = Quaternion.LookRotation(dir, n);
            // First a thin box at deck height, 0.2 m up, then a capsule from 0.6 to 1.45 m up at
            // body height. Reach grows with speed: the box reaches 0.6 m plus three steps of
            // travel.
            int count = Physics.BoxCastNonAlloc(groundPoint + n * 0.2f - dir * 0.15f, new Vector3(0.12f, 0.14f, 0.05f),
                dir, castHits, rot, 0.6f + spd * dt * 3f, crashMask, QueryTriggerInteraction.Ignore);
            if (AnyBlocking(count, n, dir, out monster))
                return monster != null ? 3 : 1;
            Vector3 p0 = groundPoint + n * 0.6f - dir * 0.1f;
            Vector3 p1 = groundPoint + n * 1.45f - dir * 0.1f;
            count = Physics.CapsuleCastNonAlloc(p0, p1, 0.22f, dir, castHits, 0.3f + spd * dt * 3f, crashMask,
                QueryTriggerInteraction.Ignore);
            if (AnyBlocking(count, n, dir, out monster))
                return monster != null ? 3 : 2;
            return 0;
        }

        /// <summary>
        /// Returns on the first blocking hit in buffer order, since NonAlloc results aren't sorted.
        /// A living AI player is returned at once as monster; anything else must face the travel
        /// (dot with -dir at least 0.3) and not be ground-like (dot with the normal 0.55 or less).
        /// </summary>
        private bool AnyBlocking(int count, Vector3 n, Vector3 dir, out Player monster)
        {
            monster = null;
            // Reset so a miss leaves no stale hit for the wall check.
            lastBlock = default(RaycastHit);
            for (int i = 0; i < count; i++)
            {
                RaycastHit h = castHits[i];
                if (h.collider == null || h.distance <= 0f) continue;
                if (board != null && h.collider.transform.IsChildOf(board.transform)) continue;
                if (Owner<SkateboardItemBehaviour>.Of(h.collider) != null) continue;
                Player owner = Owner<Player>.Of(h.collider);
                if (owner == player) continue;
                if (skitching && owner != null && owner == skitchTarget) continue;
                Rigidbody rb = h.rigidbody;
                // Light loose props under 10 mass that belong to no player are ignored.
                if (rb != null && !rb.isKinematic && rb.mass < 10f && owner == null) continue;
                if (owner != null && owner.ai && !owner.data.dead)
                {
                    monster = owner;
                    return true;
                }
                if (Vector3.Dot(h.normal, n) > 0.55f || Vector3.Dot(h.normal, -dir) < 0.3f) continue;
                lastBlock = h;
                return true;
            }
            return false;
        }

        // The nearest thing under the hips that isn't us or our board.
        private bool ProbeBelow(Vector3 hipPos, out RaycastHit best)
        {
            best = default(RaycastHit);
            // Casts 2.5 m down, skipping layer 29, with up to 12 hits; the nearest that isn't the
            // board or the rider wins.
            int count = Physics.RaycastNonAlloc(hipPos, Vector3.down, probeHits, 2.5f, ~(1 << 29),
                QueryTriggerInteraction.Ignore);
            float nearest = float.MaxValue;
            bool found = false;
            for (int i = 0; i < count; i++)
            {
                RaycastHit h = probeHits[i];
                if (h.collider == null || h.distance >= nearest) continue;
                if (board != null && h.collider.transform.IsChildOf(board.transform)) continue;
                if (Owner<Player>.Of(h.collider) == player) continue;
                best = h;
                nearest = h.distance;
                found = true;
            }
            return found;
        }

        /// <summary>
        /// Pushes the whole body 4 m/s horizontally away from the object's centre and at least 2.5
        /// m/s up, and sets airVel to match so AirFixed keeps it. Directly over the centre, the air
        /// velocity or heading picks the way.
        /// </summary>
        private void SlideOff(Vector3 hipPos, RaycastHit under)
        {
            if (slideOffCooldown > 0f) return;
            slideOffCooldown = 0.35f;
            Vector3 away = hipPos - under.collider.bounds.center;
            away.y = 0f;
            if (away.sqrMagnitude < 0.01f)
                away = airVel.sqrMagnitude > 0.1f ? airVel : YawDir(heading);
            away.Normalize();
            SetAllVelocities(rv => new Vector3(away.x * 4f, Mathf.Max(rv.y, 2.5f), away.z * 4f));
            airVel = away * 4f;
        }

        /// <summary>
        /// Sets each non-kinematic ragdoll rigidbody's velocity from its own current one. Pops use
        /// it so the whole body moves together.
        /// </summary>
        private void SetAllVelocities(System.Func<Vector3, Vector3> f)
        {
            List<Rigidbody> rigs = player.refs.ragdoll.rigList;
            for (int i = 0; i < rigs.Count; i++)
            {
                if (rigs[i] && !rigs[i].isKinematic)
                    rigs[i].linearVelocity = f(rigs[i].linearVelocity);
            }
        }

        /// <summary>
        /// Adds the same acceleration to every non-kinematic rigidbody so the body moves as one
        /// piece without twisting.
        /// </summary>
        private void AddToAllRigs(Vector3 acc)
        {
            List<Rigidbody> rigs = player.refs.ragdoll.rigList;
            for (int i = 0; i < rigs.Count; i++)
            {
                if (rigs[i] && !rigs[i].isKinematic)
                    rigs[i].AddForce(acc, ForceMode.Acceleration);
            }
        }

        private void DoOllie(Trampoline tramp, bool boneless = false)
        {
            // Pop speed from the charge: with OllieMin 4 and OllieMax 7, a charge of 0.25 gives t
            // 0.5 and a pop of 5.5.
            float t = charge / MaxCharge;
            float pop = Mathf.Lerp(SkatePlugin.OllieMin.Value, SkatePlugin.OllieMax.Value, t);
            // A boneless always pops at 1.2 times the maximum, at the cost of 20% of speed.
            if (boneless)
            {
                pop = SkatePlugin.OllieMax.Value * 1.2f;
                speed *= 0.8f;
            }
            pop *= DevTools.JumpMul;
            // A trampoline multiplies the pop and plays its own bounce effect.
            if (tramp != null)
            {
                pop *= SkatePlugin.TrampolineBoost.Value;
                TrampolineFx(tramp, pop);
            }
            SetAllVelocities(rv => new Vector3(rv.x, pop, rv.z));
            // Marking the player ungrounded keeps the landing check from seeing the take-off.
            player.data.sinceJump = 0f;
            player.data.isGrounded = false;
            TakeOff(ollie: true);
            bonelessThisAir = boneless;
            SkateActivity.Local(SkateAct.Ollie, combo.Count, (fakie ? "Fakie " : "") + (boneless ? "Boneless" : "Ollie"));
            Play(SkateSounds.Pop, 0.9f);
        }

        /// <summary>
        /// Starts a fresh air: per-air counters and lists are cleared, ground tricks end and score,
        /// and air velocity starts as heading times speed. Callers that need a different air
        /// velocity set it afterwards.
        /// </summary>
        private void TakeOff(bool ollie)
        {
            airborne = true;
            dropIn = false;
            airTime = 0f;
            lastAirVy = 0f;
            ollieThisAir = ollie;
            bonelessThisAir = false;
            spinAccum = 0f;
            grabTime = 0f;
            grab = grabThisAir = Grab.None;
            flip = Flip.None;
            flipCount = 0;
            flipProgress = 0f;
            flipsThisAir.Clear();
            ClearSalto();
            hippie = false;
            if (manual) EndManual();
            if (sliding) EndSlide();
            if (kickturning) EndKickturn();
            airVel = YawDir(heading) * speed;
            combo.KeepAlive();
        }

        /// <summary>
        /// Starts a flip, or adds a rotation, up to 3, when the same flip key is pressed before the
        /// ordered rotations finish. A different key mid-flip is ignored.
        /// </summary>
        private void StartFlip(Flip f)
        {
            if (flip != Flip.None)
            {
                // Same key again mid-flip: one more rotation.
                if (f == flip && flipCount < 3 && flipProgress < flipCount)
                {
                    flipCount++;
                    SkateActivity.Local(SkateAct.Flip, combo.Count, (fakie ? "Fakie " : "") + Tricks.FlipName(flip, flipCount));
                    Play(SkateSounds.Whoosh, 0.5f);
                    NetSync.SendFlip(player, flip, flipCount);
                }
                return;
            }
            flip = f;
            SkateActivity.Local(SkateAct.Flip, combo.Count, (fakie ? "Fakie " : "") + Tricks.FlipName(f, 1));
            flipCount = 1;
            flipProgress = 0f;
            Play(SkateSounds.Whoosh, 0.6f);
            NetSync.SendFlip(player, flip, flipCount);
        }

        // Everything done in this air goes into the combo. hippieScored: the hippie jump was
        // already added for this air.
        private void ScoreAir(bool hippieScored = false)
        {
            // A flip still running at landing or on reaching a rail counts as done.
            if (flip != Flip.None)
                flipsThisAir.Add(new KeyValuePair<Flip, int>(flip, flipCount));
            flip = Flip.None;
            flipProgress = 0f;

            // Spin is rounded to the nearest half turn: 250 degrees gives 180 and 300 gives 360.
            // RoundToInt rounds halves to even, so 270 gives 360 and 90 gives 0.
            int spin = Mathf.RoundToInt(Mathf.Abs(spinAccum) / 180f) * 180;
            string spinName = spin >= 180 ? (spinAccum > 0f ? "FS " : "BS ") + spin : null;
            float spinPts = Tricks.SpinPoints(spin);
            int before = combo.Count;

            for (int i = 0; i < flipsThisAir.Count; i++)
            {
                KeyValuePair<Flip, int> f = flipsThisAir[i];
                string name = Tricks.FlipName(f.Key, f.Value);
                float pts = Tricks.FlipPoints(f.Key, f.Value);
                // The spin is merged into the first flip's name and points, as in "FS 360
                // Kickflip"; with no flips it scores alone.
                if (i == 0 && spinName != null)
                {
                    name = spinName + " " + name;
                    pts += spinPts;
                    spinName = null;
                }
                combo.Add(name, pts);
            }
            if (spinName != null)
                combo.Add(spinName, spinPts);
            ScoreSaltos();
            // A grab counts after 0.15 s held in total over the air.
            if (grabTime > 0.15f)
                combo.Add(Tricks.GrabName(grabThisAir), Tricks.GrabPoints(grabThisAir, grabTime));
            if (bonelessThisAir && airTime > 0.2f)
                combo.Add(fakie ? "Fakie Boneless" : "Boneless", 90f);
            bonelessThisAir = false;

            // If nothing else scored, an air over 0.25 s scores as an ollie after a pop, or as a
            // drop after 0.5 s without one; skipped when a hippie jump already scored.
            if (!hippieScored && combo.Count == before && airTime > 0.25f)
            {
                if (ollieThisAir)
                    combo.Add(fakie ? "Fakie Ollie" : "Ollie", 50f);
                else if (airTime > 0.5f)
                    combo.Add("Drop", 40f);
            }
            // Every air adds a bonus of 60 per second. Over 1.3 s is also BIG AIR at 300 plus 400
            // per extra second, so a 2 s air adds 580.
            combo.AddBonus(airTime * 60f);
            if (airTime > 1.3f)
            {
                combo.Add("BIG AIR", 300f + (airTime - 1.3f) * 400f);
                SkateActivity.Local(SkateAct.BigAir, combo.Count, "", Mathf.Clamp(1f + (airTime - 1.3f) * 0.5f, 1f, 2.5f));
            }
            if (spin >= 360)
                SkateActivity.Local(SkateAct.Spin, combo.Count, spin.ToString());

            int flips = 0;
            foreach (KeyValuePair<Flip, int> f in flipsThisAir)
                flips += f.Value;
            if (flips > 0)
                Progress.AddStat("flips", flips, false);
            if (spin >= 180)
                Progress.MaxStat("spin", spin);
            if (airTime > 0.25f)
                Progress.MaxStat("air_ms", (long)(airTime * 1000f));
            if (combo.Active)
                combo.KeepAlive();
            flipsThisAir.Clear();
            grab = grabThisAir = Grab.None;
            grabTime = 0f;
        }

        /// <summary>
        /// For a manual, finds the foot over the raised end of the tilted deck and lifts it, and
        /// its knee by 80% of the rise, above the other foot, so both feet stay on the deck.
        /// </summary>
        private void FeetOnTiltedDeck(PlayerRagdoll rag, Vector3 hipVel)
        {
            Bodypart left = rag.GetBodypart(BodypartType.Foot_L);
            Bodypart right = rag.GetBodypart(BodypartType.Foot_R);
            if (left == null || right == null || left.rig == null || right.rig == null) return;
            float riseL = DeckRise(left.rig.position);
            float riseR = DeckRise(right.rig.position);
            bool leftUp = riseL > riseR;
            Bodypart upper = leftUp ? left : right;
            Bodypart lower = leftUp ? right : left;
            float diff = Mathf.Abs(riseL - riseR);
            if (diff < 0.01f) return;
            float blend = Mathf.Max(manualBlend, noseBlend);
            GrabPose.Lift(upper, lower.rig.position.y + diff, hipVel, blend * 1.6f);
            Bodypart upperKnee = rag.GetBodypart(leftUp ? BodypartType.Knee_L : BodypartType.Knee_R);
            Bodypart lowerKnee = rag.GetBodypart(leftUp ? BodypartType.Knee_R : BodypartType.Knee_L);
            if (upperKnee != null && lowerKnee != null && lowerKnee.rig != null)
                GrabPose.Lift(upperKnee, lowerKnee.rig.position.y + diff * 0.8f, hipVel, blend);
        }

        // How much higher the tilted deck is than the flat one at this point.
        private float DeckRise(Vector3 at)
        {
            // Height at the point's x and z of the plane through tr with tr's up as normal. up.y
            // is held at 0.2 or more so a steep deck can't divide by almost zero; the tilted
            // model's plane minus the flat board's plane is the rise.
            float PlaneY(Transform tr)
            {
                Vector3 up = tr.up;
                Vector3 p = tr.position;
                return p.y - (up.x * (at.x - p.x) + up.z * (at.z - p.z)) / Mathf.Max(0.2f, up.y);
            }
            return PlaneY(board.model) - PlaneY(board.transform);
        }

        /// <summary>
        /// Takes heading and speed from the air velocity, then runs the bail checks. On a clean
        /// landing it sets fakie, finishes a hippie, applies landing wear, and scores the drop-in
        /// and the air.
        /// </summary>
        private void Land()
        {
            airborne = false;
            sinceLanded = 0f;
            blockedTime = 0f;
            float travel = airVel.sqrMagnitude > 1f ? Yaw(airVel) : heading;
            heading = travel;
            speed = new Vector3(airVel.x, 0f, airVel.z).magnitude;
            // Body turn from the direction of travel, -180 to 180 degrees.
            float off = Mathf.DeltaAngle(travel, bodyYaw);

            // Bail checks are skipped while getting up or with perfect landings on.
            if (Bails && !GettingUp && !DevTools.PerfectLandings)
            {
                // First match wins: feet too far from the hippie board, salto short, flip short by
                // more than 0.5, 0.3 or 0.15 rotations, sideways (50 to 130 degrees, or 65 to 115
                // on Easy) above 3 m/s after a real jump, falling faster than LandingLimit off a
                // trampoline, or still grabbing after 0.3 s of air (not on Easy).
                string reason = null;
                if (hippie && HippieMissed())
                    reason = Lang.T("ПРОМАХНУЛСЯ МИМО ДОСКИ", "MISSED THE BOARD");
                else if (SaltoUnfinished)
                    reason = salto > 0
                        ? Lang.T("НЕ ДОКРУТИЛ САЛЬТО ВПЕРЁД", "DIDN'T FINISH THE FRONTFLIP")
                        : Lang.T("НЕ ДОКРУТИЛ САЛЬТО НАЗАД", "DIDN'T FINISH THE BACKFLIP");
                else if (flip != Flip.None && flipProgress < flipCount - ByDifficulty(0.5f, 0.3f, 0.15f))
                    reason = Lang.T("НЕ ДОКРУТИЛ ФЛИП", "DIDN'T FINISH THE FLIP");
                else if (Mathf.Abs(off) > (Easy ? 65f : 50f) && Mathf.Abs(off) < (Easy ? 115f : 130f)
                         && speed > 3f && (ollieThisAir || airTime > 0.35f))
                    reason = Lang.T("ПРИЗЕМЛИЛСЯ БОКОМ", "LANDED SIDEWAYS");
                else if (lastAirVy < -LandingLimit && trampUnder == null)
                    reason = Lang.T("НОГИ НЕ ВЫДЕРЖАЛИ", "LEGS GAVE UP");
                else if (!Easy && grab != Grab.None && airTime > 0.3f)
                    reason = Lang.T("НЕ ОТПУСТИЛ ДОСКУ", "STILL HOLDING THE BOARD");
                if (reason != null)
                {
                    Bail(reason, trip: true);
                    return;
                }
            }

            // Turned 130 degrees or more lands fakie; otherwise the body keeps its angle from the
            // new heading.
            fakie = Mathf.Abs(off) >= 130f;
            if (!fakie)
                bodyYaw = travel + off;
            // Hippie state must be ended before scoring, so LandHippie's trick goes in with the
            // rest, and ScoreAir adds no plain Ollie or Drop after it.
            bool hippieLanded = hippie;
            if (hippie) LandHippie();
            // Landing wear can snap the board and bail, which ends the landing here.
            WearLanding();
            if (bailed) return;
            ScoreDropIn();
            ScoreAir(hippieLanded);
            // Landing on a trampoline bounces straight away when auto bounce is on or jump is
            // held.
            if (trampUnder != null && (SkatePlugin.TrampolineAutoBounce.Value || rawJump))
            {
                TrampolineBounce(trampUnder);
                return;
            }
            Play(SkateSounds.Land, 0.85f);
        }

        private void TrampolineBounce(Trampoline t)
        {
            // A bounce keeps 90% of the fall speed, between 6 and 22 m/s, plus 4 if jump is held:
            // landing at -10 gives 9, or 13 with jump.
            float vel = Mathf.Clamp(-lastAirVy * 0.9f, 6f, 22f) + (rawJump ? 4f : 0f);
            SetAllVelocities(rv => new Vector3(rv.x, vel, rv.z));
            player.data.sinceJump = 0f;
            player.data.isGrounded = false;
            TrampolineFx(t, vel);
            TakeOff(ollie: true);
            combo.AddBonus(40f);
        }

        /// <summary>
        /// Plays the trampoline's own sounds by bounce strength and pushes its rig down. Any error
        /// from the trampoline's data is swallowed so effects can't stop the ride.
        /// </summary>
        private void TrampolineFx(Trampoline t, float vel)
        {
            player.data.sinceTrampoline = 0f;
            try
            {
                // Above 14 m/s uses the big sounds, above 10 the medium ones.
                SFX_Instance[] sounds = vel > 14f ? t.jumpSFX_Big : vel > 10f ? t.jumpSFX_Medium : t.jumpSFX;
                if (sounds != null)
                {
                    foreach (SFX_Instance s in sounds)
                        s?.Play(t.transform.position, false, 1f, null);
                }
                if (t.rig != null)
                    t.rig.AddForce(Vector3.down * Mathf.Min(vel, 15f) * t.bounceForce, ForceMode.VelocityChange);
            }
            catch { }
        }

        /// <summary>
        /// True when a near-flat surface (normal y over 0.7) lies within 0.1 m of height y at p.
        /// The ray starts 0.25 m above y and reaches 0.12 m below it, using grindMask, which
        /// TryStartGrind builds on first use.
        /// </summary>
        private bool SurfaceAt(Vector3 p, float y, out float hitY)
        {
            hitY = y;
            if (Physics.Raycast(new Vector3(p.x, y + 0.25f, p.z), Vector3.down, out RaycastHit r,
                    0.37f, grindMask, QueryTriggerInteraction.Ignore)
                && Mathf.Abs(r.point.y - y) < 0.1f && r.normal.y > 0.7f)
            { hitY = r.point.y; return true; }
            return false;
        }

        // ------------------------------------------------------------------
        // rails
        // ------------------------------------------------------------------
        private bool TryStartGrind(Rigidbody hip, Vector3 v)
        {
            // A grind needs grinds turned on, 0.15 s of air, falling or barely rising, no flip, an
            // ollie start, no tow, 1.5 m/s of travel, and 0.4 s since the last grind.
            if (!SkatePlugin.GrindsEnabled.Value || airTime < 0.15f || v.y > 0.5f || flip != Flip.None) return false;
            if (!ollieThisAir || skitching || airVel.magnitude < 1.5f || sinceGrind < 0.4f) return false;
            if (grindMask == -1) grindMask = LayerMask.GetMask("Terrain", "Prop", "Default");

            // Where the board is, not where the ragdoll's hips are taken to be.
            Vector3 feet = FeetPos(player.refs.ragdoll, hip.position) - Vector3.up * feetOffset;
            // GrindMagnet lengthens the downward ray, so a rail further below the board is still
            // caught.
            float mag = SkatePlugin.GrindMagnet.Value;

            if (!Physics.Raycast(feet + Vector3.up * 0.3f, Vector3.down, out RaycastHit under,
                    0.369f + mag, grindMask, QueryTriggerInteraction.Ignore))
                return false;
            // The rail surface must be near flat, not a player, and not a loose rigidbody.
            if (under.normal.y < 0.8f)
                return false;
            if (Owner<Player>.Of(under.collider) != null)
                return false;   // riders and monsters are not grind rails
            if (under.rigidbody != null && !under.rigidbody.isKinematic)
                return false;

            // It has to really be a rail: something to stand on continuing
            // along each way from the point, but not on both sides of it.
            float yaw = Yaw(airVel);
            float y = under.point.y;
            // Tries the travel yaw, then 15, 30, 45 and 60 degrees either side: n=1 is -15, n=2 is
            // +15, n=3 is -30, and so on. A direction is a rail when the surface continues 0.3 m
            // ahead and behind but is missing 0.2 m to at least one side.
            for (int n = 0; n < 9; n++)
            {
                float off = n == 0 ? 0f : ((n + 1) / 2) * 15f * (n % 2 == 0 ? 1 : -1);
                Vector3 d = YawDir(yaw + off);
                if (!(SurfaceAt(under.point + Vector3.Cross(Vector3.up, d).normalized * 0.2f, y, out _)
                     && SurfaceAt(under.point - Vector3.Cross(Vector3.up, d).normalized * 0.2f, y, out _))
                     && SurfaceAt(under.point + d * 0.3f, y, out _)
                     && SurfaceAt(under.point - d * 0.3f, y, out _))
                { StartGrind(under.point, d); return true; }
            }
            return false;
        }

        private void StartGrind(Vector3 point, Vector3 dir)
        {
            // The air is scored first, so flips and spins enter the combo before the grind.
            ScoreAir();
            grinding = true;
            airborne = false;
            grindTime = 0f;
            railPoint = point;
            railDir = new Vector3(dir.x, 0f, dir.z).normalized;
            // Rail speed is the air velocity along the rail, at least 2.5 m/s.
            speed = Mathf.Max(Vector3.Dot(new Vector3(airVel.x, 0f, airVel.z), railDir), 2.5f);
            heading = Yaw(railDir);
            float offset = Mathf.DeltaAngle(Yaw(railDir), bodyYaw);
            float mag = Mathf.Abs(offset);
            // A body 50 to 130 degrees off the rail slides, with the body held at plus or minus
            // 90; otherwise it's a 50-50 at 0 or 180, and 180 is fakie.
            grindSlide = mag > 50f && mag < 130f;
            SkateActivity.Local(SkateAct.Grind, combo.Count, grindSlide ? "Boardslide" : "50-50");
            grindYawOffset = grindSlide ? Mathf.Sign(offset) * 90f : (mag >= 130f ? 180f : 0f);
            fakie = !grindSlide && mag >= 130f;
            Play(SkateSounds.Land, 0.6f);
            combo.KeepAlive();
        }

        private void GrindFixed(Rigidbody hip, Vector3 v, float comp, float dt)
        {
            Player.PlayerData d = player.data;
            grindTime += dt;
            combo.KeepAlive();
            // sinceGrounded held at 0 keeps the game's balance helper and step logic from treating
            // the rider as falling.
            d.sinceGrounded = 0f;   // keep the balance helper and steps away
            d.movementVector = Vector3.zero;

            speed = Mathf.MoveTowards(speed, 0f, SkatePlugin.GrindFriction.Value * dt);

            // Popping off the rail leaves along it at the current speed with the minimum ollie
            // height.
            if (pendingOllie)
            {
                pendingOllie = false;
                EndGrind();
                float pop = SkatePlugin.OllieMin.Value;
                SetAllVelocities(rv => new Vector3(railDir.x * speed, pop, railDir.z * speed));
                d.sinceJump = 0f;
                TakeOff(ollie: true);
                Play(SkateSounds.Pop, 0.9f);
                return;
            }

            // Follow along the object, carrying its slope so the rider mirrors
            // the thing they're standing on. Stops when there's nothing ahead.
            Vector3 next = railPoint + railDir * speed * dt;
            // The rail must continue 0.15 m beyond the next point at the same height. Otherwise,
            // or below 0.6 m/s, the rider rolls off into an air without an ollie.
            bool more = SurfaceAt(next + railDir * 0.15f, railPoint.y, out float _);
            if (speed < 0.6f || !more)
            {
                EndGrind();
                SetAllVelocities(rv => new Vector3(railDir.x * speed, Mathf.Max(rv.y, 0.5f), railDir.z * speed));
                TakeOff(ollie: false);
                return;
            }
            // Keeps the old height when no surface is in reach at the next point.
            float nextY = SurfaceAt(next, railPoint.y, out float surfaceY) ? surfaceY : railPoint.y;
            float slope = railPoint.y - nextY;
            // Downhill speeds up along the line, uphill slows it.
            speed += slope * 9.81f * 0.6f / Mathf.Max(speed, 1f);
            railPoint = new Vector3(next.x, nextY, next.z);

            // Hold the rider on top of the rail, moving with it.
            Vector3 want = railPoint + Vector3.up * standHipHeight;
            // Target velocity runs along the rail plus a spring to standing height above it. The
            // force is the error times 25 plus the drag correction, capped at 300.
            Vector3 desiredV = railDir * speed + (want - hip.position) * 10f;
            Vector3 wanted = (desiredV - v) * 25f + desiredV * comp;
            AddToAllRigs(Vector3.ClampMagnitude(wanted, 300f));
        }

        private void EndGrind()
        {
            if (!grinding) return;
            grinding = false;
            sinceGrind = 0f;
            // Scores after 0.15 s: a 1 s boardslide is 120 + 220 = 340 and a 1 s 50-50 is 280.
            if (grindTime > 0.15f)
            {
                combo.Add(grindSlide ? "Boardslide" : "50-50 Grind",
                    (grindSlide ? 120f : 100f) + grindTime * (grindSlide ? 220f : 180f));
                Progress.MaxStat("grind_ms", (long)(grindTime * 1000f));
                if (grindTime > 0.6f)
                    SkateActivity.Local(SkateAct.Grind, combo.Count, grindSlide ? "Boardslide" : "50-50",
                        Mathf.Clamp(1f + grindTime * 0.3f, 1f, 2.2f));
            }
            combo.KeepAlive();
        }

        // ------------------------------------------------------------------
        // manual / kickturn / sprint tricks
        // ------------------------------------------------------------------
        private void EndKickturn()
        {
            if (!kickturning) return;
            kickturning = false;
            // Scores from 80 degrees, rounded to steps of 90 with 90 the least: 200 degrees gives
            // 180, worth 30 + 63 = 93.
            if (kickAccum >= 80f)
            {
                int total = Mathf.Max(90, Mathf.RoundToInt(kickAccum / 90f) * 90);
                combo.Add("Kickturn " + total, 30f + total * 0.35f);
                SkateActivity.Local(SkateAct.Spin, combo.Count, "Kickturn " + total);
            }
            kickAccum = 0f;
        }

        // Sprint while rolling: the board spins under you instead of you
        // turning the corner.
        private void DoRevert()
        {
            // A revert toggles fakie and costs 8% of speed; it scores only while a combo is
            // running.
            fakie = !fakie;
            revertCooldown = 0.5f;
            speed *= 0.92f;
            Play(SkateSounds.Whoosh, 0.45f);
            if (combo.Active && sinceLanded < 0.7f)
            {
                combo.Add("Revert", 70f);
                SkateActivity.Local(SkateAct.Spin, combo.Count, "Revert");
            }
        }

        private void EndManual()
        {
            // Scores after 0.4 s: a 1 s manual is 180 and a 1 s nose manual 230.
            if (manualTime > 0.4f)
            {
                if (noseManual)
                    combo.Add("Nose Manual", 80f + manualTime * 150f);
                else
                    combo.Add("Manual", 60f + manualTime * 120f);
                Progress.MaxStat("manual_ms", (long)(manualTime * 1000f));
                if (manualTime > 1.2f)
                    SkateActivity.Local(SkateAct.Manual, combo.Count, noseManual ? "Nose Manual" : "Manual",
                        Mathf.Clamp(1f + (manualTime - 1.2f) * 0.3f, 1f, 2f));
            }
            manual = false;
            manualTime = 0f;
        }

        private void EndSlide()
        {
            // Scores after 0.35 s, 40 plus 80 per second.
            if (slideTime > 0.35f)
                combo.Add("Powerslide", 40f + slideTime * 80f);
            sliding = false;
            slideTime = 0f;
        }

        /// <summary>
        /// Pays the combo value into Aura, shows popups for a new best combo and a rank-up, records
        /// stats and the trick list in the saved records, then clears the combo. A value of zero or
        /// less is just cleared.
        /// </summary>
        private void Commit()
        {
            long pts = combo.Value;
            if (pts <= 0) { combo.Clear(); return; }
            long before = Progress.Aura;
            long after = before + pts;
            Progress.Aura = after;
            SkateHUD.Popup("+" + pts.ToString("N0") + Lang.T(" АУРЫ", " AURA"), new Color(1f, 0.85f, 0.3f), 2.2f);
            if (pts > Progress.BestCombo)
            {
                Progress.BestCombo = pts;
                if (pts > 1000)
                    SkateHUD.Popup(Lang.T("НОВОЕ ЛУЧШЕЕ КОМБО!", "NEW BEST COMBO!"), new Color(0.4f, 1f, 0.6f), 2.2f, small: true);
            }
            if (Aura.RankIndex(after) > Aura.RankIndex(before))
            {
                SkateHUD.Popup(Lang.T("НОВЫЙ РАНГ: ", "RANK UP: ") + Aura.RankName(after).ToUpperInvariant(), Aura.RankColor(after), 3.5f);
                Play(SkateSounds.Chime, 1f);
            }
            Play(SkateSounds.Chime, 0.6f);
            Progress.AddStat("combos", 1, false);
            if (combo.Count >= 3)
                SkateActivity.Local(SkateAct.Combo, combo.Count, "", Mathf.Clamp(1f + Mathf.Log10(Mathf.Max(1f, pts / 1000f)) * 0.5f, 1f, 2.5f));
            Progress.AddStat("tricks", combo.Count, false);
            FlushDistance();
            // AddCombo returns the combo's place in the saved records; a combo of two or more
            // tricks that isn't first shows its place.
            int rank = Progress.AddCombo(pts, string.Join(" + ", combo.Names));
            if (rank > 1 && combo.Count >= 2)
                SkateHUD.Popup("#" + rank + Lang.T(" В ТВОИХ РЕКОРДАХ", " IN YOUR RECORDS"), new Color(0.6f, 0.9f, 1f), 2f, small: true);
            combo.Clear();
        }

        private void FlushDistance()
        {
            // Only whole metres go into the stat: 3.7 m adds 3 and keeps 0.7.
            if (distanceTravelled < 1f) return;
            long m = (long)distanceTravelled;
            distanceTravelled -= m;
            Progress.AddStat("dist", m, false);
        }

        // ------------------------------------------------------------------
        // bailing
        // ------------------------------------------------------------------
        private static bool IsLeg(BodypartType t)
        {
            // True for leg, knee and foot parts on both sides, plus four more part types given by
            // number.
            switch (t)
            {
                case BodypartType.Leg_L:
                case BodypartType.Knee_L:
                case BodypartType.Foot_L:
                case BodypartType.Leg_R:
                case BodypartType.Knee_R:
                case BodypartType.Foot_R:
                case (BodypartType)23:
                case (BodypartType)24:
                case (BodypartType)27:
                case (BodypartType)28:
                    return true;
            }
            return false;
        }

        private static readonly string[] TripReasonsEn =
        {
            "ATE CONCRETE", "FACEPLANT", "TRIPPED!", "THE GROUND WON", "WHO PUT THAT THERE?!"
        };

        private static readonly string[] TripReasonsRu =
        {
            "ПОЦЕЛОВАЛ АСФАЛЬТ", "ЛИЦОМ В ПОЛ", "СПОТКНУЛСЯ!", "ЗЕМЛЯ ПОБЕДИЛА", "КТО ЭТО СЮДА ПОСТАВИЛ?!"
        };

        private static readonly string[] TripReasonsFr =
        {
            "BISOU AU BITUME", "FACEPLANT", "TRÉBUCHÉ !", "LE SOL A GAGNÉ", "QUI A MIS ÇA LÀ ?!"
        };

        private static readonly string[] TripReasonsZh =
        {
            "脸先着地", "亲吻大地", "绊倒了！", "地面赢了", "谁把这玩意放这的？！"
        };

        /// <summary>
        /// Bail picks a random entry from whichever list this returns for the current language.
        /// </summary>
        private static string[] TripReasons => Lang.Pick(TripReasonsRu, TripReasonsEn, TripReasonsFr, TripReasonsZh);

        /// <summary>
        /// Ends the current run once; repeat calls return at once. It settles the combo, stats and
        /// video activity, rocket, damage, board wear and aura penalty, then throws rider and board
        /// by kind: external (knocked down by the game), knocked (pushed, pulled or shot), trip,
        /// wall or monster.
        /// </summary>
        private void Bail(string reason, bool external = false, bool trip = false, bool wall = false,
            bool knocked = false, bool monster = false)
        {
            if (bailed) return;
            bailed = true;
            SkatePlugin.Log.LogInfo($"Bail: {reason} (speed {speed:0.0}, air {airborne})");
            // hadCombo is read before the modes are cleared; an external fall without one costs no
            // aura and little wear.
            bool hadCombo = combo.Active || airborne || grinding;
            if (grinding) grinding = false;
            wallriding = false;
            if (grab != Grab.None) { grab = Grab.None; SyncGrab(); }
            // Knocked off a monster's back: the combo so far is kept.
            bool kept = external && (monsterGrinding || (Time.time - monsterGrindEndedAt) < 1.5f);
            // An outside knock-off during a monster grind, or within 1.5 s after one, pays the
            // combo instead of losing it.
            if (kept)
            {
                if (combo.Active || monsterGrinding)
                {
                    if (monsterGrinding && monsterGrindTime > 0.2f)
                        combo.Add("Monster Grind", 220f + monsterGrindTime * 320f);
                    Commit();
                    SkateHUD.Popup(Lang.T("МОНСТР СБРОСИЛ - КОМБО СОХРАНЕНО", "THROWN OFF THE MONSTER - COMBO SAVED"),
                        new Color(1f, 0.6f, 0.9f), 2.2f, small: true);
                }
            }
            int comboSize = combo.Count;
            combo.Clear();
            ClearSalto();
            hippie = false;
            monsterGrinding = false;
            grindMonster = null;
            StopSkitch();
            Progress.AddStat(monster ? "bonks" : "bails", 1);
            // Impact speed is the larger of ground speed and flat air speed.
            float impact = Mathf.Max(speed, airborne ? new Vector3(airVel.x, 0f, airVel.z).magnitude : 0f);
            SkateActivity.Local(monster ? SkateAct.MonsterBonk : SkateAct.Bail, comboSize, "",
                Mathf.Clamp(1f + impact * 0.04f, 1f, 2f));
            int perDmg = SkatePlugin.BailDamage.Value;

            // Read before SetRocket(false) clears rocketOn.
            bool rocketCrash = RocketCrash(impact);
            bool rocketWasOn = rocketOn;
            SetRocket(false);
            if (rocketWasOn)
                MaybeBlowUpRocket();
            // Damage only for the rider's own falls: BailDamage times fall speed over 8, clamped
            // to 0.4 to 2.5, or to 0.4 to 4 and then times 1.5 in a rocket crash. BailDamage 10 at
            // 12 m/s gives 15.
            if (perDmg > 0 && !external && !knocked)
            {
                float fall = Mathf.Max(impact, sinceLanded < 0.1f ? -lastAirVy * 0.7f : 0f);
                float dmg = perDmg * (rocketCrash
                    ? Mathf.Clamp(fall / 8f, 0.4f, 4f) * 1.5f
                    : Mathf.Clamp(fall / 8f, 0.4f, 2.5f));
                try { player.CallTakeDamage(dmg); }
                catch (System.Exception ex) { SkatePlugin.Log.LogWarning("Bail damage: " + ex.Message); }
            }
            // An external fall with bails turned off is free: no wear and no aura penalty.
            bool free = external && !Bails;
            if (!free)
            {
                // Wear is 2 for an external fall without a combo, else 6 plus 0.6 per m/s, times
                // 1.3 for monsters, 1.2 for walls and 1.5 for rocket crashes. At 10 m/s into a
                // wall: 12 x 1.2 = 14.4.
                float loss = (external && !hadCombo ? 2f
                    : (6f + impact * 0.6f) * (monster ? 1.3f : 1f) * (wall ? 1.2f : 1f))
                      * (rocketCrash ? 1.5f : 1f);
                Wear(loss);
            }
            // Checked after Wear so this crash can snap the board.
            bool snapped = BoardWear.LocalBroken;
            FlushDistance(); Progress.Save();
            if (monster)
            { SkateHUD.Popup(reason, new Color(1f, 0.55f, 0.9f), 2.2f, small: false); Play(SkateSounds.Bail, 0.7f); }
            else if (!free && !kept && (!external || hadCombo))
            {
                // Knock-offs show the bail popup without an aura penalty.
                int pts = knocked ? 0 : SkatePlugin.BailPenalty.Value;
                if (pts > 0) Progress.Aura -= pts;
                SkateHUD.Popup(pts > 0 ? Lang.T("ПАДЕНИЕ! -", "BAIL! -") + pts + Lang.T(" АУРЫ", " AURA") : Lang.T("ПАДЕНИЕ!", "BAIL!"), new Color(1f, 0.3f, 0.3f), 2.2f);
                SkateHUD.Popup(reason, new Color(1f, 0.6f, 0.6f), 2.2f, small: true);
                Play(SkateSounds.Bail, 0.9f);
            }

            // Let them fall with it.
            PlayerRagdoll rag = player.refs.ragdoll;
            Vector3 hv = Hip().linearVelocity;
            Vector3 flatV = new Vector3(hv.x, 0f, hv.z);
            Vector3 pushDir = flatV.magnitude > 0.5f ? flatV.normalized : YawDir(heading);
            float topV = Mathf.Max(speed, flatV.magnitude);
            // Knock-offs only ragdoll; the rider's own falls set each part's velocity first; falls
            // caused by the game leave the body to the game.
            if (knocked)
            {
                rag.CallFall(SkatePlugin.BailTime.Value);
            }
            else if (!external)
            {
                foreach (Bodypart bp in rag.bodypartList)
                {
                    Rigidbody rb = bp ? bp.rig : null;
                    if (rb == null || rb.isKinematic) continue;
                    Vector3 vel = rb.linearVelocity;
                    // A wall bounces the body back at 30% of speed; a trip cuts the legs' flat
                    // speed by 80% while the upper body pitches forward and up.
                    if (wall)
                        vel = -pushDir * (topV * 0.3f) + Vector3.up * 1.5f;
                    else if (trip)
                        vel = IsLeg(bp.bodypartType)
                            ? new Vector3(vel.x * 0.2f, vel.y, vel.z * 0.2f)
                            : vel + pushDir * (topV * 0.15f) + Vector3.up * (1.2f + topV * 0.12f);
                    else
                        vel += Vector3.up * 1f;
                    rb.linearVelocity = vel;
                }
                rag.CallFall(SkatePlugin.BailTime.Value);
            }

            // On trips and walls the board pops back and up; otherwise it flies on ahead.
            Vector3 boardVel = trip || wall ? -pushDir * 1.2f + Vector3.up * 2.2f : flatV * 1.1f + pushDir * 2f + Vector3.up * 2.5f;
            bool inHand = false;
            // A snapped board is replaced by broken pieces and the visual is hidden. Otherwise,
            // with the option on, the board may drop into a free item slot; when it doesn't, it
            // flies.
            if (snapped)
            {
                BoardWear.Snap(player, board.model.position, board.model.rotation, boardVel,
                    board.transform.localScale.x);
                board.gameObject.SetActive(false);
                inHand = true;
            }
            else if (SkatePlugin.PickUpAfterBail.Value && !free)
            {
                // Into your hands if there's a free slot, otherwise it flies as
                // before and drops where it lands.
                Transform m = board.model;
                inHand = SkateItem.DropBoard(player, m.position + Vector3.up * 0.05f, m.rotation,
                    boardVel, Random.insideUnitSphere * 8f);
                if (inHand)
                    board.gameObject.SetActive(false);
            }
            if (!inHand)
                board.Fling(boardVel, trip || wall ? 8f : 14f, false);
            // Tells the other clients whether the board went into the hands, so they can show it
            // there or flying.
            NetSync.SendBail(player, inHand);
            NetSync.SetState(CurrentState, false);

            airborne = manual = sliding = charging = pendingOllie = grinding = false;
            kickturning = noseManual = pendingBoneless = bonelessThisAir = false;
            grab = grabThisAir = Grab.None; flip = Flip.None; flipProgress = 0f; flipsThisAir.Clear();
            speed = 0f;
            extVel = Vector3.zero;
            pullTime = 0f;
            // Starts the 0.5 s recovery that Update counts down once the ragdoll stands.
            recoverTimer = 0.5f;
            player.data.isCrouching = false;
            player.data.rotationOvverideStr = 0f;
        }

        // ------------------------------------------------------------------
        // visual board / sounds / glow
        // ------------------------------------------------------------------
        private void UpdateBoard(float dt)
        {
            // Eases the pose blends, then places the board for the current mode: on the rail,
            // rolling alone for a hippie, on the wall, or on the ground or under the feet. Manual,
            // flip and grab tilts follow, then grab and salto move it toward the hand and feet.
            if (board == null || board.Flying) return;

            float size = SkatePlugin.RideBoardScale.Value;
            board.transform.localScale = Vector3.one * size;

            PlayerRagdoll rag = player.refs.ragdoll;
            Vector3 hip = rag.GetBodypart(BodypartType.Hip).transform.position;

            // Feet position: the middle of the two feet.
            Vector3 feet = FeetPos(rag, hip);

            // Blend rates per second: slide 6, manual 7, grab 9. Air pitch moves 60 degrees per
            // second toward -8 when no flip or grab tilts the board.
            slideBlend = Mathf.MoveTowards(slideBlend, sliding ? 1f : 0f, dt * 6f);
            manualBlend = Mathf.MoveTowards(manualBlend, (manual && !noseManual) || kickturning ? 1f : 0f, dt * 7f);
            noseBlend = Mathf.MoveTowards(noseBlend, (manual && noseManual) ? 1f : 0f, dt * 7f);
            grabBlend = Mathf.MoveTowards(grabBlend, grab != Grab.None ? 1f : 0f, dt * 9f);
            airPitch = Mathf.MoveTowards(airPitch, airborne && flip == Flip.None && grab == Grab.None ? -8f : 0f, dt * 60f);
            leanVis = Mathf.MoveTowards(leanVis, lean, dt * 4f);

            Vector3 pos;
            Vector3 boardNormal;
            if (grinding)
            {
                // A slide sits the deck lower on the rail than a 50-50, and a small roll of 1.5
                // degrees jitters it.
                Vector3 gpos = railPoint + Vector3.up * ((grindSlide ? 0.012f : 0.047f) * size);
                boardUp = Vector3.Slerp(boardUp, Vector3.up, dt * 12f);
                board.Place(gpos, Quaternion.LookRotation(YawDir(bodyYaw), Vector3.up),
                    Quaternion.Euler(0f, 0f, Mathf.Sin(Time.time * 23f) * 1.5f), Vector3.zero);
                return;
            }

            if (hippie)
            {
                UpdateHippieBoard(dt, size);
                return;
            }

            if (wallriding)
            {
                // Projects the feet onto the wall plane and sets the board off it by the wheel
                // drop.
                Vector3 onWall = feet - wallNormal * Vector3.Dot(feet - wallPoint, wallNormal);
                board.Place(onWall + wallNormal * (BoardVisual.WheelDrop * size),
                    Quaternion.LookRotation(wallAlong, wallNormal), Quaternion.identity,
                    Vector3.zero);
                return;
            }

            bool terrainGround = Physics.Raycast(hip, Vector3.down, out RaycastHit groundHit, 2.2f,
                TerrainMask, QueryTriggerInteraction.Ignore);
            // Near terrain the board sits on the ground and feetOffset is relearned from the feet;
            // otherwise the board hangs below the feet by that offset.
            if (!airborne && terrainGround && groundHit.distance < standHipHeight + 0.4f)
            {
                pos = groundHit.point + groundHit.normal * (BoardVisual.WheelDrop * size);
                boardNormal = groundHit.normal;
                feetOffset = Mathf.Clamp(Mathf.Lerp(feetOffset, feet.y - pos.y, dt * 5f), 0.02f, 0.4f);
            }
            else
            {
                pos = feet - Vector3.up * feetOffset;
                boardNormal = Vector3.up;
            }
            boardUp = Vector3.Slerp(boardUp, boardNormal, dt * 12f);

            // A powerslide turns the deck up to 80 degrees toward slideDir.
            float yaw = bodyYaw + slideDir * 80f * slideBlend;
            Vector3 deckDir = Vector3.ProjectOnPlane(YawDir(yaw), boardUp);
            // Falls back to the flat yaw when the deck direction lines up with the surface normal.
            if (deckDir.sqrMagnitude < 1e-4f) deckDir = YawDir(yaw);
            Quaternion rot = Quaternion.LookRotation(deckDir.normalized, boardUp);
            Quaternion tilt = WearWobble() * Quaternion.Euler(0f, 0f, -leanVis * 8f);
            Vector3 extra = Vector3.zero;

            if (flip != Flip.None)
            {
                tilt = Tricks.FlipRotation(flip, flipProgress);
                // A flip lifts the board up to 0.16 m at the middle of its rotations.
                extra.y += Mathf.Sin(Mathf.PI * Mathf.Clamp01(flipProgress / flipCount)) * 0.16f;
            }
            if (manualBlend > 0f)
            {
                // Tilts 14 degrees about a pivot at the tail, or at the nose below, and extra
                // moves the board so that pivot stays in place.
                Quaternion mt = Quaternion.Euler(-14f * manualBlend, 0f, 0f);
                Vector3 pivot = new Vector3(0f, -BoardVisual.WheelDrop, -0.215f);
                extra += pivot - mt * pivot;
                tilt = mt * tilt;
            }
            if (noseBlend > 0f)
            {
                Quaternion mt = Quaternion.Euler(14f * noseBlend, 0f, 0f);
                Vector3 pivot = new Vector3(0f, -BoardVisual.WheelDrop, 0.215f);
                extra += pivot - mt * pivot;
                tilt = mt * tilt;
            }
            if (grabBlend > 0f)
            {
                Grab g = grab != Grab.None ? grab : grabThisAir;
                tilt = Quaternion.Slerp(Quaternion.identity, Tricks.GrabRotation(g), grabBlend) * tilt;
            }
            if (airPitch != 0f)
                tilt = Quaternion.Euler(airPitch, 0f, 0f) * tilt;

            // Measured only while the board is at the feet.
            if (grabBlend <= 0.01f && salto == 0)
                hipToBoard = Mathf.Clamp(hip.y - pos.y, 0.3f, 1.6f);

            if (grabBlend > 0f)
            {
                Grab held = grab != Grab.None ? grab : grabThisAir;
                // Body grabs use an anchor from GrabPose; other grabs pull the board up to two
                // thirds of hipToBoard below the hips, then nudge it so the deck point meets the
                // hand.
                Vector3 anchor = GrabPose.IsBody(held)
                    ? GrabPose.BodyAnchor(rag, held, hip, YawDir(bodyYaw))
                    : hip - Vector3.up * (hipToBoard * 0.66f);
                pos = Vector3.Lerp(pos, anchor, grabBlend);
                Vector3 at = pos + rot * (extra + tilt * grabLocal);
                pos += GrabPose.MeetOffset(rag, grabHand, at, grabBlend);
            }

            // During a salto the board follows the spinning body.
            saltoWeld = Mathf.MoveTowards(saltoWeld, salto != 0 ? 1f : 0f, dt * 6f);
            // The tuck only blends in while airborne in a salto.
            tuckBlend = Mathf.MoveTowards(tuckBlend, salto != 0 && airborne ? 1f : 0f, dt * 8f);
            if (saltoWeld > 0f)
            {
                // With the weld on, the board follows the feet of the spinning body; when
                // WeldBoard returns false the normal placement stands.
                if (SaltoAssist.WeldBoard(rag, SkatePlugin.GoofyStance.Value,
                        SaltoRotation() * YawDir(bodyYaw), feetOffset, out var weldPos, out var weldRot))
                {
                    pos = Vector3.Lerp(pos, weldPos, saltoWeld);
                    rot = Quaternion.Slerp(rot, weldRot, saltoWeld);
                }
            }

            board.Place(pos, rot, tilt, extra);
        }

        /// <summary>
        /// Midpoint of the two feet, or 0.9 m below the hips when either foot is missing.
        /// </summary>
        internal static Vector3 FeetPos(PlayerRagdoll rag, Vector3 hipPos)
        {
            Bodypart fl = rag.GetBodypart(BodypartType.Foot_L);
            Bodypart fr = rag.GetBodypart(BodypartType.Foot_R);
            return fl && fr
                ? (fl.transform.position + fr.transform.position) * 0.5f
                : hipPos - Vector3.up * 0.9f;
        }

        private float SoundMul
        {
            get
            {
                // Voice ducking toward TalkDuck, times 0.6 more while holding a video camera.
                float duck = Mathf.Lerp(1f, SkatePlugin.TalkDuck.Value, voiceDuck);
                var cur = player != null ? player.data.currentItem : null;
                bool camera = cur != null && cur.GetComponent<VideoCamera>() != null;
                return duck * (camera ? 0.6f : 1f);
            }
        }

        private void UpdateAudio(float dt)
        {
            float mic = player.data.microphoneValue;
            // Ducks fast, at 8 per second, while the mic is over 0.04, and recovers slowly at 1.2.
            voiceDuck = mic > 0.04f
                ? Mathf.MoveTowards(voiceDuck, 1f, dt * 8f)
                : Mathf.MoveTowards(voiceDuck, 0f, dt * 1.2f);

            float baseVol = SkatePlugin.Volume.Value * SoundMul;

            float rollTarget = 0f;
            bool upright = !bailed && !player.Ragdoll();
            if (!airborne && upright && !grinding)
            {
                // Roll loudness reaches 0.45 at 10 m/s: at 5 m/s it's 0.225, times 1.4 in a slide.
                // Pitch is 0.75 at rest plus speed over 18.
                rollTarget = Mathf.Clamp01(speed / 10f) * 0.45f * (sliding ? 1.4f : 1f);
            }
            rollVol = Mathf.MoveTowards(rollVol, rollTarget, dt * 3f);
            rollSrc.volume = rollVol * baseVol * BoardUpgrades.RollVolumeMul;
            rollSrc.pitch = 0.75f + speed / 18f + (sliding ? 0.3f : 0f);

            float grindTarget = grinding && upright ? 0.35f : 0f;
            grindVol = Mathf.MoveTowards(grindVol, grindTarget, dt * 6f);
            grindSrc.volume = grindVol * baseVol;
            grindSrc.pitch = 0.85f + speed / 25f;

            // The rocket has its own engine sound.
            rocketVol = Mathf.MoveTowards(rocketVol, rocketOn && upright ? 1f : 0f,
                dt * (rocketOn ? 8f : 3f));
            rocketSrc.volume = rocketVol * 0.55f * baseVol;
            // Rocket pitch rises with speed up to 40 m/s, topping out at 1.35.
            rocketSrc.pitch = 0.85f + Mathf.Min(speed, 40f) / 80f;
        }

        private void UpdateGlow(float dt)
        {
            if (!SkatePlugin.AuraGlow.Value || Perf.Low)
            {
                if (halo) halo.Hide();
                return;
            }
            if (halo == null) halo = AuraHalo.Create(localPlayer: true);
            long pts = Progress.Aura;
            // Halo strength comes from aura rank, plus 0.2 and 0.05 per trick (up to 10) during a
            // combo; a bail switches it off. Five tricks or more cycle the hue.
            float p = Aura.RankGlow(pts) * 0.35f;
            if (combo.Active) p += 0.2f + Mathf.Min(combo.Count, 10) * 0.05f;
            if (bailed) p = 0f;
            Color c = combo.Active && combo.Count >= 5
                ? Color.HSVToRGB((Time.time * 0.6f) % 1f, 0.5f, 1f)
                : Aura.RankColor(pts);
            halo.Set(player.refs.ragdoll.GetBodypart(BodypartType.Torso).transform.position, c, p, dt);
        }

        private void Play(AudioClip clip, float vol)
        {
            // Plays once through the 2D source at the given volume times the overall volume and
            // SoundMul.
            if (clip && sfxSrc)
                sfxSrc.PlayOneShot(clip, vol * SkatePlugin.Volume.Value * SoundMul);
        }

        private Rigidbody Hip()
        {
            return player.refs.ragdoll.GetBodypart(BodypartType.Hip).rig;
        }

        private float CamYaw()
        {
            // Yaw of the flat look direction; looking straight up or down keeps the current
            // heading.
            Vector3 look = player.data.lookDirection;
            look.y = 0f;
            if (look.sqrMagnitude < 0.0001f) return heading;
            return Mathf.Atan2(look.x, look.z) * Mathf.Rad2Deg;
        }

        private static float Yaw(Vector3 v)
        {
            // Degrees about Y with 0 along +Z and 90 along +X. YawDir is its inverse, so
            // YawDir(Yaw(v)) points along flat v.
            return Mathf.Atan2(v.x, v.z) * Mathf.Rad2Deg;
        }

        internal static Vector3 YawDir(float yaw)
        {
            return Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
        }

        public bool Dancing => danceTime > 0f;

        private void TickDance(float dt, bool dancing)
        {
            // Counts dance time while emoting and sends a video tick every 0.5 s. When the dance
            // stops after 0.6 s it scores 120 plus 80 per second, unless bailed.
            danceBlend = Mathf.MoveTowards(danceBlend, dancing && !airborne ? 1f : 0f, dt * 5f);
            if (dancing)
            {
                danceTime += dt;
                if (combo.Active) combo.KeepAlive();
                danceTick -= dt;
                if (danceTick <= 0f)
                {
                    danceTick = 0.5f;
                    SkateActivity.Local(SkateAct.BoardDance, combo.Count, "Board Dance",
                        Mathf.Clamp(1f + speed * 0.05f, 1f, 1.8f));
                }
            }
            else if (danceTime > 0f)
            {
                if (!bailed && danceTime > 0.6f)
                {
                    combo.Add("Board Dance", 120f + danceTime * 80f);
                    Progress.AddStat("dances", 1);
                }
                danceTime = 0f;
                danceTick = 0f;
            }
        }

        /// <summary>
        /// Escaping needs a running escape and a chaser; Chased needs only a chasing bot within 25
        /// m.
        /// </summary>
        public bool Escaping => escapeTime > 0f && chaser != null;
        public Player Chaser => Escaping ? chaser : null;
        public float ChaserDistance => chaserDistance;
        public bool Chased => !bailed && chaserDistance > 0f && chaserDistance < 25f;
        public float EscapeTime => escapeTime;

        private void ResetDanceAndEscape()
        {
            danceTime = danceTick = 0f;
            escapeTime = escapeLostFor = 0f;
            escapeClosest = 999f;
            chaser = null;
        }

        private void TickEscape(float dt)
        {
            // Runs every 0.25 s. It finds the nearest bot that targets this player and has closed
            // in during the last 1.5 s. Within 25 m at over 5 m/s escape time builds, and once the
            // chaser is lost for 1 s an escape of 2 s or more that came within 12 m pays
            // EscapeAura.
            escapeCheck -= dt;
            if (escapeCheck > 0f) return;
            escapeCheck = 0.25f;

            if (bailed)
            {
                escapeTime = escapeLostFor = 0f;
                escapeClosest = 999f;
                chaser = null;
                return;
            }

            Vector3 me = Hip().position;
            Player found = null;
            float best = float.MaxValue;

            // Only a bot that targets you AND is running in your direction
            // counts.
            float now = Time.time;
            // Time since the last sample, at least 0.05 s, turns position change into speed.
            float sinceLast = Mathf.Max(0.05f, now - lastChaseSample);
            lastChaseSample = now;
            foreach (Bot b in Monsters.Bots)
            {
                if (b == null) continue;
                Vector3 pos = b.Center();
                bool seen = botLastPos.TryGetValue(b, out Vector3 prev);
                botLastPos[b] = pos;
                if (b.targetPlayer != player) continue;
                Player p = Monsters.PlayerOf(b);
                if (p == null || p.data == null || p.data.dead) continue;

                Vector3 to = me - pos;
                // Closing speed is the bot's movement along the line to the rider: 1 m in 0.25 s
                // toward the rider is 4 m/s, above ChaseRunSpeed.
                if (seen && to.sqrMagnitude > 0.01f && Vector3.Dot((pos - prev) / sinceLast, to.normalized) > ChaseRunSpeed)
                    botRunAt[b] = now;
                if (!botRunAt.TryGetValue(b, out float ran) || now - ran > 1.5f) continue;

                float d = to.magnitude;
                if (d < best)
                {
                    best = d;
                    found = p;
                }
            }
            if (botLastPos.Count > 128)
            { botLastPos.Clear(); botRunAt.Clear(); }
            chaserDistance = found != null ? best : 0f;

            float spd = airborne ? new Vector3(airVel.x, 0f, airVel.z).magnitude : speed;

            if (found != null && best < 25f)
            {
                escapeLostFor = 0f;
                chaser = found;
                if (spd > 5f)
                {
                    if (escapeTime <= 0f && SkatePlugin.ShowChaseHUD.Value)
                        SkateHUD.Popup(Lang.T("ОН ГОНИТСЯ ЗА ТОБОЙ - ГОНИ!", "IT'S CHASING YOU - RIDE!"),
                            new Color(1f, 0.45f, 0.35f), 1.8f, small: true);
                    escapeTime += 0.25f;
                    escapeClosest = Mathf.Min(escapeClosest, best);
                    // Video multiplier grows with riding speed up to 1.8, times 1.5 when the
                    // chaser is under 6 m away or 1.2 under 12.
                    float mult = Mathf.Clamp(1f + (spd - 5f) * 0.06f, 1f, 1.8f)
                                 * (best < 6f ? 1.5f : best < 12f ? 1.2f : 1f);
                    SkateActivity.Local(SkateAct.Escape, combo.Count, "", mult);
                }
                return;
            }

            // Lost the chaser: after a second it counts as an escape.
            if (escapeTime <= 0f) return;

            escapeLostFor += 0.25f;
            if (escapeLostFor < 1f) return;

            if (escapeTime >= 2f && escapeClosest < 12f)
            {
                int pts = Mathf.RoundToInt(SkatePlugin.EscapeAura.Value * SkatePlugin.AuraMultiplier.Value);
                if (pts > 0)
                {
                    Progress.Aura += pts;
                    SkateHUD.Popup(Lang.T("ОТОРВАЛСЯ! +", "ESCAPED! +") + pts.ToString("N0") + Lang.T(" АУРЫ", " AURA"),
                        new Color(0.5f, 1f, 0.6f), 2.4f, small: false);
                }
                else
                    SkateHUD.Popup(Lang.T("ОТОРВАЛСЯ!", "ESCAPED!"), new Color(0.5f, 1f, 0.6f), 2.4f, small: false);
                Play(SkateSounds.Chime, 0.9f);
                Progress.AddStat("escapes", 1);
                SkateActivity.Local(SkateAct.Escape, combo.Count, "Escaped",
                    Mathf.Clamp(1.4f + escapeTime * 0.1f, 1.4f, 2.5f));
            }
            escapeTime = escapeLostFor = 0f;
            escapeClosest = 999f;
            chaser = null;
        }

        // ------------------------------------------------------------------
        // debug
        // ------------------------------------------------------------------
        public string DebugInfo()
        {
            // Builds a multi-line status text of the riding state, combo, aura, board and chase
            // for a debug display.
            var sb = new StringBuilder();
            sb.Append("CW SKATE DEBUG\n");
            sb.Append("riding ").Append(Riding).Append("  bailed ").Append(bailed)
              .Append("  gettingUp ").Append(getUpTimer.ToString("0.0")).Append('\n');
            sb.Append("speed ").Append(speed.ToString("0.0")).Append(" m/s (")
              .Append(Mathf.RoundToInt(speed * 3.6f)).Append(" km/h)  heading ")
              .Append(heading.ToString("0")).Append("  body ").Append(bodyYaw.ToString("0")).Append('\n');
            sb.Append("air ").Append(airborne).Append(" ").Append(airTime.ToString("0.00")).Append("s  ollie ")
              .Append(ollieThisAir).Append("  vy ").Append(lastAirVy.ToString("0.0")).Append('\n');
            sb.Append("grind ").Append(grinding).Append("  wall ").Append(wallriding)
              .Append("  monster ").Append(monsterGrinding)
              .Append("  skitch ").Append(skitching).Append(train ? " (train)" : "").Append('\n');
            sb.Append("flip ").Append(flip).Append("  grab ").Append(grab).Append("  salto ").Append(salto)
              .Append("  hippie ").Append(hippie).Append("  manual ").Append(manual).Append('\n');
            {
                float torso = 0f;
                Bodypart b = player != null ? player.refs.ragdoll.GetBodypart(BodypartType.Torso) : null;
                if (b != null) torso = Vector3.Angle(Vector3.up, b.transform.up);
                sb.Append("slope ").Append(Vector3.Angle(Vector3.up, boardUp).ToString("0"))
                  .Append("°  lean target ").Append(Vector3.Angle(Vector3.up, bodySlopeUp).ToString("0"))
                  .Append("°  torso ").Append(torso.ToString("0")).Append("°  legs ghosted ")
                  .Append(legsGhosted).Append('\n');
            }
            sb.Append("combo ").Append(combo.Count).Append(" tricks, ").Append(Mathf.RoundToInt(combo.Points)).Append(" pts\n");
            sb.Append("aura ").Append(Progress.Aura.ToString("N0")).Append("  ").Append(Aura.RankName(Progress.Aura)).Append('\n');
            sb.Append("board ").Append(Mathf.RoundToInt(BoardWear.Local * 100f)).Append("%  parts ")
              .Append(BoardUpgrades.Local).Append(" (").Append(BoardUpgrades.Describe(BoardUpgrades.Local)).Append(")");
            if (HasRocket) sb.Append("  fuel ").Append(RocketFuel).Append(rocketOn ? " BURNING" : "");
            sb.Append('\n');
            sb.Append("escape ").Append(escapeTime.ToString("0.0")).Append("s  chaser ")
              .Append(chaserDistance > 0f ? chaserDistance.ToString("0.0") + " m" : "-").Append('\n');
            sb.Append(DevTools.ActiveDealText());
            return sb.ToString();
        }

        private bool Easy => SkatePlugin.Difficulty.Value == SkateDifficulty.Easy;
        private bool Hard => SkatePlugin.Difficulty.Value == SkateDifficulty.Hard;
        /// <summary>
        /// Any level other than Easy or Normal counts as hard.
        /// </summary>
        private static float ByDifficulty(float easy, float normal, float hard)
        {
            switch (SkatePlugin.Difficulty.Value)
            {
                case SkateDifficulty.Easy: return easy;
                case SkateDifficulty.Normal: return normal;
                default: return hard;
            }
        }
        /// <summary>
        /// On Easy any speed steps over; otherwise up to 3.6 times the upgraded trip speed.
        /// </summary>
        private float StepOverMaxSpeed =>
            Easy ? float.MaxValue : SkatePlugin.TripSpeed.Value * BoardUpgrades.TripMul * 3.6f;
        private float WallGroundBailSpeed
        {
            get
            {
                // Easy never bails on walls below 115% of push top speed, Normal below 5 m/s; Hard
                // uses the set value as is.
                float s = SkatePlugin.WallBailSpeed.Value;
                if (Easy) return Mathf.Max(s, SkatePlugin.PushSpeed.Value * 1.15f);
                if (!Hard) return Mathf.Max(s, 5f);
                return s;
            }
        }

        // Riding into something small hops over it instead.
        private void StepOver()
        {
            // A hop of at least 4.2 m/s upward, at most once per 0.3 s, costing 5% of speed.
            if (Time.time < stepTimer) return;
            stepTimer = Time.time + 0.3f;
            SetAllVelocities(rv => new Vector3(rv.x, Mathf.Max(rv.y, 4.2f), rv.z));
            speed *= 0.95f;
            if (sliding) EndSlide();
        }

        // ------------------------------------------------------------------
        // leg colliders: hidden while riding
        // ------------------------------------------------------------------

        // The feet riding on their own board, both ways.
        private bool FeetOnDeck => Riding && !bailed && board != null && !board.Flying
                                   && !airborne && !hippie && !wallriding;

        private Vector3 DeckFootSpot(bool front)
        {
            // Foot spot 0.19 m toward the nose or tail and 0.075 m above the deck along its up.
            Transform m = board.model;
            return m.TransformPoint(new Vector3(0f, 0.012f, front ? 0.19f : -0.19f))
                 + m.up * 0.075f;
        }

        private void PinFeet(PlayerRagdoll rag, Vector3 hipVel)
        {
            // The lead foot is pinned to the nose spot and the back foot to the tail spot, or
            // along the kick path while pushing.
            if (!FeetOnDeck) return;
            bool regular = !SkatePlugin.GoofyStance.Value;   // the left foot leads
            Pin(rag.GetBodypart(regular ? BodypartType.Foot_L : BodypartType.Foot_R),
                DeckFootSpot(true), hipVel);
            Transform body = player.refs.animatorTransform;
            Vector3 back = kickT >= 0f && kickT < 1f && body != null
                ? GrabPose.KickFootSpot(board.model, body.forward, kickT)
                : DeckFootSpot(false);
            Pin(rag.GetBodypart(regular ? BodypartType.Foot_R : BodypartType.Foot_L),
                back, hipVel);
        }

        private static void Pin(Bodypart bp, Vector3 target, Vector3 refVel)
        {
            // A spring-damper toward the target, damped relative to the hip's velocity so the feet
            // move with the body. Errors over 1 m are left alone, so a foot far away isn't yanked.
            if (bp == null || bp.rig == null || bp.rig.isKinematic) return;
            Vector3 err = target - bp.rig.position;
            if (err.sqrMagnitude > 1.0f) return;
            Vector3 f = err * 320f - (bp.rig.linearVelocity - refVel) * 26f;
            bp.rig.AddForce(Vector3.ClampMagnitude(f, 700f), ForceMode.Acceleration);
        }

        private void UpdateLegCollisions()
        {
            // Knees and feet stop colliding while riding upright on the board, and turn back on
            // after a bail, a flying board, a hippie jump or the end of a ride.
            bool want = Riding && !bailed && board != null && !board.Flying && !hippie;
            if (want == legsGhosted || player == null) return;
            legsGhosted = want;
            SetLegCollisions(!want);
        }

        private void SetLegCollisions(bool on)
        {
            var rag = player != null ? player.refs.ragdoll : null;
            if (rag == null) return;
            foreach (BodypartType t in new[] { BodypartType.Knee_L, BodypartType.Knee_R,
                                               BodypartType.Foot_L, BodypartType.Foot_R })
            {
                var bp = rag.GetBodypart(t);
                if (bp != null && bp.rig != null)
                    bp.rig.detectCollisions = on;
            }
        }

        // ------------------------------------------------------------------
        // body leans the way the board leans, on slopes
        // ------------------------------------------------------------------
        private Vector3 bodySlopeUp = Vector3.up;

        // Turns the hips and torso toward their animation target's tilt,
        // with a little damping so it doesn't bounce.
        private void LeanBody(PlayerRagdoll rag)
        {
            // Runs only while riding plain ground with slope lean on and a lean target more than 1
            // degree from vertical.
            if (airborne || grinding || wallriding || monsterGrinding) return;
            if (SkatePlugin.BodySlopeLean.Value <= 0f) return;
            if (Vector3.Angle(Vector3.up, bodySlopeUp) < 1f) return;
            foreach (BodypartType t in new[] { BodypartType.Hip, BodypartType.Torso })
            {
                var bp = rag.GetBodypart(t);
                if (bp == null || bp.rig == null || bp.animationTarget == null) continue;
                Vector3 cur = bp.rig.transform.up;
                Vector3 want = bp.animationTarget.transform.up;
                Vector3 axis = Vector3.Cross(cur, want);
                float ang = Vector3.Angle(cur, want);
                if (ang < 0.5f) continue;
                axis.Normalize();
                // Torque of 60 per radian of error, minus 6 times the angular speed about the same
                // axis.
                Vector3 torque = axis * (ang * Mathf.Deg2Rad * 60f)
                    - Vector3.Project(bp.rig.angularVelocity, axis) * 6f;
                bp.rig.AddTorque(torque, ForceMode.Acceleration);
            }
        }

        /// <summary>
        /// Caches and scratch lists for VisibleAround; noRenderers stands in when a renderer lookup
        /// throws.
        /// </summary>
        private static readonly Renderer[] noRenderers = new Renderer[0];
        private static readonly Dictionary<int, Renderer[]> aroundCache = new Dictionary<int, Renderer[]>();
        private static readonly List<Renderer> gather = new List<Renderer>();
        private static readonly HashSet<Renderer> gatherSeen = new HashSet<Renderer>();

        // ------------------------------------------------------------------
        // hippie jump: jump over something while the board rolls on below
        // ------------------------------------------------------------------
        public bool Hippie => hippie;
        public Vector3 HipPos => Hip().position;

        private void StartHippie()
        {
            // The board rolls on from where it is at the heading and speed of the jump. The ollie
            // flag is cleared, so this air neither scores as an ollie nor starts a grind.
            if (board == null) return;
            hippie = true;
            ollieThisAir = false;
            hippieOver = hippieOverMonster = false;
            hippieBoardPos = board.transform.position;
            hippieUp = Vector3.up;
            hippieYaw = heading;
            hippieSpeed = speed;
            NetSync.SendHippie(player, hippieBoardPos, hippieYaw, hippieSpeed);
        }

        private void UpdateHippieBoard(float dt, float size)
        {
            // The lone board slows by rolling friction and follows terrain; with no terrain below
            // it sinks at 4 m/s.
            hippieSpeed = Mathf.MoveTowards(hippieSpeed, 0f, SkatePlugin.RollFriction.Value * dt);
            Vector3 dir = YawDir(hippieYaw);
            Vector3 pos = hippieBoardPos + dir * (hippieSpeed * dt);
            if (Physics.Raycast(pos + Vector3.up * 0.3f, Vector3.down, out RaycastHit ground, 2.5f, TerrainMask,
                    QueryTriggerInteraction.Ignore))
            {
                pos.y = ground.point.y + BoardVisual.WheelDrop * size;
                hippieUp = Vector3.Slerp(hippieUp, ground.normal, dt * 12f);
            }
            else
            {
                pos.y -= 4f * dt;
            }
            hippieBoardPos = pos;

            // Anything between the board and us is what we're jumping over.
            float gap = Hip().position.y - pos.y;
            // Anything in the gap from just above the board to 0.4 m below the hips counts as
            // jumped over; an AI player counts as a monster.
            if (gap > 0.6f && Physics.Raycast(pos + Vector3.up * 0.12f, Vector3.up, out RaycastHit over, gap - 0.4f,
                    ~(1 << 29), QueryTriggerInteraction.Ignore))
            {
                Player owner = over.collider.GetComponentInParent<Player>();
                if (owner != player)
                {
                    hippieOver = true;
                    if (owner != null && owner.ai)
                        hippieOverMonster = true;
                }
            }

            Vector3 fwd = Vector3.ProjectOnPlane(dir, hippieUp);
            if (fwd.sqrMagnitude < 0.0001f) fwd = dir;
            board.Place(pos, Quaternion.LookRotation(fwd.normalized, hippieUp), WearWobble(), Vector3.zero);
        }

        private bool HippieMissed()
        {
            // Missed when the flat distance from the feet to the board is over 1.3, 1 or 0.8 m by
            // difficulty, times board scale.
            Vector3 off = FeetPos(player.refs.ragdoll, Hip().position) - hippieBoardPos;
            off.y = 0f;
            return off.magnitude > ByDifficulty(1.3f, 1f, 0.8f) * SkatePlugin.RideBoardScale.Value;
        }

        private void LandHippie()
        {
            // Resumes riding at the rolling board's heading and speed. Scores 160, 280 over
            // something, or 420 over a monster.
            hippie = false;
            heading = hippieYaw;
            speed = hippieSpeed;
            string name = hippieOver ? "Hippie Jump Over" : "Hippie Jump";
            combo.Add(name, hippieOverMonster ? 420f : hippieOver ? 280f : 160f);
            float mult = hippieOverMonster ? 2.4f : hippieOver ? 1.6f : 1f;
            SkateActivity.Local(SkateAct.HippieJump, combo.Count, name, mult);
            if (hippieOverMonster)
                SkateHUD.Popup(Lang.T("НАД МОНСТРОМ!", "OVER THE MONSTER!"), new Color(1f, 0.5f, 0.9f), 2f, small: true);
            Progress.AddStat("hippies", 1, false);
        }

        // ------------------------------------------------------------------
        // monster grind
        // ------------------------------------------------------------------
        public bool MonsterGrinding => monsterGrinding;
        public float MonsterGrindTime => monsterGrindTime;

        private bool TryStartMonsterGrind(RaycastHit under)
        {
            // Needs monster grinds on, no hippie, salto or grab, 1.2 s since the last one, and a
            // living AI below that isn't falling. It scores the air first, then records the
            // landing height and offset on its back.
            if (!SkatePlugin.MonsterGrinds.Value || hippie || salto != 0 || grab != Grab.None || under.collider == null)
                return false;
            if (Time.time - monsterGrindEndedAt < 1.2f) return false;
            Player monster = under.collider.GetComponentInParent<Player>();
            if (monster == null || !monster.ai || monster.data == null || monster.data.dead || monster.data.fallTime > 0f)
                return false;
            Bodypart mhip = monster.refs.ragdoll != null ? monster.refs.ragdoll.GetBodypart(BodypartType.Hip) : null;
            if (mhip == null || mhip.rig == null) return false;

            ScoreAir();
            grindMonster = monster;
            mgHip = mhip;
            mgTop = under.point.y - mhip.rig.position.y;
            Vector3 off = Hip().position - mhip.rig.position;
            off.y = 0f;
            mgOffset = Vector3.ClampMagnitude(off, 0.35f);
            monsterGrinding = true;
            airborne = false;
            monsterGrindTime = 0f;
            Play(SkateSounds.Land, 0.8f);
            Play(SkateSounds.Hit, 0.4f);
            SkateHUD.Popup("MONSTER GRIND!", new Color(1f, 0.5f, 0.9f), 1.6f, small: true);
            SkateActivity.Local(SkateAct.MonsterGrind, combo.Count, "Monster Grind");
            combo.KeepAlive();
            return true;
        }

        private void MonsterGrindFixed(Rigidbody hip, Vector3 v, float comp, float dt)
        {
            // Ends without a pop when the monster is gone, dead or falling, or the rider is over
            // 1.6 m from their spot.
            if (grindMonster == null || mgHip == null || mgHip.rig == null
                || grindMonster.data.dead || grindMonster.data.fallTime > 0f)
            {
                EndMonsterGrind(false);
                return;
            }
            Vector3 mpos = mgHip.rig.position;
            Vector3 mvel = mgHip.rig.linearVelocity;
            Vector3 err = mpos + mgOffset + Vector3.up * (mgTop + standHipHeight) - hip.position;
            if (err.magnitude > 1.6f)
            {
                EndMonsterGrind(false);
                return;
            }
            // Ride along on top of it.
            Vector3 want = mvel + err * 8f;
            // Velocity follows the monster's hip plus a spring toward the spot on its back.
            AddToAllRigs((want - v) * 15f + v * comp);
            // Ground flags keep the game and the air checks from treating the rider as falling.
            player.data.isGrounded = true;
            player.data.sinceGrounded = 0f;
            player.data.movementVector = Vector3.zero;
            monsterGrindTime += dt;
            combo.KeepAlive();
            if (pendingOllie)
            {
                pendingOllie = false;
                EndMonsterGrind(true);
                return;
            }
            // A ride lasts at most 6 s, then pops off.
            if (monsterGrindTime > 6f)
                EndMonsterGrind(true);
        }

        private void EndMonsterGrind(bool pop)
        {
            // Scores after 0.2 s at 220 plus 320 per second, then leaves with 60% of the monster's
            // flat velocity plus 4.5 m/s along heading, popping or falling off.
            if (!monsterGrinding) return;
            monsterGrinding = false;
            Vector3 mvel = mgHip != null && mgHip.rig != null ? mgHip.rig.linearVelocity : Vector3.zero;
            mvel.y = 0f;
            if (monsterGrindTime > 0.2f)
            {
                combo.Add("Monster Grind", 220f + monsterGrindTime * 320f);
                SkateActivity.Local(SkateAct.MonsterGrind, combo.Count, "Monster Grind",
                    Mathf.Clamp(1f + monsterGrindTime * 0.3f, 1f, 2.5f));
                Progress.AddStat("monster_grinds", 1, false);
                Progress.MaxStat("mgrind_ms", (long)(monsterGrindTime * 1000f));
            }
            sinceGrind = 0f;
            monsterGrindEndedAt = Time.time;
            Vector3 vel = mvel * 0.6f + YawDir(heading) * 4.5f;
            speed = vel.magnitude;
            if (pop)
            {
                SetAllVelocities(rv => new Vector3(vel.x, SkatePlugin.OllieMin.Value, vel.z));
                player.data.sinceJump = 0f;
                TakeOff(ollie: true);
                Play(SkateSounds.Pop, 0.9f);
            }
            else
            {
                TakeOff(ollie: false);
            }
            airVel = vel;
            grindMonster = null;
            mgHip = null;
            combo.KeepAlive();
        }

        // ------------------------------------------------------------------
        // rocket
        // ------------------------------------------------------------------
        public bool HasRocket => BoardUpgrades.Has(BoardUpgrades.Rocket);
        public bool RocketOn => rocketOn;
        public int RocketFuel => BoardUpgrades.LocalFuel;
        /// <summary>
        /// 1.6 times normal top speed but at least 30: a normal top of 15 gives 30, one of 25 gives
        /// 40.
        /// </summary>
        private float RocketTop => Mathf.Max(SkatePlugin.MaxSpeed.Value * BoardUpgrades.MaxSpeedMul * 1.6f, 30f);
        private float NormalTop => SkatePlugin.MaxSpeed.Value * BoardUpgrades.MaxSpeedMul;

        private void TickRocket(float dt, bool canInput)
        {
            // Burns while the key is held and no blocking mode is on. With no fuel it refuses and
            // shows a popup at most every 1.5 s; fuel burns unless the dev infinite fuel option is
            // on.
            bool want = canInput && HasRocket && UnityEngine.Input.GetKey(SkatePlugin.RocketKey.Value)
                && !bailed && !grinding && !wallriding && !monsterGrinding && !hippie && !skitching;
            if (want && RocketFuel <= 0)
            {
                want = false;
                if (UnityEngine.Input.GetKeyDown(SkatePlugin.RocketKey.Value) && Time.time - rocketPopup > 1.5f)
                {
                    rocketPopup = Time.time;
                    SkateHUD.Popup(Lang.T("ТОПЛИВО КОНЧИЛОСЬ - КУПИ КАНИСТРУ", "OUT OF FUEL - BUY A CANISTER"),
                        new Color(1f, 0.6f, 0.3f), 1.8f, small: true);
                    Play(SkateSounds.Pop, 0.4f);
                }
            }
            if (want != rocketOn) SetRocket(want);
            if (!rocketOn) return;

            rocketTime += dt;
            if (!SkatePlugin.DevTools.Value || !SkatePlugin.DevInfiniteFuel.Value)
                BoardUpgrades.BurnLocal(FuelPerSecond * dt);
            combo.KeepAlive();
            rocketVideoTick -= dt;
            if (rocketVideoTick <= 0f)
            {
                rocketVideoTick = 0.5f;
                SkateActivity.Local(SkateAct.RocketRide, combo.Count, "Rocket Ride",
                    Mathf.Clamp(1f + speed * 0.04f, 1f, 2.5f));
            }
        }

        private void SetRocket(bool on)
        {
            // Sends the change to other clients when the player has a view, and plays a whoosh on
            // start. On stop it scores rides over 0.5 s at 150 plus 150 per second, unless bailed
            // or no longer riding.
            if (on == rocketOn) return;
            rocketOn = on;
            if (player != null && player.refs.view != null)
                NetSync.SendRocket(player, on);
            if (on)
            {
                rocketTime = 0f;
                rocketVideoTick = 0f;
                Play(SkateSounds.Whoosh, 0.9f);
                return;
            }
            if (rocketTime > 0.5f && !bailed && Riding)
            {
                combo.Add("Rocket Ride", 150f + rocketTime * 150f);
                Progress.MaxStat("rocket_ms", (long)(rocketTime * 1000f));
            }
            rocketTime = 0f;
        }

        private void RocketFixed(float dt)
        {
            // In the air it adds 9.8 m/s per second along flat travel up to RocketTop; on the
            // ground it adds RocketAccel to speed.
            if (!rocketOn) return;
            if (airborne)
            {
                Vector3 h = new Vector3(airVel.x, 0f, airVel.z);
                Vector3 dir = h.sqrMagnitude > 1f ? h.normalized : YawDir(heading);
                h = Vector3.ClampMagnitude(h + dir * (9.8f * dt), RocketTop);
                airVel = new Vector3(h.x, airVel.y, h.z);
                if (h.magnitude < RocketTop - 0.1f)
                    AddToAllRigs(dir * 9.8f);
            }
            else
            {
                speed = Mathf.Min(speed + RocketAccel * dt, RocketTop);
            }
        }

        // Steering gets heavier above the normal top speed.
        private float RocketTurnMul(float normalTop)
        {
            if (speed <= normalTop) return 1f;
            // Above normal top, steering falls toward 20% at rocket top: halfway gives 0.6.
            return Mathf.Lerp(1f, 0.2f, (speed - normalTop) / Mathf.Max(1f, RocketTop - normalTop));
        }

        private float CapSpeed(float s, float normalTop, float dt)
        {
            // With the rocket, speed is clamped to rocket top; without it, speed above normal top
            // eases off at 4 m/s², and it never goes negative.
            if (rocketOn) return Mathf.Clamp(s, 0f, RocketTop);
            if (s > normalTop) return Mathf.MoveTowards(s, normalTop, 4f * dt);
            return Mathf.Max(0f, s);
        }

        // A crash with the rocket lit may cost the rocket.
        private void MaybeBlowUpRocket()
        {
            // When allowed, half of crashes with the rocket lit remove the rocket part and empty
            // the fuel, with an explosion at the board.
            if (!SkatePlugin.RocketCanExplode.Value || !HasRocket || Random.value > 0.5f) return;
            ItemInstanceData data = BoardWear.LocalData();
            if (data == null) return;
            BoardUpgrades.Set(data, BoardUpgrades.Of(data) & ~BoardUpgrades.Rocket);
            BoardUpgrades.SetFuel(data, 0);
            Vector3 pos = board != null ? board.model.position : Hip().position;
            SkateHUD.Popup(Lang.T("РАКЕТА ВЗОРВАЛАСЬ!", "THE ROCKET BLEW UP!"), new Color(1f, 0.45f, 0.1f), 3f, small: false);
            Boom.Explode(pos, 1.2f);
        }

        private bool RocketCrash(float crashSpeed)
        {
            // A rocket crash is any crash with the rocket lit, or one on a rocket board above 102%
            // of normal top speed.
            return rocketOn || (HasRocket && crashSpeed > NormalTop * 1.02f);
        }

        // ------------------------------------------------------------------
        // salto
        // ------------------------------------------------------------------
        public bool Salto => salto != 0;
        public string SaltoLabel => salto > 0 ? "FRONTFLIP" : "BACKFLIP";
        /// <summary>
        /// Rotation a landing may fall short by: backflips 0.22, frontflips 0.12, plus 0.25, 0.12
        /// or 0 by difficulty. A single frontflip on Normal must reach 0.76 turns.
        /// </summary>
        private float SaltoLandSlack => (salto < 0 ? 0.22f : 0.12f) + ByDifficulty(0.25f, 0.12f, 0f);
        /// <summary>
        /// Backflips spin 30% faster.
        /// </summary>
        private float SaltoRate => SkatePlugin.SaltoSpeed.Value * (salto < 0 ? 1.3f : 1f);

        public static string SaltoName(int dir, int count)
        {
            return (count == 2 ? "Double " : count >= 3 ? "Triple " : "") + (dir > 0 ? "Frontflip" : "Backflip");
        }

        private static float SaltoPoints(int dir, int count)
        {
            // A double scores 2.4 times and a triple 4 times: a double frontflip is 1560.
            return (dir > 0 ? 650f : 600f) * (count == 2 ? 2.4f : count >= 3 ? 4f : 1f);
        }

        private void StartSalto(int dir)
        {
            // The same direction before the turns finish adds a rotation, up to 3. The first salto
            // of the air pops upward unless the rider is already falling faster than 3 m/s.
            if (salto != 0)
            {
                // Same direction again mid-salto: one more rotation.
                if (dir == salto && saltoCount < 3 && saltoProgress < saltoCount)
                {
                    saltoCount++;
                    Play(SkateSounds.Whoosh, 0.7f);
                    SkateActivity.Local(SkateAct.Flip, combo.Count, SaltoName(salto, saltoCount));
                    NetSync.SendSalto(player, salto, saltoCount, SaltoRate);
                }
                return;
            }
            salto = dir;
            lastSaltoDir = dir;
            saltoCount = 1;
            saltoProgress = 0f;
            if (!saltoPopped)
            {
                saltoPopped = true;
                float pop = SaltoPop + (dir < 0 ? 0.8f : 0f);
                SetAllVelocities(rv => new Vector3(rv.x, rv.y > -3f ? rv.y + pop : rv.y, rv.z));
            }
            Play(SkateSounds.Whoosh, 0.8f);
            SkateActivity.Local(SkateAct.Flip, combo.Count, SaltoName(salto, 1));
            NetSync.SendSalto(player, salto, saltoCount, SaltoRate);
        }

        private void TickSalto(float dt)
        {
            if (salto == 0) return;
            // Progress in turns: SaltoSpeed 360 is one turn per second.
            saltoProgress += dt * SaltoRate / 360f;
            if (saltoProgress >= saltoCount)
                FinishSalto();
            combo.KeepAlive();
        }

        private void FinishSalto()
        {
            if (salto == 0) return;
            saltosThisAir.Add(new KeyValuePair<int, int>(salto, saltoCount));
            salto = 0;
            saltoCount = 0;
            saltoProgress = 0f;
        }

        private void ClearSalto()
        {
            saltoPopped = false;
            salto = 0;
            saltoCount = 0;
            saltoProgress = 0f;
            saltosThisAir.Clear();
        }

        private bool SaltoUnfinished => salto != 0 && saltoProgress < saltoCount - SaltoLandSlack;

        private Quaternion SaltoRotation()
        {
            // Rotation about the body's side axis (the stance facing crossed with up), by progress
            // times 360 degrees, signed by direction.
            if (salto == 0) return Quaternion.identity;
            Vector3 fwd = YawDir(bodyYaw + StanceOffset);
            Vector3 axis = Vector3.Cross(Vector3.up, fwd).normalized;
            return Quaternion.AngleAxis(salto * saltoProgress * 360f, axis);
        }

        private void SaltoFixed()
        {
            // Hands the spin rate and the target rotation to SaltoAssist, which turns the ragdoll.
            if (salto == 0) return;
            Vector3 fwd = YawDir(bodyYaw + StanceOffset);
            Vector3 axis = Vector3.Cross(Vector3.up, fwd).normalized;
            SaltoAssist.Spin(player.refs.ragdoll, axis, salto * SaltoRate, SaltoRotation());
        }

        private void ScoreSaltos()
        {
            // A salto still running counts as finished here; Land has already bailed on a short
            // one.
            if (salto != 0) FinishSalto();
            foreach (KeyValuePair<int, int> s in saltosThisAir)
                combo.Add(SaltoName(s.Key, s.Value), SaltoPoints(s.Key, s.Value));
            if (saltosThisAir.Count > 0)
            {
                int total = 0;
                foreach (KeyValuePair<int, int> s in saltosThisAir)
                    total += s.Value;
                Progress.AddStat("saltos", total, false);
            }
            saltosThisAir.Clear();
        }

        // ------------------------------------------------------------------
        // skitch: hold onto somebody and get towed; a train is holding onto
        // a rider right in front of you
        // ------------------------------------------------------------------
        public bool Skitching => skitching;
        public bool Training => skitching && train;
        public float SkitchTime => skitching ? skitchTime : 0f;
        public bool SkitchingMonster => skitching && skitchTarget != null && skitchTarget.ai;
        public string SkitchName => SkitchTrickName(SkitchingMonster, Training);

        private static string SkitchTrickName(bool monster, bool isTrain)
        {
            if (!isTrain)
                return monster ? "Monster Skitch" : "Skitch";
            return monster ? "Monster Train" : "Skate Train";
        }

        private void TickSkitch(float dt, bool canInput)
        {
            // Starts a tow on a key press when no blocking mode is on, with the train key checked
            // first. It ends the tow when the key is let go, a blocking mode starts, or the target
            // is gone or dead.
            skitchBlend = Mathf.MoveTowards(skitchBlend, skitching ? 1f : 0f, dt * 8f);
            trainBlend = Mathf.MoveTowards(trainBlend, Training ? 1f : 0f, dt * 6f);
            bool free = canInput && !grinding && !wallriding && !monsterGrinding && !bailed;
            if (!skitching)
            {
                if (!free) return;
                if (UnityEngine.Input.GetKeyDown(SkatePlugin.TrainKey.Value))
                {
                    TryStartSkitch(true);
                    return;
                }
                if (UnityEngine.Input.GetKeyDown(SkatePlugin.SkitchKey.Value))
                    TryStartSkitch(false);
                return;
            }
            if (!(free && UnityEngine.Input.GetKey(train ? SkatePlugin.TrainKey.Value : SkatePlugin.SkitchKey.Value))
                || skitchTarget == null || skitchHip == null || skitchTarget.data.dead)
                EndSkitch(true);
        }

        private static Vector3 FlatVel(Bodypart bp)
        {
            if (bp == null || bp.rig == null) return Vector3.zero;
            Vector3 v = bp.rig.linearVelocity;
            v.y = 0f;
            return v;
        }

        private void TryStartSkitch(bool wantTrain)
        {
            // Searches bots and players for the nearest within 3 m for a skitch, and the nearest
            // non-AI rider within 2.2 m flat, ahead within about 41 degrees (dot 0.75) and within
            // 1 m of height, for a train.
            Vector3 me = Hip().position;
            Vector3 ahead = YawDir(heading);
            Player best = null;
            Player trainBest = null;
            Bodypart bestHip = null;
            Bodypart trainHip = null;
            float bestD = SkitchReach;
            float trainD = TrainReach;

            void Consider(Player p)
            {
                if (p == null || p == player || p.data == null || p.data.dead || p.refs.ragdoll == null) return;
                Bodypart hip = p.refs.ragdoll.GetBodypart(BodypartType.Hip);
                if (hip == null || hip.rig == null) return;
                float dist = Vector3.Distance(hip.rig.position, me);
                if (dist < bestD)
                {
                    bestD = dist;
                    best = p;
                    bestHip = hip;
                }
                if (p.ai) return;
                // A train needs a rider right in front of you, at your height.
                Vector3 to = hip.rig.position - me;
                to.y = 0f;
                float flatDist = to.magnitude;
                if (flatDist > 0.3f && flatDist < trainD && Vector3.Dot(to / flatDist, ahead) > 0.75f
                    && Mathf.Abs(hip.rig.position.y - me.y) < 1f)
                {
                    trainD = flatDist;
                    trainBest = p;
                    trainHip = hip;
                }
            }

            foreach (Bot b in Monsters.Bots)
            {
                if (b != null) Consider(Monsters.PlayerOf(b));
            }
            PlayerHandler handler = PlayerHandler.instance;
            if (handler != null && handler.players != null)
            {
                foreach (Player p in handler.players)
                    Consider(p);
            }

            if (wantTrain)
            {
                best = trainBest;
                bestHip = trainHip;
                bestD = trainD;
            }
            if (best == null)
            {
                // On a missed grab a popup shows at most every 2 s; a missed skitch in the air
                // stays silent.
                if ((wantTrain || !airborne) && Time.time - skitchMissPopup > 2f)
                {
                    skitchMissPopup = Time.time;
                    SkateHUD.Popup(wantTrain
                            ? Lang.T("ПРЯМО ПЕРЕД ТОБОЙ НИКОГО", "NOBODY RIGHT IN FRONT OF YOU")
                            : Lang.T("РЯДОМ НЕКОГО СХВАТИТЬ", "NOBODY CLOSE ENOUGH TO GRAB"),
                        new Color(1f, 0.8f, 0.5f), 1.4f, small: true);
                }
                return;
            }

            skitching = true;
            train = wantTrain;
            skitchTarget = best;
            skitchHip = bestHip;
            skitchTime = 0f;
            skitchLen = wantTrain ? TrainGap : Mathf.Clamp(bestD, 0.9f, 1.6f);
            if (manual) EndManual();
            if (sliding) EndSlide();
            Vector3 side = YawDir(bodyYaw + StanceOffset + 90f);
            // The hand is on the target's side, judged against the body's facing.
            skitchHand = Vector3.Dot(bestHip.rig.position - me, side) > 0f ? BodypartType.Hand_R : BodypartType.Hand_L;
            Play(SkateSounds.Whoosh, 0.5f);
            string name = SkitchTrickName(best.ai, wantTrain);
            SkateHUD.Popup(name.ToUpperInvariant() + "!", new Color(0.6f, 0.9f, 1f), 1.4f, small: true);
            SkateActivity.Local(wantTrain ? SkateAct.Train : SkateAct.Skitch, combo.Count, name,
                (best.ai ? 1.8f : 1f) * TrainChainBonus(best, wantTrain));
            if (best.refs.view != null)
                NetSync.SendSkitch(player, best.refs.view.ViewID, skitchHand == BodypartType.Hand_R, wantTrain);
        }

        // A longer train counts for more.
        private static float TrainChainBonus(Player front, bool isTrain)
        {
            // 1.5 when the rider in front is holding on to someone, 1.2 when they're riding,
            // otherwise 1; AI targets always give 1.
            if (!isTrain || front == null || front.ai) return 1f;
            RemoteBoard remote = front.GetComponent<RemoteBoard>();
            if (remote != null && remote.Holding) return 1.5f;
            if (NetSync.GetState(front) != NetSync.StateRiding) return 1f;
            return 1.2f;
        }

        private void SkitchFixed(float dt)
        {
            // Pulls toward the target's flat velocity plus 6 per metre off the rope length: 2 m
            // away on a 1 m rope adds 6 m/s. Capped at 1.5 times max speed, and lost past 10 m.
            if (!skitching || skitchHip == null || skitchHip.rig == null) return;
            Vector3 to = skitchHip.rig.position - Hip().position;
            to.y = 0f;
            float dist = to.magnitude;
            if (dist > 10f)
            {
                EndSkitch(false);
                SkateHUD.Popup(Lang.T("СОРВАЛСЯ", "LOST YOUR GRIP"), new Color(1f, 0.6f, 0.5f), 1.4f, small: true);
                return;
            }
            combo.KeepAlive();
            if (dist < 0.05f) return;

            // Follow the target, pulled to the rope length.
            Vector3 dir = to / dist;
            Vector3 want = FlatVel(skitchHip) + dir * ((dist - skitchLen) * 6f);
            want = Vector3.ClampMagnitude(want, SkatePlugin.MaxSpeed.Value * 1.5f);
            Rigidbody hip = Hip();
            Vector3 flat = new Vector3(hip.linearVelocity.x, 0f, hip.linearVelocity.z);
            AddToAllRigs((want - flat) * 8f);
            if (airborne)
                airVel = new Vector3(want.x, airVel.y, want.z);
            else if (want.sqrMagnitude > 0.04f)
            {
                heading = Yaw(want);
                speed = want.magnitude;
            }
            else
            {
                speed = Mathf.MoveTowards(speed, 0f, 4f * dt);
                if (train && dist > 0.3f)
                    heading = Yaw(dir);
            }
            // Tow time only counts while moving over 2 m/s or in the air.
            if (want.magnitude > 2f || airborne)
                skitchTime += dt;
        }

        private void EndSkitch(bool letGo)
        {
            // Scores after 0.5 s; letting go on purpose gives 8% more speed, capped at MaxSpeed.
            if (!skitching) return;
            bool monster = skitchTarget != null && skitchTarget.ai;
            if (skitchTime > 0.5f)
            {
                string name = SkitchTrickName(monster, train);
                if (train)
                {
                    combo.Add(name, (monster ? 180f : 140f) + skitchTime * (monster ? 260f : 200f));
                    float mult = (monster ? 1.8f : 1f) * TrainChainBonus(skitchTarget, true)
                        * Mathf.Clamp(1f + skitchTime * 0.15f + speed * 0.03f, 1f, 2f);
                    SkateActivity.Local(SkateAct.Train, combo.Count, name, mult);
                    Progress.AddStat("trains", 1, false);
                    Progress.MaxStat("train_ms", (long)(skitchTime * 1000f));
                }
                else
                {
                    combo.Add(name, (monster ? 150f : 100f) + skitchTime * (monster ? 220f : 150f));
                    float mult = (monster ? 1.8f : 1f) * Mathf.Clamp(1f + skitchTime * 0.15f + speed * 0.03f, 1f, 2f);
                    SkateActivity.Local(SkateAct.Skitch, combo.Count, name, mult);
                    Progress.MaxStat("skitch_ms", (long)(skitchTime * 1000f));
                }
            }
            if (letGo)
                speed = Mathf.Min(speed * 1.08f, SkatePlugin.MaxSpeed.Value);
            StopSkitch();
        }

        private void StopSkitch()
        {
            // Tells the other clients the tow ended (id -1) only if one was running.
            if (skitching && player != null && player.refs.view != null)
                NetSync.SendSkitch(player, -1, false, false);
            skitching = false;
            train = false;
            skitchTarget = null;
            skitchHip = null;
            skitchTime = 0f;
        }

        // Hands while hooked onto somebody.
        private void SkitchPose()
        {
            if (skitchBlend <= 0.01f || skitchHip == null) return;
            if (train && skitchTarget != null)
            {
                GrabPose.ApplyTrainHold(player.refs.ragdoll, skitchTarget, YawDir(heading + 90f), skitchBlend);
                return;
            }
            GrabPose.ApplyReach(player.refs.ragdoll, skitchHand,
                skitchHip.transform.position + Vector3.up * 0.25f, skitchBlend);
        }

        // ------------------------------------------------------------------
        // tutorial
        // ------------------------------------------------------------------
        private void StartTutorialIfFirst()
        {
            // Restarts the tips from the first one when none is in progress; a finished tutorial
            // never restarts.
            if (SkatePlugin.TutorialDone.Value)
            {
                tutStep = -1;
                return;
            }
            if (tutStep < 0 || tutStep >= TipCount)
                tutStep = 0;
            tutTime = 0f;
        }

        private void StopTutorial()
        {
            TutorialTip = null;
        }

        private void TickTutorial(float dt)
        {
            // Each tip shows for 6.5 s; the timer restarts when a hidden tip returns. After the
            // last tip the tutorial is marked done.
            if (tutStep < 0 || bailed)
            {
                TutorialTip = null;
                return;
            }
            // Came back after a break: show the tip from the start.
            if (TutorialTip == null && tutTime > 0f)
                tutTime = 0f;
            tutTime += dt;
            if (tutTime > TipTime)
            {
                tutStep++;
                tutTime = 0f;
            }
            if (tutStep >= TipCount)
            {
                SkatePlugin.TutorialDone.Value = true;
                tutStep = -1;
                TutorialTip = null;
                return;
            }
            TutorialTip = Tip(tutStep);
            // Fades in over 0.4 s and out over the last 0.4 s: at 0.2 s alpha is 0.5.
            TutorialAlpha = Mathf.Clamp01(Mathf.Min(tutTime / 0.4f, (TipTime - tutTime) / 0.4f));
        }

        private static string Tip(int i)
        {
            // Key names are read from the current bindings, so tips follow rebinding.
            string K(ConfigEntry<KeyCode> e) => e.Value.ToString();
            switch (i)
            {
                case 0:
                    return Lang.T("Ты на доске! W - толкаться, A / D - поворачивать, S - тормозить",
                        "You're on the board! W - push, A / D - turn, S - brake");
                case 1:
                    return Lang.T("Зажми ПРОБЕЛ и отпусти - олли. Чем дольше держишь, тем выше прыжок",
                        "Hold SPACE and let go - an ollie. The longer you hold, the higher you jump");
                case 2:
                    return Lang.F("В воздухе: {0} - флипы, SHIFT - грэб, A / D - вращение. Приземляйся ровно!",
                        "In the air: {0} - flips, SHIFT - grab, A / D - spin. Land straight!",
                        new object[]
                        {
                            K(SkatePlugin.KickflipKey) + " " + K(SkatePlugin.HeelflipKey) + " " + K(SkatePlugin.ShoveItKey)
                            + " " + K(SkatePlugin.TreFlipKey) + " " + K(SkatePlugin.ImpossibleKey)
                        });
                case 3:
                    return Lang.T("Запрыгни олли на перила - это гринд. CTRL на земле - мэнуал (езда на задних колёсах)",
                        "Ollie onto a rail - that's a grind. CTRL on the ground - a manual (riding on the back wheels)");
                case 4:
                    return Lang.T("Трюки подряд - это комбо. Комбо превращается в АУРУ: копи её до ранга AURA GOD",
                        "Tricks in a row make a combo. The combo turns into AURA: farm it up to AURA GOD");
                case 5:
                    return Lang.T("Снимай трюки на камеру - за них будут просмотры и комменты зрителей",
                        "Film your tricks - they get views and viewer comments");
                default:
                    return Lang.F("{0} - всё управление, {1} - настройки, {2} - слезть с доски. Удачи!",
                        "{0} - all the controls, {1} - settings, {2} - get off. Have fun!",
                        new object[] { K(SkatePlugin.HelpKey), K(SkatePlugin.MenuKey), K(SkatePlugin.ToggleKey) });
            }
        }

        // ------------------------------------------------------------------
        // wallriding: ride up a wall and back down
        // ------------------------------------------------------------------
        private static int WallMask
        {
            get
            {
                if (wallMask == -1)
                    wallMask = LayerMask.GetMask("Terrain", "Prop", "Default");
                return wallMask;
            }
        }

        // Something solid enough to stand against: not the ground, not a
        // player, and not something moving.
        private static bool IsWall(RaycastHit h)
        {
            // Near vertical (normal y within 0.35 of zero), not part of a player, and static or
            // kinematic.
            if (h.collider == null || Mathf.Abs(h.normal.y) > 0.35f) return false;
            if (h.collider.GetComponentInParent<Player>() != null) return false;
            Rigidbody rb = h.rigidbody;
            return rb == null || rb.isKinematic;
        }

        public bool Wallriding => wallriding;

        private bool TryStartWallride(Rigidbody hip, Vector3 v, float minSpeed = 3f)
        {
            // Needs wallrides on, no lockout, no grab, and at least minSpeed of flat travel.
            if (!SkatePlugin.WallridesEnabled.Value || wallTrickCooldown > 0f || airTime < 0.03f) return false;
            if (grab != Grab.None) return false;   // a grab is hands on, not a wall
            Vector3 h = new Vector3(airVel.x, 0f, airVel.z);
            if (h.magnitude < minSpeed) return false;
            Vector3 fwd = h.normalized;
            // Ray length is 1 m plus 4% of speed.
            float rayLen = 1f + h.magnitude * 0.04f;
            // Low rays first, then rays near hip height.
            foreach (float sink in new[] { 0.45f, 0.1f })
            {
                Vector3 origin = hip.position - Vector3.up * sink;
                // Side rays first, then ones closer to straight ahead.
                foreach (float deg in WallRayAngles)
                foreach (float side in new[] { 1f, -1f })
                {
                    Vector3 dir = Quaternion.AngleAxis(deg * side, Vector3.up) * fwd;
                    if (!Physics.Raycast(origin, dir, out RaycastHit hit, rayLen, WallMask,
                            QueryTriggerInteraction.Ignore) || !IsWall(hit)) continue;
                    Vector3 n = new Vector3(hit.normal.x, 0f, hit.normal.z).normalized;
                    float approach = Vector3.Dot(fwd, -n);
                    if (approach > 0.85f || approach < WallrideMinInto) continue;
                    StartWallride(n, hit.point, h.magnitude, v.y);
                    return true;
                }
            }
            return false;
        }

        private void StartWallride(Vector3 n, Vector3 point, float spd, float vy)
        {
            // A flip in progress counts as finished so ScoreAir scores it.
            if (flip != Flip.None) { flipProgress = flipCount; }
            ScoreAir();
            wallriding = true;
            airborne = false;
            wallNormal = n;
            wallPoint = point;
            wallTime = 0f;
            wallLost = 0f;
            // Upward speed is at least 2 plus 12% of speed: 10 m/s gives at least 3.2.
            wallVy = Mathf.Max(vy, 2f + spd * 0.12f);
            wallAlong = Vector3.ProjectOnPlane(new Vector3(airVel.x, 0f, airVel.z), n).normalized;
            // Speed along the wall is 95% of entry, at least 4 m/s.
            speed = Mathf.Max(spd * 0.95f, 4f);
            heading = Yaw(wallAlong);
            Play(SkateSounds.Land, 0.6f);
            combo.KeepAlive();
        }

        private void WallFixed(Rigidbody hip, Vector3 v, float comp, float dt)
        {
            Player.PlayerData d = player.data;
            wallTime += dt;
            combo.KeepAlive();
            d.movementVector = Vector3.zero;

            if (pendingOllie)
            { pendingOllie = false; EndWallride(pop: true, hip: hip); return; }

            // Re-find the wall from the rider's own side every frame, low
            // first, then higher.
            bool still = false;
            // Looks for the wall from the rider's side each step, low then higher; a found wall
            // updates the point, blends the normal 30% and keeps the run direction flat along it.
            if (Physics.Raycast(hip.position - Vector3.up * 0.45f, -wallNormal, out RaycastHit h, 1.4f,
                    WallMask, QueryTriggerInteraction.Ignore) && IsWall(h))
                still = true;
            else if (Physics.Raycast(hip.position - Vector3.up * 0.1f, -wallNormal, out h, 1.4f,
                    WallMask, QueryTriggerInteraction.Ignore) && IsWall(h))
                still = true;
            wallLost = still ? 0f : wallLost + dt;
            if (still)
            {
                wallPoint = h.point;
                wallNormal = Vector3.Lerp(wallNormal,
                    new Vector3(h.normal.x, 0f, h.normal.z).normalized, 0.3f).normalized;
                wallAlong = Vector3.ProjectOnPlane(wallAlong, wallNormal).normalized;
            }

            player.refs.ragdoll.GroundRaycast(false, false, false);
            // Landing on the ground ends the ride only while moving down the wall.
            bool landed = d.isGrounded && wallVy <= 0f;
            if (wallLost > 0.15f || wallTime > WallrideMaxTime || landed || speed < 1.5f)
            { EndWallride(pop: false, hip: hip); return; }

            // Light gravity on the wall, heavier toward the end of the ride.
            float t = Mathf.InverseLerp(1.56f, WallrideMaxTime, wallTime);
            // The gravity share climbs from 0.14 to 0.35 between 1.56 s and the 2.6 s limit; falls
            // are capped at 3.5 m/s.
            wallVy -= DevTools.AirGravity * Mathf.Lerp(WallGravity, 0.35f, t) * dt;
            wallVy = Mathf.Max(wallVy, -3.5f);

            // Keep the board held at its own height: sticking to the wall,
            // moving along it, and nothing else.
            speed = Mathf.MoveTowards(speed, 0f, 0.6f * dt);
            // Distance from the wall to the feet; a spring holds it at wheel drop plus 0.05 m, up
            // to 5 m/s.
            float gap = Vector3.Dot(FeetPos(player.refs.ragdoll, hip.position) - wallPoint,
                wallNormal);
            float target = BoardVisual.WheelDrop * SkatePlugin.RideBoardScale.Value + 0.05f;
            Vector3 stick = Vector3.ClampMagnitude(wallNormal * ((target - gap) * 9f), 5f);
            Vector3 want = wallAlong * speed + Vector3.up * wallVy + stick;
            Vector3 force = (want - v) * 12f + want * comp;
            AddToAllRigs(Vector3.ClampMagnitude(force, 300f));
        }

        // pop: just ollied off it; false: it ran out, so fall and let go.
        private void EndWallride(bool pop, Rigidbody hip)
        {
            if (!wallriding) return;
            wallriding = false;
            // The lockout keeps TryStartWallride from grabbing the same wall straight away.
            wallTrickCooldown = 0.6f;
            if (wallTime > 0.2f)
            {
                combo.Add("Wallride", 100f + wallTime * 220f);
                Progress.MaxStat("wall_ms", (long)(wallTime * 1000f));
                SkateActivity.Local(SkateAct.Wallride, combo.Count, "Wallride",
                    Mathf.Clamp(1f + wallTime * 0.5f, 1f, 1.8f));
            }
            heading = Yaw(wallAlong);
            if (pop)
            {
                // A pop leaves along the wall and 3.5 m/s away from it at ollie height.
                Vector3 vel = wallAlong * speed + wallNormal * 3.5f;
                SetAllVelocities(rv => new Vector3(vel.x, SkatePlugin.OllieMin.Value, vel.z));
                player.data.sinceJump = 0f;
                TakeOff(ollie: true);
                airVel = vel;
                Play(SkateSounds.Pop, 0.9f);
            }
            else
            {
                TakeOff(ollie: false);
                airVel = wallAlong * speed + wallNormal * 1f;
            }
            combo.KeepAlive();
        }

        // Run at a wall in the air and hold crouch (Ctrl) to pop off it
        // spinning to the opposite way.
        private bool TryWallplant(Rigidbody hip)
        {
            // Needs crouch held in the air, no grab, 0.08 s of air, and a wall within 1.15 m that
            // faces the travel within 60 degrees (dot 0.5).
            if (wallTrickCooldown > 0f || !rawCrouch || grab != Grab.None || airTime < 0.08f
                || GettingUp) return false;
            Vector3 h = new Vector3(airVel.x, 0f, airVel.z);
            Vector3 fwd = h.sqrMagnitude > 1f ? h.normalized : YawDir(heading);
            if (!Physics.Raycast(hip.position - Vector3.up * 0.3f, fwd, out RaycastHit hit, 1.15f, WallMask,
                    QueryTriggerInteraction.Ignore) || !IsWall(hit)) return false;
            Vector3 n = new Vector3(hit.normal.x, 0f, hit.normal.z).normalized;
            if (Vector3.Dot(n, -fwd) < 0.5f) return false;

            wallTrickCooldown = 0.7f;
            // Bounces back at 60% of speed, at least 3, plus 6.5 up. The body turns 180 and
            // spinAccum is reset, so the turn isn't scored as a spin.
            float sp = Mathf.Max(3f, h.magnitude * 0.6f);
            airVel = n * sp;
            SetAllVelocities(rv => new Vector3(airVel.x, Mathf.Max(rv.y, 0f) + 6.5f, airVel.z));
            heading = Yaw(n);
            bodyYaw += 180f;
            spinAccum = 0f;
            lastAirVy = 0f;
            combo.Add("Wallplant", 120f);
            SkateActivity.Local(SkateAct.Wallplant, combo.Count, "Wallplant", 1f);
            Play(SkateSounds.Pop, 1f);
            pushDip = 0.2f;
            return true;
        }

        // ------------------------------------------------------------------
        // drop-ins: landing back on the ground still falling hurts
        // ------------------------------------------------------------------

        // How hard you can land before feeling it.
        private float LandingLimit =>
            SkatePlugin.MaxLandingSpeed.Value * ((dropIn && rawCrouch) ? 1.8f : 1f)
            * (1f - 0.25f * WearWeakness) * ByDifficulty(1.5f, 1.25f, 1f);

        /// <summary>
        /// Records the hip height at the edge for ScoreDropIn.
        /// </summary>
        private void StartDrop()
        {
            dropIn = true;
            dropStartY = Hip().position.y;
        }

        // A drop-in is dropping off somewhere high and rolling away clean.
        private bool ScoreDropIn()
        {
            if (!dropIn) return false;
            dropIn = false;
            float h = dropStartY - Hip().position.y;
            // Under 0.8 m isn't a drop-in; 2 m scores 140, and over 3 m scores as a Big Drop In.
            if (h < 0.8f) return false;
            combo.Add(h > 3f ? "Big Drop In" : "Drop In", 60f + h * 40f);
            SkateActivity.Local(SkateAct.DropIn, combo.Count,
                h > 3f ? "Big Drop In" : "Drop In",
                Mathf.Clamp(1f + (h - 0.8f) * 0.12f, 1f, 2f));
            return true;
        }

        // ------------------------------------------------------------------
        // throwing the board
        // ------------------------------------------------------------------
        private void ThrowBoard()
        {
            // Only when off the board, not already thrown, owning it, alive and upright.
            if (Riding || thrown || !Owns || player.data.dead || player.Ragdoll()) return;
            if (SkateItem.HoldingBoard(player))
                player.data.selectedItemSlot = -1;   // put the item away

            EnsureBoard();
            board.StopFling();
            board.gameObject.SetActive(true);
            board.transform.localScale = Vector3.one;

            Vector3 look = player.data.lookDirection;
            Vector3 fwd = new Vector3(look.x, 0f, look.z);
            if (fwd.sqrMagnitude < 0.01f) fwd = YawDir(bodyYaw);
            fwd.Normalize();
            Vector3 v = Hip().linearVelocity;
            v.y = 0f;

            Vector3 start = Hip().position + fwd * 0.6f;
            board.transform.SetPositionAndRotation(start, Quaternion.LookRotation(fwd, Vector3.up));
            // Thrown forward at 4.5 m/s plus 35% of running speed and 1 m/s up; rotation is frozen
            // so it rolls upright.
            Vector3 toss = fwd * (4.5f + v.magnitude * 0.35f) + Vector3.up * 1f;
            board.Fling(toss, 0f, slippery: true);
            if (board.FlyRig != null) board.FlyRig.constraints = RigidbodyConstraints.FreezeRotation;
            rollDir = fwd;
            rollSpeed = new Vector3(toss.x, 0f, toss.z).magnitude;
            rollBlocked = 0f;
            thrown = true;
            thrownLanded = false;
            thrownTime = Time.time;

            NetSync.SendThrow(player, toss);
            Play(SkateSounds.Whoosh, 0.6f);
        }

        private void UpdateThrownBoard()
        {
            // Follows the thrown board each frame: it rolls after landing, stops when blocked, is
            // left as an item when it stops or goes too far, and is caught by running onto it.
            if (!thrown || board == null) return;
            Vector3 me = Hip().position;
            Vector3 bp = board.transform.position;
            Vector3 flat = new Vector3(bp.x - me.x, 0f, bp.z - me.z);

            // A board no longer flying or out of the world ends the throw.
            if (!board.Flying || board.OutOfWorld)
            {
                thrown = false;
                board.StopFling();
                return;
            }

            float t = Time.time - thrownTime;

            // Hit the ground: roll on along the throw, then give up.
            if (!thrownLanded && t > 0.15f
                && Physics.Raycast(bp + Vector3.up * 0.1f, Vector3.down, 0.35f, WallMask, QueryTriggerInteraction.Ignore))
                thrownLanded = true;
            if (thrownLanded && board.FlyRig != null)
            {
                Vector3 lv = board.FlyVelocity;
                lv.y = 0f;
                // Under 30% of its rolling speed for 0.25 s counts as blocked and stops it.
                if (rollSpeed > 1f && lv.magnitude < rollSpeed * 0.3f)
                    rollBlocked += Time.deltaTime;
                else
                    rollBlocked = 0f;
                if (rollBlocked > 0.25f)
                    rollSpeed = 0f;
                rollSpeed = Mathf.MoveTowards(rollSpeed, 0f, 1.2f * Time.deltaTime);
                // Keeps any downward fall but removes upward bounce.
                board.FlyRig.linearVelocity = rollDir * rollSpeed
                    + Vector3.up * Mathf.Min(board.FlyRig.linearVelocity.y, 0f);
            }
            bool stopped = thrownLanded && rollSpeed < 0.3f;
            stoppedFor = stopped ? stoppedFor + Time.deltaTime : 0f;
            // Left on the ground after 0.3 s stopped, more than 40 m away, or after 12 s.
            if (stoppedFor > 0.3f || flat.magnitude > 40f || t > 12f)
            {
                LeaveThrownBoard();
                return;
            }
            // Caught when still rolling, within 1.1 m flat, near foot height, after 0.5 s.
            if (thrownLanded && t > 0.5f && !stopped && flat.magnitude < 1.1f
                && Mathf.Abs(bp.y - (me.y - standHipHeight)) < 1.2f)
            {
                CatchBoard();
            }
        }

        private void LeaveThrownBoard()
        {
            // Drops the board as an item where it lies; only a successful drop hides the visual.
            thrown = false;
            stoppedFor = 0f;
            Transform m = board.model;
            Vector3 p = m.position + Vector3.up * 0.05f;
            Quaternion r = m.rotation;
            board.StopFling();
            if (SkateItem.DropBoard(player, p, r, Vector3.zero, Vector3.zero))
                board.gameObject.SetActive(false);
        }

        private void CatchBoard()
        {
            // Starts riding in the rider's own direction of travel, or the board's when the rider
            // is nearly still. Speed is at least 3, the larger of 115% of running speed and the
            // board's speed, capped at push top speed plus 1.5.
            Vector3 travel = board.FlyVelocity;
            Vector3 mine = Hip().linearVelocity;
            mine.y = 0f;
            travel.y = 0f;

            thrown = false;
            StartRiding();
            if (!Riding) return;

            Vector3 dir = mine.sqrMagnitude > 1f ? mine : travel;
            if (dir.sqrMagnitude > 0.1f)
            {
                heading = Yaw(dir);
                bodyYaw = heading;
            }
            speed = Mathf.Clamp(Mathf.Max(Mathf.Max(mine.magnitude * 1.15f, travel.magnitude), 3f),
                0f, SkatePlugin.PushSpeed.Value + 1.5f);
            combo.Add("Board Throw", 80f);
            combo.KeepAlive();
            SkateActivity.Local(SkateAct.BoardThrow, combo.Count, "Board Throw");
            Play(SkateSounds.Land, 0.8f);
        }

        private void Wear(float amount)
        {
            // Wear that snaps the board while riding bails at once.
            BoardWear.Damage(amount);
            if (BoardWear.LocalBroken && Riding && !bailed)
                Bail(Lang.T("ДОСКА СЛОМАЛАСЬ!", "YOUR BOARD SNAPPED!"), trip: true);
        }

        private void WearSounds(float dt)
        {
            // Silent below 25% worn; squeaks and creaks come more often and louder as wear rises.
            float w = Worn;
            if (!SkatePlugin.WearEnabled.Value || w < 0.25f || bailed) return;
            float worse = Mathf.InverseLerp(0.25f, 1f, w);

            if (!airborne && !grinding && speed > 1.5f)
            {
                squeakTimer -= dt;
                if (squeakTimer <= 0f)
                {
                    // Squeak gap: at halfway worse and 6 m/s it's about 1.6 s, times a random 0.7
                    // to 1.3.
                    squeakTimer = Mathf.Lerp(2.6f, 0.55f, worse) * Random.Range(0.7f, 1.3f)
                                  / Mathf.Clamp(speed / 6f, 0.6f, 2f);
                    Play(SkateSounds.Squeak, Mathf.Lerp(0.15f, 0.45f, worse));
                }
            }
            creakTimer -= dt;
            if (creakTimer <= 0f)
            {
                creakTimer = Mathf.Lerp(9f, 2.5f, worse) * Random.Range(0.6f, 1.4f);
                if (!airborne)
                {
                    Play(SkateSounds.Creak, Mathf.Lerp(0.25f, 0.7f, worse));
                    if (w > 0.6f)
                        SkateActivity.Local(SkateAct.WornBoard, combo.Count, "", 1f + worse * 0.5f);
                }
            }
        }

        private void WearLanding()
        {
            // A landing faster than 60% of the limit wears 1.5 plus 0.5 per m/s over: limit 10
            // landing at 8 is 2 over, so 2.5 wear.
            float over = -lastAirVy - LandingLimit * 0.6f;
            if (over > 0f)
                Wear(1.5f + over * 0.5f);
            if (Worn > 0.4f && Random.value < Worn)
                Play(SkateSounds.Creak, 0.5f);
        }

        private Quaternion WearWobble()
        {
            // Shake is 0 while BoardWear.Local is 0.3 or more and grows to full at 0: up to 1.2
            // degrees of pitch and 2.5 of roll.
            float worn = Mathf.InverseLerp(0.3f, 0f, BoardWear.Local);
            if (worn <= 0f || !SkatePlugin.WearEnabled.Value) return Quaternion.identity;
            return Quaternion.Euler(Mathf.Sin(Time.time * 37f) * worn * 1.2f, 0f,
                Mathf.Sin(Time.time * 29f) * worn * 2.5f);
        }
    }
}
