using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CWSkate
{
    // Body language for board grabs, as analytic adjustments on top of the normal animation: grabbing hands are solved
    // onto a point on the board, airborne legs are shaped per trick, and small forces keep the physical hands near the grip.
    internal static class GrabPose
    {
        /// <summary>
        /// Keyed by animation-rig bone; shared by every skater and every pose method in this class.
        /// </summary>
        readonly static Dictionary<Transform, BoneMemo> memo = new Dictionary<Transform, BoneMemo>();

        sealed class BoneMemo
        {
            /// <summary>
            /// Rotation before our IK this frame.
            /// </summary>
            public Quaternion baseRot;
            /// <summary>
            /// Rotation our IK left on the bone, compared next frame to tell our write from someone
            /// else's.
            /// </summary>
            public Quaternion setRot;
        }

        /// <summary>
        /// Body grabs shape the legs and keep the head as animated.
        /// </summary>
        public static bool IsBody(Grab g) => g == Grab.Airwalk || g == Grab.Superman;

        /// <summary>
        /// Points are in deck space: x across, y below the top, z along the board with the nose at
        /// +0.37 and the tail at -0.37; `sign` mirrors x for goofy.
        /// </summary>
        public static void Target(Grab g, bool goofy, out BodypartType hand, out Vector3 local)
        {
            float sign = goofy ? -1f : 1f;
            // Regular stance uses the right hand on the tail side; goofy swaps both hands.
            var tailHand = goofy ? BodypartType.Hand_L : BodypartType.Hand_R;
            var faceHand = goofy ? BodypartType.Hand_R : BodypartType.Hand_L;
            switch (g)
            {
                case Grab.Melon:
                    hand = faceHand;
                    local = new Vector3(-sign * 0.105f, -0.01f, 0.05f);
                    return;
                case Grab.Nosegrab:
                    hand = faceHand;
                    local = new Vector3(0f, -0.005f, 0.37f);
                    return;
                case Grab.Tailgrab:
                    hand = tailHand;
                    local = new Vector3(0f, -0.005f, -0.37f);
                    return;
                case Grab.Stalefish:
                    hand = tailHand;
                    local = new Vector3(-sign * 0.105f, -0.01f, -0.13f);
                    return;
                case Grab.Crail:
                    hand = tailHand;
                    local = new Vector3(0f, -0.005f, 0.37f);
                    return;
                case Grab.Airwalk:
                    hand = faceHand;
                    local = new Vector3(0f, -0.005f, 0.37f);
                    return;
                case Grab.Superman:
                    hand = faceHand;
                    local = new Vector3(-sign * 0.1f, -0.01f, 0.28f);
                    return;
                default:
                    hand = tailHand;
                    local = new Vector3(sign * 0.105f, -0.01f, -0.04f);
                    return;
            }
        }

        // A second hand the trick needs on the board. Only Superman has one: both hands hold near the nose from opposite sides.
        static bool SecondHand(Grab g, bool goofy, out BodypartType hand, out Vector3 local)
        {
            float sign = goofy ? -1f : 1f;
            hand = goofy ? BodypartType.Hand_L : BodypartType.Hand_R;
            local = new Vector3(sign * 0.1f, -0.01f, 0.28f);
            return g == Grab.Superman;
        }

        // Offset from the grip point toward where the hand currently is, scaled by `blend` and clamped.
        public static Vector3 MeetOffset(PlayerRagdoll rag, BodypartType hand, Vector3 grabPointWorld, float blend)
        {
            Bodypart handPart = rag.GetBodypart(hand);
            if (handPart == null) return Vector3.zero;
            // E.g. a hand 0.5 m away gives 0.3 m at blend 1; at 1 m, 0.6 m is clamped to 0.45.
            return Vector3.ClampMagnitude((handPart.transform.position - grabPointWorld) * (0.6f * blend), 0.45f);
        }

        public static Vector3 BodyAnchor(PlayerRagdoll rag, Grab g, Vector3 hipPos, Vector3 nose)
        {
            if (g == Grab.Superman)
            {
                var head = rag.GetBodypart(BodypartType.Head);
                Vector3 tip = head ? head.transform.position : hipPos + Vector3.up * 0.3f;
                // Without a head part, the tip is 0.3 above the hip, so the anchor ends 0.05 below
                // the hip and 0.3 along `nose`.
                return tip - Vector3.up * 0.35f + nose * 0.3f;
            }
            return hipPos - Vector3.up * 0.5f + nose * 0.12f;
        }

        // Superman tips toward the nose: the body's up leans forward along the board.
        public static Quaternion SupermanRotation(Quaternion normal, Vector3 nose, float blend)
        {
            if (blend <= 0.001f) return normal;
            // With a level unit `nose`, up tilts about 63 degrees from vertical toward the nose;
            // the slerp tops out at 85%, so the pose never fully reaches it.
            Vector3 up = (nose * 0.9f + Vector3.up * 0.45f).normalized;
            Vector3 fwd = Vector3.ProjectOnPlane(Vector3.down, up).normalized;
            return Quaternion.Slerp(normal, Quaternion.LookRotation(fwd, up), blend * 0.85f);
        }

        // Springs the grabbing hand (and its elbow) toward the grip point on the board, relative to the hip's velocity.
        public static void ApplyForces(PlayerRagdoll rag, Grab g, bool goofy, Transform deck, float blend)
        {
            if (rag == null || deck == null || blend <= 0.01f || g == Grab.None) return;
            Bodypart hipBp = rag.GetBodypart(BodypartType.Hip);
            if (hipBp == null || hipBp.rig == null) return;
            // Damping is measured against the hip's velocity, so the pulls don't brake the whole
            // body in flight.
            Vector3 hipVel = hipBp.rig.linearVelocity;
            BodypartType hand; Vector3 local;
            Target(g, goofy, out hand, out local);
            Hand(rag, hand, deck.TransformPoint(local), hipVel, blend);
            BodypartType hand2; Vector3 local2;
            if (SecondHand(g, goofy, out hand2, out local2)) Hand(rag, hand2, deck.TransformPoint(local2), hipVel, blend);
        }

        static Transform Anim(PlayerRagdoll rag, BodypartType t)
        {
            var bp = rag.GetBodypart(t);
            return bp != null && bp.animationTarget != null ? bp.animationTarget.transform : null;
        }

        // Undo what last frame's IK wrote (see BoneMemo). If something else moved the bone in between, rebase so the IK
        // never stacks on top of its own rotations; if our rotation survived untouched, put the base back.
        static void Restore(Transform t)
        {
            if (t == null) return;
            // Seeds both rotations with the current pose on first sight, so if nothing else moves
            // the bone, next frame's rewind returns it to this same rotation.
            if (!memo.TryGetValue(t, out BoneMemo m)) memo[t] = new BoneMemo { baseRot = t.localRotation, setRot = t.localRotation };
            else if (Quaternion.Angle(t.localRotation, m.setRot) > 0.05f) m.baseRot = t.localRotation; // someone else wrote it
            else t.localRotation = m.baseRot;                                                           // ours, untouched: rewind
        }

        static void Remember(Transform t)
        {
            // Records only bones that went through Restore first, so calling this for a bone that
            // was never restored does nothing.
            if (t != null && memo.TryGetValue(t, out BoneMemo m)) m.setRot = t.localRotation;
        }

        // Rotations on the animation rig, which the ragdoll then follows. Points on the physical board are moved into
        // animation space by the offset between the physical and the animated hip, and the chains are solved there.
        public static void ApplyIK(PlayerRagdoll rag, Grab g, bool goofy, Transform deck, float blend)
        {
            if (rag == null || deck == null || g == Grab.None || blend <= 0.01f || rag.player == null) return;
            Bodypart hipBp = rag.GetBodypart(BodypartType.Hip);
            Transform animRoot = rag.player.refs.animatorTransform; if (animRoot == null) return;
            if (hipBp == null || hipBp.animationTarget == null) return;
            // Caps the memo so entries for destroyed bones cannot pile up; after a clear, each
            // bone is seeded again from its current rotation.
            if (memo.Count > 400) memo.Clear();

            Vector3 fwd = animRoot.forward, up = animRoot.up, right = animRoot.right;
            Vector3 physHip = hipBp.transform.position;
            Vector3 animHip = hipBp.animationTarget.transform.position;
            // physics-space points into animation space, so the chain is solved where the animation samples it
            Vector3 ToAnim(Vector3 world) => animHip + (world - physHip);

            Transform head = Anim(rag, BodypartType.Head);
            Transform armL = Anim(rag, BodypartType.Arm_L), elbowL = Anim(rag, BodypartType.Elbow_L), handL = Anim(rag, BodypartType.Hand_L),
                armR = Anim(rag, BodypartType.Arm_R), elbowR = Anim(rag, BodypartType.Elbow_R), handR = Anim(rag, BodypartType.Hand_R);
            Transform hipL = Anim(rag, BodypartType.Hip_L), kneeL = Anim(rag, BodypartType.Knee_L), footL = Anim(rag, BodypartType.Foot_L),
                hipR = Anim(rag, BodypartType.Hip_R), kneeR = Anim(rag, BodypartType.Knee_R), footR = Anim(rag, BodypartType.Foot_R);
            // Feet are not restored: only the bones the solver rotates are.
            Transform[] owned = new[] { head, armL, elbowL, armR, elbowR, hipL, kneeL, hipR, kneeR };
            // Must run before any solving, and Remember must run after the last write; otherwise
            // next frame sees our own rotation as foreign, takes it as the base, and the bend
            // grows every frame.
            foreach (var t in owned) Restore(t);

            // Hand grabs bend forward toward the board; body grabs keep their posture.
            if (!IsBody(g) && head != null)
            {
                // Melon and Stalefish bend the head 20 degrees, other hand grabs 30.
                float deg = g == Grab.Stalefish || g == Grab.Melon ? 20f : 30f;
                // Premultiplied world-space turn about the animator's right axis; blend 0 gives
                // identity and no change.
                head.rotation = Quaternion.Slerp(Quaternion.identity, Quaternion.AngleAxis(deg, right), blend) * head.rotation;
            }

            // Regular stance puts the left leg in front.
            bool leftFront = !goofy;
            Transform frontHip = leftFront ? hipL : hipR, frontKnee = leftFront ? kneeL : kneeR, frontFoot = leftFront ? footL : footR;
            Transform backHip = leftFront ? hipR : hipL, backKnee = leftFront ? kneeR : kneeL, backFoot = leftFront ? footR : footL;

            float crouch = 0.3f;
            // Knee pole points forward and slightly up, so knees bend toward the nose.
            Vector3 bentBack = fwd + up * crouch;
            if (g == Grab.Airwalk)
            {
                // Legs split: front leg forward, back leg behind.
                LegOut(frontHip, frontKnee, frontFoot, fwd * 0.6f - up * 0.8f, bentBack, blend);
                LegOut(backHip, backKnee, backFoot, -fwd * 0.55f - up * 0.83f, bentBack, blend);
            }
            else if (g == Grab.Superman)
            {
                // Both legs hang straight down, slightly apart.
                LegOut(frontHip, frontKnee, frontFoot, -up + right * 0.08f, bentBack, blend);
                LegOut(backHip, backKnee, backFoot, -up - right * 0.08f, bentBack, blend);
            }
            else
            {
                // Hand grabs keep both feet on the deck.
                Vector3 onDeck = deck.up * 0.075f;
                Solve(frontHip, frontKnee, frontFoot, ToAnim(deck.TransformPoint(new Vector3(0f, 0.012f, 0.19f)) + onDeck), bentBack, blend);
                Solve(backHip, backKnee, backFoot, ToAnim(deck.TransformPoint(new Vector3(0f, 0.012f, -0.19f)) + onDeck), bentBack, blend);
            }

            BodypartType hand; Vector3 local;
            Target(g, goofy, out hand, out local);
            Arm(hand, ToAnim(deck.TransformPoint(local)), right, up, armL, elbowL, handL, armR, elbowR, handR, blend);
            BodypartType hand2; Vector3 local2;
            if (SecondHand(g, goofy, out hand2, out local2)) Arm(hand2, ToAnim(deck.TransformPoint(local2)), right, up, armL, elbowL, handL, armR, elbowR, handR, blend);

            foreach (var t in owned) Remember(t);
        }

        // Reaches one hand toward a world point, solved in the animated body's space like ApplyIK. The elbow pole points
        // out to the arm's own side and down.
        public static void ApplyReach(PlayerRagdoll rag, BodypartType hand, Vector3 worldPoint, float blend)
        {
            if (rag == null || blend <= 0.01f || rag.player == null) return;
            Bodypart hipBp = rag.GetBodypart(BodypartType.Hip);
            Transform animRoot = rag.player.refs.animatorTransform;
            if (hipBp == null || hipBp.animationTarget == null || animRoot == null) return;
            if (memo.Count > 400) memo.Clear();
            Vector3 target = hipBp.animationTarget.transform.position + (worldPoint - hipBp.transform.position);
            bool left = hand == BodypartType.Hand_L;
            Transform arm = Anim(rag, left ? BodypartType.Arm_L : BodypartType.Arm_R);
            Transform elbow = Anim(rag, left ? BodypartType.Elbow_L : BodypartType.Elbow_R);
            Transform hnd = Anim(rag, hand);
            if (arm == null || elbow == null || hnd == null) return;
            Restore(arm); Restore(elbow);
            // Same 5 cm short-of-target aim as Arm.
            Vector3 reach = target + (arm.position - target).normalized * 0.05f;
            Solve(arm, elbow, hnd, reach, (left ? -animRoot.right : animRoot.right) * 0.6f - animRoot.up * 0.4f, blend);
            Remember(arm); Remember(elbow);
        }

        // Both hands reach for the shoulders of the skater in front (or points beside their upper body when those are missing).
        public static void ApplyTrainHold(PlayerRagdoll rag, Player front, Vector3 myRight, float blend)
        {
            if (rag == null || front == null || front.refs.ragdoll == null || blend <= 0.01f) return;
            var other = front.refs.ragdoll;
            var hip = other.GetBodypart(BodypartType.Hip);
            var head = other.GetBodypart(BodypartType.Head);
            if (hip == null) return;
            // Fallback base: 0.15 m above the other skater's head part, or 0.55 m above the hip;
            // missing shoulders sit 0.18 m to either side of it.
            Vector3 refBase = head != null ? head.transform.position + Vector3.up * 0.15f : hip.transform.position + Vector3.up * 0.55f;
            var holdL = other.GetBodypart(BodypartType.Shoulder_L);
            var holdR = other.GetBodypart(BodypartType.Shoulder_R);
            Vector3 atL = holdL != null ? holdL.transform.position : refBase - myRight * 0.18f;
            Vector3 atR = holdR != null ? holdR.transform.position : refBase + myRight * 0.18f;
            // Keep the left hand on the left target as seen from this skater, so the arms don't cross.
            if (Vector3.Dot(atL - atR, myRight) > 0f) (atL, atR) = (atR, atL);
            // Hands aim 4 cm above the hold points.
            ApplyReach(rag, BodypartType.Hand_L, atL + Vector3.up * 0.04f, blend);
            ApplyReach(rag, BodypartType.Hand_R, atR + Vector3.up * 0.04f, blend);
        }

        // Path of the kicking foot over progress `t`: up from its slot on the deck, forward past the ground spot beside
        // the board, back along the ground, then up onto the deck again.
        public static Vector3 KickFootSpot(Transform deck, Vector3 faceDir, float t)
        {
            // Same slot the back foot uses in ApplyFeetOnDeck, so the kick starts and ends where
            // the foot rests.
            Vector3 slot = deck.TransformPoint(new Vector3(0f, 0.012f, -0.19f)) + deck.up * 0.075f;
            Vector3 fwd = deck.forward;
            Vector3 side = Vector3.ProjectOnPlane(Vector3.ProjectOnPlane(faceDir, deck.up), fwd);
            // A side shorter than 0.1 m is unreliable, so deck.right is used instead.
            side = side.sqrMagnitude > 0.01f ? side.normalized : deck.right;
            Vector3 stance = deck.position + side * 0.24f;
            RaycastHit hit;
            // Looks for ground up to 0.8 m below the stance point; on a miss the spot is 0.1 m
            // under the deck.
            Vector3 spot = Physics.Raycast(stance + Vector3.up * 0.4f, Vector3.down, out hit, 1.2f,
                HelperFunctions.GetMask(HelperFunctions.LayerType.TerrainMap), QueryTriggerInteraction.Ignore)
                ? hit.point : stance - deck.up * 0.1f;
            Vector3 lift = Vector3.up * 0.07f;
            Vector3 peak = spot + fwd * 0.12f + lift;          // out ahead before it comes down...
            Vector3 land = spot - fwd * 0.42f - side * 0.04f + lift; // ...and back along the ground behind
            // Phases join without a jump: the sine bumps are zero at both ends, so t = 0.22 lands
            // on peak, t = 0.72 on land, and t = 1 back on slot.
            if (t < 0.22f)
            {
                float a = t / 0.22f;
                Vector3 p = Vector3.Lerp(slot, peak, Mathf.SmoothStep(0f, 1f, a));
                return p + Vector3.up * (Mathf.Sin(a * Mathf.PI) * 0.08f);
            }
            if (t < 0.72f) return Vector3.Lerp(peak, land, (t - 0.22f) / 0.5f); // comes down in a line, not through the deck
            // Clamped so t past 1 holds the foot on the slot.
            float b = Mathf.Clamp01((t - 0.72f) / 0.28f);
            Vector3 q = Vector3.Lerp(land, slot, Mathf.SmoothStep(0f, 1f, b));
            return q + Vector3.up * (Mathf.Sin(b * Mathf.PI) * 0.12f);
        }

        // Keeps both feet on the deck while in the air. `kick` is the progress of an in-flight kick (0..1), during which
        // the back foot follows KickFootSpot; <0 for an ordinary in-air pose.
        public static void ApplyFeetOnDeck(PlayerRagdoll rag, bool goofy, Transform deck, float blend, float kick = -1f)
        {
            if (rag == null || deck == null || blend <= 0.01f || rag.player == null) return;
            Bodypart hipBp = rag.GetBodypart(BodypartType.Hip);
            Transform animRoot = rag.player.refs.animatorTransform;
            if (hipBp == null || hipBp.animationTarget == null || animRoot == null) return;
            if (memo.Count > 400) memo.Clear();

            Vector3 physHip = hipBp.transform.position, animHip = hipBp.animationTarget.transform.position;
            Vector3 ToAnim(Vector3 world) => animHip + (world - physHip);

            Transform hipL = Anim(rag, BodypartType.Hip_L), kneeL = Anim(rag, BodypartType.Knee_L), footL = Anim(rag, BodypartType.Foot_L),
                hipR = Anim(rag, BodypartType.Hip_R), kneeR = Anim(rag, BodypartType.Knee_R), footR = Anim(rag, BodypartType.Foot_R);
            // Feet are read but not rotated, so only hips and knees are restored.
            Transform[] owned = new[] { hipL, kneeL, hipR, kneeR };
            foreach (var t in owned) Restore(t);

            bool leftFront = !goofy;
            Vector3 zUp = deck.up * 0.075f;
            Vector3 bent = animRoot.forward + animRoot.up * 0.3f;
            Solve(leftFront ? hipL : hipR, leftFront ? kneeL : kneeR, leftFront ? footL : footR,
                ToAnim(deck.TransformPoint(new Vector3(0f, 0.012f, 0.19f)) + zUp), bent, blend);
            // Only kick in [0, 1) moves the foot; 1 and negative values both leave it on the deck
            // slot.
            Vector3 tail = kick >= 0f && kick < 1f ? KickFootSpot(deck, animRoot.forward, kick)
                : deck.TransformPoint(new Vector3(0f, 0.012f, -0.19f)) + zUp;
            Solve(leftFront ? hipR : hipL, leftFront ? kneeR : kneeL, leftFront ? footR : footL, ToAnim(tail), bent, blend);

            foreach (var t in owned) Remember(t);
        }

        // Body tuck: the upper body bends forward (less when `back`), the legs are drawn up, and the hands reach toward the shins.
        public static void ApplyTuck(PlayerRagdoll rag, float blend, bool back)
        {
            if (rag == null || blend <= 0.01f || rag.player == null) return;
            Transform animRoot = rag.player.refs.animatorTransform; if (animRoot == null) return;
            if (memo.Count > 400) memo.Clear();
            Vector3 fwd = animRoot.forward, up = animRoot.up, right = animRoot.right;
            Transform head = Anim(rag, BodypartType.Head);
            Transform armL = Anim(rag, BodypartType.Arm_L), elbowL = Anim(rag, BodypartType.Elbow_L), handL = Anim(rag, BodypartType.Hand_L),
                armR = Anim(rag, BodypartType.Arm_R), elbowR = Anim(rag, BodypartType.Elbow_R), handR = Anim(rag, BodypartType.Hand_R);
            Transform hipL = Anim(rag, BodypartType.Hip_L), kneeL = Anim(rag, BodypartType.Knee_L), footL = Anim(rag, BodypartType.Foot_L),
                hipR = Anim(rag, BodypartType.Hip_R), kneeR = Anim(rag, BodypartType.Knee_R), footR = Anim(rag, BodypartType.Foot_R);
            Transform[] owned = new[] { head, armL, elbowL, armR, elbowR, hipL, kneeL, hipR, kneeR };
            foreach (var t in owned) Restore(t);

            // Tuck bends the head 38 degrees forward, a back tuck only 8.
            if (head != null) head.rotation = Quaternion.Slerp(Quaternion.identity, Quaternion.AngleAxis(back ? 8f : 38f, right), blend) * head.rotation;

            // A pole mostly up folds the knees toward the chest.
            Vector3 bent = fwd + up * 0.8f;
            float reach = back ? 0.12f : 0.42f;
            Tuck(hipL, kneeL, footL, fwd, up, -right * 0.04f, bent, reach, blend);
            Tuck(hipR, kneeR, footR, fwd, up, right * 0.04f, bent, reach, blend);
            // Each hand reaches to its own shin, between knee and foot.
            if (kneeL != null && footL != null && armL != null)
                Solve(armL, elbowL, handL, Vector3.Lerp(kneeL.position, footL.position, 0.4f) + fwd * 0.05f, -right * 0.7f - up * 0.2f, blend);
            if (kneeR != null && footR != null && armR != null)
                Solve(armR, elbowR, handR, Vector3.Lerp(kneeR.position, footR.position, 0.4f) + fwd * 0.05f, right * 0.7f - up * 0.2f, blend);

            foreach (var t in owned) Remember(t);
        }

        // A tucked leg: the foot goes to 40% of the leg's length from the hip, down and forward by `reach`, shifted to `side`.
        static void Tuck(Transform leg, Transform knee, Transform foot, Vector3 fwd, Vector3 up, Vector3 side, Vector3 pole, float reach, float blend)
        {
            if (leg == null || knee == null || foot == null) return;
            float len = (knee.position - leg.position).magnitude + (foot.position - knee.position).magnitude;
            // E.g. a 0.9 m leg puts the foot 0.36 m from the hip, about 34 degrees forward of
            // straight down with reach 0.42, about 11 degrees with 0.12.
            Vector3 target = leg.position + (-up * 0.62f + fwd * reach).normalized * (len * 0.4f) + side;
            Solve(leg, knee, foot, target, pole, blend);
        }

        static void Arm(BodypartType hand, Vector3 grabPoint, Vector3 right, Vector3 up,
            Transform armL, Transform elbowL, Transform handL, Transform armR, Transform elbowR, Transform handR, float blend)
        {
            bool left = hand == BodypartType.Hand_L;
            Transform arm = left ? armL : armR, elbow = left ? elbowL : elbowR, hnd = left ? handL : handR;
            if (arm == null) return;
            // Aim a few cm short of the grip point, back toward the shoulder.
            Vector3 reach = grabPoint + (arm.position - grabPoint).normalized * 0.05f;
            Vector3 pole = (left ? -right : right) * 0.7f - up * 0.2f;
            Solve(arm, elbow, hnd, reach, pole, blend);
        }

        // A nearly straight leg: the chain goes toward `dir` at 96% of its length.
        static void LegOut(Transform leg, Transform knee, Transform foot, Vector3 dir, Vector3 pole, float blend)
        {
            if (leg == null || knee == null || foot == null) return;
            float len = (knee.position - leg.position).magnitude + (foot.position - knee.position).magnitude;
            // Stops at 96% so the knee keeps a small bend and its side comes from the pole.
            Solve(leg, knee, foot, leg.position + dir.normalized * len * 0.96f, pole, blend);
        }

        // Analytic two-bone IK, applied by rotating the bones in place. The chain (end under lower under upper) is checked,
        // and a broken chain is reported once.
        static bool warnedChain;

        static void Solve(Transform upper, Transform lower, Transform end, Vector3 target, Vector3 poleDir, float blend)
        {
            if (upper == null || lower == null || end == null) return;
            if (!lower.IsChildOf(upper) || !end.IsChildOf(lower))
            {
                // Static flag: warns once per process, not once per skater.
                if (!warnedChain) { warnedChain = true; SkatePlugin.Log.LogWarning($"Grab pose: bones aren't a chain: {upper.name} / {lower.name} / {end.name}"); }
                return;
            }

            Vector3 a = upper.position, b = lower.position, c = end.position;
            float lu = (b - a).magnitude, ll = (c - b).magnitude;
            // Zero-length bones would divide by zero in the cosine term.
            if (lu < 0.001f || ll < 0.001f) return;

            Vector3 toTarget = target - a;
            // Keeps the triangle solvable and the acos argument inside -1..1, e.g. lu 0.3 and ll
            // 0.25 give dist in 0.06..0.549.
            float dist = Mathf.Clamp(toTarget.magnitude, Mathf.Abs(lu - ll) + 0.01f, (lu + ll) * 0.999f);
            // A target on the upper joint itself has no direction, so the current chain direction
            // is used.
            Vector3 u = toTarget.sqrMagnitude > 1e-6f ? toTarget.normalized : (c - a).normalized;
            Vector3 pole = Vector3.ProjectOnPlane(poleDir, u);
            // Falls back to the current elbow or knee side; with no usable pole at all the bone is
            // left untouched.
            if (pole.sqrMagnitude < 1e-6f) pole = Vector3.ProjectOnPlane(b - a, u); // pole went parallel to the reach: keep the bend we have
            if (pole.sqrMagnitude < 1e-6f) return;
            pole.Normalize();

            // Law of cosines for the angle at the upper joint, e.g. lu = ll = dist = 0.3 gives cos
            // 0.5, a 60 degree opening.
            float cos = Mathf.Clamp((lu * lu + dist * dist - ll * ll) / (2f * lu * dist), -1f, 1f);
            Vector3 newB = a + (u * Mathf.Cos(Mathf.Acos(cos)) + pole * Mathf.Sin(Mathf.Acos(cos))) * lu;

            Quaternion r1 = upper.rotation;
            // FromToRotation is in world space and premultiplied; blend 0 leaves the bone as
            // animated.
            upper.rotation = Quaternion.Slerp(r1, Quaternion.FromToRotation(b - a, newB - a) * r1, blend);

            // Re-read after the upper rotation: lower and end are children and moved with it,
            // which is why the chain check above is required.
            b = lower.position; // it followed its parent bone
            c = end.position;
            Quaternion r2 = lower.rotation;
            // Aims the end at the clamped point on the reach line, so a target out of range gets a
            // straightened arm pointing at it.
            lower.rotation = Quaternion.Slerp(r2, Quaternion.FromToRotation(c - b, a + u * dist - b) * r2, blend);
        }

        // Pulls the hand to the grip point and its elbow to halfway between the shoulder and the grip point.
        static void Hand(PlayerRagdoll rag, BodypartType hand, Vector3 point, Vector3 hipVel, float blend)
        {
            // Hand spring 260 scaled by blend, damping 24, capped at 700; the elbow gets a softer
            // 90, 14, capped at 300.
            Pull(rag.GetBodypart(hand), point, hipVel, 260f * blend, 24f, 700f);
            Bodypart elbow = rag.GetBodypart(hand == BodypartType.Hand_L ? BodypartType.Elbow_L : BodypartType.Elbow_R);
            Bodypart shoulder = rag.GetBodypart(hand == BodypartType.Hand_L ? BodypartType.Shoulder_L : BodypartType.Shoulder_R);
            if (elbow != null && shoulder != null)
                Pull(elbow, Vector3.Lerp(shoulder.transform.position, point, 0.5f), hipVel, 90f * blend, 14f, 300f);
        }

        static void Pull(Bodypart bp, Vector3 target, Vector3 refVel, float k, float damp, float max)
        {
            if (bp == null || bp.rig == null || bp.rig.isKinematic) return;
            // E.g. a hand 0.1 m from its point and moving with the hip gets 26 m/s² at blend 1.
            Vector3 f = (target - bp.rig.position) * k - (bp.rig.linearVelocity - refVel) * damp;
            // Acceleration mode ignores each part's mass.
            bp.rig.AddForce(Vector3.ClampMagnitude(f, max), ForceMode.Acceleration);
        }

        // Pushes a body part up toward `targetY` when it is below it, damped against the reference velocity.
        public static void Lift(Bodypart bp, float targetY, Vector3 refVel, float blend)
        {
            if (bp == null || bp.rig == null || bp.rig.isKinematic) return;
            float err = targetY - bp.rig.position.y;
            // Only pushes up; a part above targetY gets no force.
            if (err <= 0f) return;
            // E.g. 0.1 m low and moving with the reference gives 14 m/s² at blend 1; when rising
            // fast, the damping term goes negative and brakes, down to -200.
            float f = err * 140f * blend - (bp.rig.linearVelocity.y - refVel.y) * 12f;
            bp.rig.AddForce(Vector3.up * Mathf.Clamp(f, -200f, 250f), ForceMode.Acceleration);
        }

        /// <summary>
        /// Harmony prefix: the pose is written onto the animation rig just before the ragdoll reads
        /// it.
        /// </summary>
        [HarmonyPatch(typeof(PlayerRagdoll), "FollowAnim")]
        static class Patch_GrabIK
        {
            // Applies the pose IK before the ragdoll follows the animation: the local skater through its controller,
            // other skaters through their remote board. AI players are skipped.
            static void Prefix(PlayerRagdoll __instance)
            {
                // Any exception is logged by message and not rethrown, so FollowAnim still runs.
                try
                {
                    var p = __instance.player;
                    if (p == null || p.ai) return;
                    if (p.IsLocal)
                    {
                        var c = SkateController.Local;
                        // Only applied when the controller belongs to this same player.
                        if (c != null && c.player == p) c.ApplyPoseIK();
                    }
                    else
                    {
                        var rb = p.GetComponent<RemoteBoard>();
                        if (rb != null) rb.ApplyPoseIK();
                    }
                }
                catch (Exception e) { SkatePlugin.Log.LogWarning($"Grab pose: {e.Message}"); }
            }
        }
    }
}
