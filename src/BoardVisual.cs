/*
 * Builds a skateboard from primitive meshes and manages its looks and its physics while loose.
 * Create makes a root with a "Model" child that holds the deck mesh, trucks, four wheels and a
 * hidden rocket; Place and PlaceOnBack move the root, with the child carrying extra tilt. When
 * isItem is set, Update polls the item data every half second for upgrade flags and the skin
 * owner, and reapplies materials only when the flags or skin version change. Fling folds the
 * child's offset into the root and adds a BoxCollider and Rigidbody, and StopFling removes them;
 * Flying reflects whether that Rigidbody exists.
 */
using UnityEngine;

namespace CWSkate
{
    internal class BoardVisual : MonoBehaviour
    {
        public const float WheelDrop = 0.069f;

        public Transform model;
        [SerializeField] private MeshRenderer deckRenderer;
        [SerializeField] private Renderer[] wheelRenderers;
        /// <summary>
        /// Deck slot 2 material chosen by ApplyUpgrades; ApplySkin reuses it so that a skin change
        /// keeps the maple or wood edge.
        /// </summary>
        private Material edge;

        private Rigidbody flyRig;
        private BoxCollider flyCol;
        private float flyTime;

        [SerializeField] private GameObject rocketModel;
        [SerializeField] private Transform rocketNozzle;
        private ParticleSystem flame, smoke;
        private Transform flameCore;

        public bool isItem;
        public bool pro;

        /// <summary>
        /// True from Fling until StopFling; while true, Place and PlaceOnBack leave the pose to
        /// physics.
        /// </summary>
        public bool Flying => flyRig != null;

        public static BoardVisual Create(string name)
        {
            var go = new GameObject(name);
            var bv = go.AddComponent<BoardVisual>();
            var model = new GameObject("Model").transform;
            model.SetParent(go.transform, false);
            bv.model = model;

            var deck = new GameObject("Deck");
            deck.transform.SetParent(model, false);
            deck.AddComponent<MeshFilter>().sharedMesh = SkateArt.DeckMesh();
            bv.deckRenderer = deck.AddComponent<MeshRenderer>();
            // Slot order matters: index 2 is the edge slot that ApplyUpgrades and ApplySkin
            // overwrite.
            bv.deckRenderer.sharedMaterials = new[]
            { SkateArt.Grip, SkateArt.Graphic, SkateArt.Wood };

            var wheels = new System.Collections.Generic.List<Renderer>();
            // Two trucks sit at z ±0.215 along the board. Each gets a baseplate, a hanger, an axle
            // cylinder turned 90° about z so it lies across the board, and wheels at x ±0.087,
            // giving four wheel renderers in all.
            foreach (float fz in new[] { 0.215f, -0.215f })
            {
                Part(model, PrimitiveType.Cube, new Vector3(0, -0.0125f, fz), new Vector3(0.070f, 0.012f, 0.085f), Quaternion.identity, SkateArt.Metal);
                Part(model, PrimitiveType.Cube, new Vector3(0, -0.03f, fz), new Vector3(0.150f, 0.022f, 0.035f), Quaternion.identity, SkateArt.Metal);
                Part(model, PrimitiveType.Cylinder, new Vector3(0, -0.042f, fz), new Vector3(0.008f, 0.10f, 0.008f), Quaternion.Euler(0, 0, 90), SkateArt.Metal);
                foreach (float fx in new[] { 0.087f, -0.087f })
                    wheels.Add(Part(model, PrimitiveType.Cylinder, new Vector3(fx, -0.042f, fz), new Vector3(0.054f, 0.016f, 0.054f), Quaternion.Euler(0, 0, 90), SkateArt.Wheel));
            }
            bv.wheelRenderers = wheels.ToArray();

            // ракета — отдельной моделью, по умолчанию скрыта
            var rocket = new GameObject("Rocket");
            rocket.transform.SetParent(model, false);
            // The rocket origin sits under the tail at z -0.39; BuildRocket is called with k = 1,
            // so its parts keep their listed sizes.
            rocket.transform.localPosition = new Vector3(0, -0.034f, -0.39f);
            bv.rocketNozzle = BuildRocket(rocket.transform, 1f);
            // The rocket stays hidden until ApplyUpgrades sees the Rocket flag.
            rocket.SetActive(false);
            bv.rocketModel = rocket;
            return bv;
        }

        // ракетка: корпус, нос, кольцо, сопло и три стабилизатора. Возвращает
        // точку среза сопла (туда ставим огонь)
        public static Transform BuildRocket(Transform parent, float k)
        {
            // ось ракеты = собственная «вперёд» доски
            var upC = Quaternion.Euler(90, 0, 0);
            // Every offset and size is multiplied by k, so the rocket scales uniformly. upC turns
            // a cylinder's long Y axis onto Z, along the board's forward.
            Part(parent, PrimitiveType.Cylinder, Vector3.zero, new Vector3(0.062f, 0.10f, 0.062f) * k, upC, SkateArt.RocketRed);
            Part(parent, PrimitiveType.Sphere, new Vector3(0, 0, 0.10f) * k, new Vector3(0.062f, 0.062f, 0.09f) * k,
                Quaternion.identity, SkateArt.RocketRed);
            Part(parent, PrimitiveType.Cylinder, new Vector3(0, 0, 0.035f) * k, new Vector3(0.064f, 0.008f, 0.064f) * k, upC, SkateArt.Wheel);
            Part(parent, PrimitiveType.Cylinder, new Vector3(0, 0, -0.115f) * k, new Vector3(0.05f, 0.022f, 0.05f) * k, upC, SkateArt.Metal);
            for (int i = 0; i < 3; i++)
            {
                // Three fins are 120° apart, starting at 90° about z, which rotates the radial
                // offset (0.042, 0, 0) onto +y, so the first fin points up; all fins sit 0.075k
                // back.
                var a = Quaternion.Euler(0, 0, 90 + i * 120);
                Part(parent, PrimitiveType.Cube,
                    a * new Vector3(0.042f, 0, 0) * k + new Vector3(0, 0, -0.075f) * k,
                    new Vector3(0.035f, 0.004f, 0.05f) * k, a, SkateArt.RocketRed);
            }
            var end = new GameObject("NozzleEnd").transform;
            end.SetParent(parent, false);
            end.localPosition = new Vector3(0, 0, -0.14f) * k;
            // Placed at the nozzle exit at -0.14k and turned 180° about Y, so the marker's forward
            // points out the back, where SetRocketFlame attaches its effects.
            end.localRotation = Quaternion.Euler(0, 180, 0);
            return end;
        }

        public void SetRocketFlame(bool on)
        {
            if (rocketNozzle == null) return;
            // The flame, smoke and core effects are created on the first call with on = true;
            // calls with on = false before that do nothing.
            if (on && flame == null) { flame = SkateFx.Flame(rocketNozzle); smoke = SkateFx.Smoke(rocketNozzle); flameCore = SkateFx.FlameCore(rocketNozzle); }
            if (flame == null) return;
            // Once the flame is recorded as off, further off calls return early and do not touch
            // emission again.
            if (!on && !flameOn) return;
            flameOn = on;
            // Low-performance mode cuts the flame rate from 220 to 90 per second and turns smoke
            // off.
            var fe = flame.emission; fe.rateOverTime = on ? (Perf.Low ? 90f : 220f) : 0f;
            var sm = smoke.emission; sm.rateOverTime = (on && !Perf.Low) ? 45f : 0f;
            if (flameCore != null)
            {
                if (flameCore.gameObject.activeSelf != on) flameCore.gameObject.SetActive(on);
                if (on)
                {
                    // The values are randomised on every call, so calling this each frame makes
                    // the core flicker. Its position is half its length (0.09 vs 0.18), so the
                    // base stays at the nozzle; for example, len = 1.2 gives a length of 0.216
                    // centred 0.108 out.
                    float len = Random.Range(0.8f, 1.3f), flick = Random.Range(0.85f, 1.1f);
                    flameCore.localScale = new Vector3(0.05f * flick, 0.05f * flick, 0.18f * len);
                    flameCore.localPosition = new Vector3(0, 0, 0.09f * len);
                }
            }
        }

        /// <summary>
        /// The -1 value forces the first ApplyUpgrades call to run, since flags never equal it.
        /// </summary>
        int upgrades = -1;
        bool flameOn = true;
        bool shadowsOn = true;

        // апгрейды доски по битам флагов: материал колёс, ракета и кромка деки
        public void ApplyUpgrades(int flags)
        {
            if (flags == upgrades) return;
            upgrades = flags;
            // SpeedWheels takes priority when both wheel flags are set.
            var wheelMat = (flags & BoardUpgrades.SpeedWheels) != 0 ? SkateArt.WheelSpeed :
                (flags & BoardUpgrades.SoftWheels) != 0 ? SkateArt.WheelSoft : SkateArt.Wheel;
            if (wheelRenderers != null)
                foreach (var w in wheelRenderers)
                    if (w != null) w.sharedMaterial = wheelMat;
            if (rocketModel != null) rocketModel.SetActive((flags & BoardUpgrades.Rocket) != 0);
            edge = (flags & BoardUpgrades.MapleDeck) != 0 ? SkateArt.Maple : SkateArt.Wood;
            if (deckRenderer != null)
            {
                var m = deckRenderer.sharedMaterials;
                // sharedMaterials returns an array copy, so the edited array has to be assigned
                // back; a deck with fewer than three slots is left alone.
                if (m.Length > 2) { m[2] = edge; deckRenderer.sharedMaterials = m; }
            }
        }

        /// <summary>
        /// Colliders are stripped from every part so that only the BoxCollider added by Fling takes
        /// part in physics.
        /// </summary>
        private static Renderer Part(Transform parent, PrimitiveType type, Vector3 pos, Vector3 scale, Quaternion rot, Material mat)
        {
            var go = GameObject.CreatePrimitive(type);
            var col = go.GetComponent<Collider>();
            if (col) DestroyImmediate(col);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            go.transform.localRotation = rot;
            go.transform.localScale = scale;
            var r = go.GetComponent<Renderer>();
            r.sharedMaterial = mat;
            return r;
        }

        /// <summary>
        /// -1 means no skin has been applied yet; Update relies on this to apply the default skin
        /// only once.
        /// </summary>
        int skinVersion = -1;

        public void ApplySkin(SkinSet skin)
        {
            // A SkinSet whose Version is unchanged is skipped, so changes to a skin show only when
            // its Version changes.
            if (skin == null || deckRenderer == null || skin.Version == skinVersion) return;
            skinVersion = skin.Version;
            // Missing grip or graphic materials fall back to the default art, and the edge keeps
            // the current upgrade material.
            deckRenderer.sharedMaterials = new[]
            {
                skin.Grip != null ? skin.Grip : SkateArt.Grip,
                skin.Graphic != null ? skin.Graphic : SkateArt.Graphic,
                edge != null ? edge : SkateArt.Wood
            };
        }

        // владелец скина хранится в данных предмета (IntEntry.i = actor)
        public static void SetSkinOwner(ItemInstanceData data, int actor)
        {
            // Non-positive actor numbers are ignored. The item holds a single IntEntry, which is
            // overwritten, so only the latest holder is remembered.
            if (data == null || actor <= 0) return;
            if (!data.TryGetEntry<IntEntry>(out var entry))
            {
                entry = new IntEntry();
                data.AddDataEntry(entry);
            }
            entry.i = actor;
        }

        private static int SkinOwner(ItemInstanceData data)
        {
            // Returns 0 when there is no data or no entry, which Update treats as no recorded
            // owner.
            if (data == null || !data.TryGetEntry<IntEntry>(out var e)) return 0;
            return e.i;
        }

        /// <summary>
        /// With no local player, or when the actor is the local one, the local skin is used.
        /// </summary>
        private static SkinSet SkinOfActor(int actor) =>
            Photon.Pun.PhotonNetwork.LocalPlayer == null || actor == Photon.Pun.PhotonNetwork.LocalPlayer.ActorNumber
                ? Skins.Local : Skins.ForActor(actor);

        // тени на слабом железе выключаем у всех дочерних рендереров, кроме эффектов CWSkate_
        private void UpdateShadows()
        {
            // Called every frame, but it walks the renderers only when Perf.Low changes. Because
            // shadowsOn starts true, the first pass happens only in low-performance mode.
            bool on = !Perf.Low;
            if (on == shadowsOn) return;
            shadowsOn = on;
            foreach (var r in GetComponentsInChildren<MeshRenderer>(true))
                if (!r.name.StartsWith("CWSkate_"))
                    r.shadowCastingMode = on ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        float skinCheck;
        ItemInstance itemInstance;

        private void Update()
        {
            UpdateShadows();
            if (isItem)
            {
                // The checks below run at most every 0.5 seconds.
                skinCheck -= Time.deltaTime;
                if (skinCheck <= 0f)
                {
                    skinCheck = 0.5f;
                    if (itemInstance == null) itemInstance = GetComponentInParent<ItemInstance>();
                    var bd = itemInstance != null ? itemInstance.instanceData : null;
                    ApplyUpgrades(BoardUpgrades.Of(bd));
                    var p = GetComponentInParent<Player>();
                    // A pro board always shows the RideToHell skin, whoever holds it.
                    if (pro)
                        ApplySkin(Skins.RideToHell);
                    else if (p != null && p.refs.view != null)
                    {
                        // доска у игрока: скин его владельца, запоминаем владельца в данных
                        int actor = p.refs.view.OwnerActorNr;
                        // The holder's actor number is stored in the item data so that the board
                        // keeps this skin after it is dropped.
                        SetSkinOwner(bd, actor);
                        ApplySkin(p.IsLocal ? Skins.Local : Skins.ForActor(actor));
                    }
                    else
                    {
                        // отпущенная доска: скин последнего владельца из данных предмета
                        int owner = SkinOwner(bd);
                        // A dropped board with no recorded owner gets the default skin once, and
                        // only if no skin has been applied yet.
                        if (owner > 0) ApplySkin(SkinOfActor(owner));
                        else if (skinVersion < 0) ApplySkin(Skins.Default);
                    }
                }
            }
            if (!Flying) return;
            flyTime += Time.deltaTime;
            // Below y = -150 the board is frozen as kinematic with zero velocity, so it stops
            // falling but stays flying until StopFling.
            if (OutOfWorld && !flyRig.isKinematic)
            {
                flyRig.linearVelocity = Vector3.zero;
                flyRig.isKinematic = true;
            }
        }

        public void Place(Vector3 pos, Quaternion rot, Quaternion localRot, Vector3 localOffset)
        {
            // Ignored while flying, so physics owns the pose; the model child takes localRot and
            // localOffset as extra tilt and shift.
            if (Flying) return;
            transform.SetPositionAndRotation(pos, rot);
            model.localRotation = localRot;
            model.localPosition = localOffset;
        }

        // доска на спине: между тазом и грудью, чуть позади, с наклоном
        public void PlaceOnBack(Player p)
        {
            // Returns without moving the board when the player is null, the board is flying, or
            // the hip or torso is missing.
            if (Flying || p == null) return;
            var rag = p.refs.ragdoll;
            var pelvis = rag.GetBodypart(BodypartType.Hip);
            var thorax = rag.GetBodypart(BodypartType.Torso);
            if (pelvis == null || thorax == null) return;
            var upper = rag.GetBodypart(BodypartType.Head);
            var up = ((upper ? upper.transform.position : thorax.transform.position + Vector3.up * 0.3f)
                - pelvis.transform.position).normalized;
            var fwd = Vector3.ProjectOnPlane(thorax.transform.forward, up);
            // If the torso's forward is nearly parallel to the spine (squared length below 1e-4),
            // the player's look direction supplies the facing.
            if (fwd.sqrMagnitude < 1e-4f) fwd = Vector3.ProjectOnPlane(p.data.lookDirection, up);
            fwd.Normalize();
            // The board sits 70% of the way from pelvis to thorax and 0.2 behind the player along
            // the facing direction.
            var pos = Vector3.Lerp(pelvis.transform.position, thorax.transform.position, 0.7f) - fwd * 0.2f;
            // The board's length runs along the spine with its deck up toward the player's facing
            // direction, then it is rolled 22° about that direction.
            var rot = Quaternion.AngleAxis(22f, fwd) * Quaternion.LookRotation(up, fwd);
            transform.SetPositionAndRotation(pos, rot);
            transform.localScale = Vector3.one;
            model.localRotation = Quaternion.identity;
            model.localPosition = Vector3.zero;
        }

        public Vector3 FlyVelocity => flyRig != null ? flyRig.linearVelocity : Vector3.zero;

        static PhysicsMaterial slipperyMat;
        public Rigidbody FlyRig => flyRig;

        public void Fling(Vector3 velocity, float spin = 14f, bool slippery = false)
        {
            if (Flying) return;
            // The visible model pose is copied to the root, 0.05 higher, and the child is reset so
            // that the collider and Rigidbody line up with what is seen.
            var mp = model.position;
            var mr = model.rotation;
            model.localRotation = Quaternion.identity;
            model.localPosition = Vector3.zero;
            transform.SetPositionAndRotation(mp + Vector3.up * 0.05f, mr);

            flyCol = gameObject.AddComponent<BoxCollider>();
            // The box is 0.21 wide, 0.08 tall and 0.8 long, centred 0.025 below the root.
            flyCol.size = new Vector3(0.21f, 0.08f, 0.8f);
            flyCol.center = new Vector3(0f, -0.025f, 0f);
            if (slippery)
            {
                // почти без трения и с лёгким отскоком
                if (slipperyMat == null)
                    slipperyMat = new PhysicsMaterial("CWSkate_Wheels")
                    {
                        dynamicFriction = 0.03f,
                        staticFriction = 0.05f,
                        frictionCombine = PhysicsMaterialCombine.Minimum,
                        bounciness = 0.05f
                    };
                flyCol.sharedMaterial = slipperyMat;
            }
            flyRig = gameObject.AddComponent<Rigidbody>();
            flyRig.mass = 1.5f;
            flyRig.interpolation = RigidbodyInterpolation.Interpolate;
            // доска — тонкая и быстрая: с сеткой карты сопрягается дискретно, и
            // она прорезает уступы насквозь. CCD ловит вход между кадрами
            flyRig.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            flyRig.linearVelocity = velocity;
            // The spin direction is random, with a magnitude of up to spin, 14 rad/s by default.
            flyRig.angularVelocity = Random.insideUnitSphere * spin;
            flyTime = 0f;
        }

        public void StopFling()
        {
            // Unity allows one Rigidbody per GameObject and Destroy is deferred, so immediate
            // removal lets a Fling in the same frame add new components.
            if (flyRig) DestroyImmediate(flyRig);
            if (flyCol) DestroyImmediate(flyCol);
            flyRig = null;
            flyCol = null;
        }

        // куда-то вывалилась из мира (карты без пола, “бездна”) — не дать улететь насовсем
        public bool OutOfWorld => transform.position.y < -150f;
    }
}
