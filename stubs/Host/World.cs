// Stand-in for the host program: the game's side of the world (level, players, monsters, camera).
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace Host
{
    public class World
    {
        private int nextView = 1001;
        public Player Local;

        // Game assets that exist before any plug-in loads.
        public void BuildAssets() => Assets.Build();

        public void BuildScene()
        {
            Box("Ground", new Vector3(0f, -0.5f, 0f), new Vector3(200f, 1f, 200f), Quaternion.identity, "Terrain");
            var cam = new GameObject("MainCamera");
            cam.tag = "MainCamera";
            // The local player's own layer (29) is not drawn in first person.
            cam.AddComponent<Camera>().cullingMask = ~(1 << 29);
            cam.AddComponent<MainCamera>();
            new GameObject("GamefeelHandler").AddComponent<GamefeelHandler>();
            new GameObject("CursorHandler").AddComponent<CursorHandler>();
            Local = BuildPlayer("Player", Vector3.zero, 0f, false, 0);
            Player.localPlayer = Local;
        }

        public GameObject Box(string name, Vector3 center, Vector3 size, Quaternion rot, string layer)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = name;
            go.layer = LayerMask.NameToLayer(layer);
            go.transform.SetPositionAndRotation(center, rot);
            go.transform.localScale = size;
            return go;
        }

        // Bones of the animation rig: type, parent, offset from the parent; and the physical part's
        // collider radius (0: none) and mass.
        private static readonly (BodypartType type, BodypartType parent, Vector3 offset, float radius, float mass)[] Bones =
        {
            (BodypartType.Hip, BodypartType.Hip, Vector3.zero, 0.13f, 12f),
            (BodypartType.Torso, BodypartType.Hip, new Vector3(0f, 0.3f, 0f), 0.17f, 18f),
            (BodypartType.Head, BodypartType.Torso, new Vector3(0f, 0.4f, 0f), 0.12f, 5f),
            (BodypartType.Shoulder_L, BodypartType.Torso, new Vector3(-0.17f, 0.28f, 0f), 0f, 2f),
            (BodypartType.Arm_L, BodypartType.Shoulder_L, new Vector3(-0.04f, -0.02f, 0f), 0f, 2f),
            (BodypartType.Elbow_L, BodypartType.Arm_L, new Vector3(0f, -0.27f, 0f), 0f, 2f),
            (BodypartType.Hand_L, BodypartType.Elbow_L, new Vector3(0f, -0.25f, 0f), 0.05f, 1f),
            (BodypartType.Shoulder_R, BodypartType.Torso, new Vector3(0.17f, 0.28f, 0f), 0f, 2f),
            (BodypartType.Arm_R, BodypartType.Shoulder_R, new Vector3(0.04f, -0.02f, 0f), 0f, 2f),
            (BodypartType.Elbow_R, BodypartType.Arm_R, new Vector3(0f, -0.27f, 0f), 0f, 2f),
            (BodypartType.Hand_R, BodypartType.Elbow_R, new Vector3(0f, -0.25f, 0f), 0.05f, 1f),
            (BodypartType.Hip_L, BodypartType.Hip, new Vector3(-0.1f, -0.05f, 0f), 0f, 3f),
            (BodypartType.Leg_L, BodypartType.Hip_L, new Vector3(0f, -0.22f, 0f), 0f, 3f),
            (BodypartType.Knee_L, BodypartType.Hip_L, new Vector3(0f, -0.45f, 0f), 0.07f, 3f),
            (BodypartType.Foot_L, BodypartType.Knee_L, new Vector3(0f, -0.42f, 0f), 0.06f, 2f),
            (BodypartType.Hip_R, BodypartType.Hip, new Vector3(0.1f, -0.05f, 0f), 0f, 3f),
            (BodypartType.Leg_R, BodypartType.Hip_R, new Vector3(0f, -0.22f, 0f), 0f, 3f),
            (BodypartType.Knee_R, BodypartType.Hip_R, new Vector3(0f, -0.45f, 0f), 0.07f, 3f),
            (BodypartType.Foot_R, BodypartType.Knee_R, new Vector3(0f, -0.42f, 0f), 0.06f, 2f),
        };

        // A player as the game builds one: data, refs, controller, animation rig and ragdoll.
        // ownerActor 0 is the local client.
        public Player BuildPlayer(string name, Vector3 feet, float yaw, bool ai, int ownerActor)
        {
            var root = new GameObject(name) { layer = LayerMask.NameToLayer("Player") };
            root.SetActive(false);
            var player = root.AddComponent<Player>();
            player.ai = ai;
            if (ai) BotHandler.instance.bots.Add(root.AddComponent<Bot>());
            var view = root.AddComponent<PhotonView>();
            PhotonStandIn.RegisterView(view, nextView++, ownerActor);
            player.refs.view = view;

            var anim = new GameObject("Animation").transform;
            anim.SetParent(root.transform, false);
            player.refs.animatorTransform = anim;
            var ragdoll = new GameObject("Ragdoll").AddComponent<PlayerRagdoll>();
            ragdoll.transform.SetParent(root.transform, false);
            ragdoll.player = player;
            player.refs.ragdoll = ragdoll;

            var hipAt = feet + Vector3.up * 1f;
            anim.SetPositionAndRotation(hipAt, Quaternion.Euler(0f, yaw, 0f));
            var bones = new Dictionary<BodypartType, Transform>();
            foreach (var b in Bones)
            {
                var bone = new GameObject(b.type.ToString()).transform;
                bone.SetParent(b.type == BodypartType.Hip ? anim : bones[b.parent], false);
                bone.localPosition = b.offset;
                bones[b.type] = bone;
            }
            new GameObject("CameraPoint").transform.SetParent(bones[BodypartType.Arm_R], false);
            foreach (var b in Bones)
            {
                var go = new GameObject("Rig_" + b.type) { layer = root.layer };
                go.transform.SetParent(ragdoll.transform, false);
                go.transform.SetPositionAndRotation(bones[b.type].position, bones[b.type].rotation);
                var rig = go.AddComponent<Rigidbody>();
                rig.mass = b.mass;
                rig.useGravity = false;
                if (b.radius > 0f) go.AddComponent<SphereCollider>().radius = b.radius;
                var part = go.AddComponent<Bodypart>();
                part.bodypartType = b.type;
                part.rig = rig;
                part.animationTarget = bones[b.type].gameObject;
                part.player = player;
                ragdoll.Register(part);
            }
            var eyes = new GameObject("CameraPos").transform;
            eyes.SetParent(ragdoll.GetBodypart(BodypartType.Head).transform, false);
            eyes.localPosition = new Vector3(0f, 0.05f, 0.08f);
            player.refs.cameraPos = eyes;

            player.refs.controller = root.AddComponent<PlayerController>();
            player.refs.animationHandler = root.AddComponent<PlayerAnimationHandler>();
            Assets.EquipPlayer(player);
            player.data.playerLookValues = new Vector2(yaw, 0f);
            player.data.lookDirection = HelperFunctions.LookToDirection(player.data.playerLookValues);
            player.data.playerSetUpAndReady = player.data.physicsAreReady = true;
            PlayerHandler.instance.players.Add(player);
            root.SetActive(true);
            return player;
        }

        public Player Find(string name) =>
            PlayerHandler.instance.players.Find(p => p != null && p.name == name) ?? throw new System.ArgumentException("no player " + name);

        // Moves a whole body so its feet stand at the point, at rest.
        public void Teleport(Player player, Vector3 feet, float? yaw)
        {
            var hip = player.refs.ragdoll.GetBodypart(BodypartType.Hip).rig;
            var shift = feet + Vector3.up * player.data.targetHeight - hip.position;
            foreach (var rig in player.refs.ragdoll.rigList)
            {
                rig.position += shift;
                rig.linearVelocity = Vector3.zero;
                rig.angularVelocity = Vector3.zero;
            }
            if (yaw.HasValue) player.data.playerLookValues = new Vector2(yaw.Value, 0f);
        }
    }
}
