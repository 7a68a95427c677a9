/*
 * Spawns the wreck of a snapped board at a given pose. For each of two halves it builds a root
 * object and stacks collider-less primitive parts under it through Part. It then gives that root
 * one box collider and a rigidbody, and throws the halves away from each other. Each half destroys
 * itself after 20 seconds, parts included.
 */
using UnityEngine;

namespace CWSkate
{
    // A board's broken pieces: two halves, with some grit. They sit there with colliders
    // and are cleaned up after 20 s.
    internal static class BrokenBoard
    {
        public static void Spawn(Vector3 pos, Quaternion rot, Vector3 vel, float scale, SkinSet skin)
        {
            AudioSource.PlayClipAtPoint(SkateSounds.Snap, pos, SkatePlugin.Volume.Value);

            // The board's local x axis in world space; the two halves are pushed in opposite
            // directions along it as well as along local z.
            var nose = rot * Vector3.right;
            for (int side = 0; side < 2; side++)
            {
                // The sign picks the half: +1 starts 0.2 x scale ahead of the snap point on local
                // z, -1 the same distance behind, both lifted 0.02.
                float s = side == 0 ? 1f : -1f;
                var go = new GameObject("CWSkate_BrokenHalf");
                go.transform.SetPositionAndRotation(
                    pos + rot * new Vector3(0f, 0.02f, s * 0.2f * scale), rot);
                go.transform.localScale = Vector3.one * scale;

                // The half keeps whatever skin the board had when it snapped.
                var grip = (skin != null && skin.Grip) ? skin.Grip : SkateArt.Grip;
                // A skin with no grip or graphic material, such as Default, falls back to the
                // stock art materials.
                var graphic = (skin != null && skin.Graphic) ? skin.Graphic : SkateArt.Graphic;

                // Deck half + grip + graphic
                Part(go.transform, new Vector3(0, 0.008f, 0), new Vector3(0.21f, 0.004f, 0.39f), Quaternion.identity, grip);
                Part(go.transform, new Vector3(0, -0.001f, 0), new Vector3(0.21f, 0.014f, 0.39f), Quaternion.identity, SkateArt.Wood);
                Part(go.transform, new Vector3(0, -0.009f, 0), new Vector3(0.205f, 0.003f, 0.385f), Quaternion.identity, graphic);
                // Splinters at the break
                for (int k = 0; k < 3; k++)
                {
                    // Splinters go on the -s side of the half, at local z 0.2 to 0.24. Since the
                    // half is centred 0.2 from the snap point, this puts them back at the break.
                    Part(go.transform, new Vector3(-0.07f + k * 0.07f, 0, -s * (0.2f + 0.02f * k)),
                        new Vector3(0.035f, 0.01f, 0.05f), Quaternion.Euler(Random.Range(-25f, 25f), Random.Range(-30f, 30f), 0),
                        SkateArt.Wood);
                }
                // Truck plate at the break edge + its wheels
                Part(go.transform, new Vector3(0, -0.030f, s * 0.015f), new Vector3(0.15f, 0.022f, 0.035f), Quaternion.identity, SkateArt.Metal);
                foreach (float wx in new[] { 0.087f, -0.087f })
                    Part(go.transform, new Vector3(wx, -0.042f, s * 0.015f), new Vector3(0.054f, 0.016f, 0.054f),
                        Quaternion.Euler(0, 0, 90), SkateArt.Wheel, PrimitiveType.Cylinder);

                // This box is the half's only collider, because Part strips the primitives' own
                // colliders.
                var col = go.AddComponent<BoxCollider>();
                col.size = new Vector3(0.21f, 0.06f, 0.4f); col.center = new Vector3(0, -0.02f, 0);
                var rb = go.AddComponent<Rigidbody>();
                rb.mass = 0.8f; rb.interpolation = RigidbodyInterpolation.Interpolate;
                rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                // Example with vel zero: side 0 leaves at 1.5 along the nose axis, 2 along local z
                // and 3 up. Side 1 mirrors both horizontal terms, so the halves fly apart and
                // upward.
                rb.linearVelocity = vel + nose * (s * 1.5f) + rot * new Vector3(0f, 0f, s * 2f) + Vector3.up * 3f;
                rb.angularVelocity = Random.insideUnitSphere * 12f;
                Object.Destroy(go, 20f);
            }
        }

        private static void Part(Transform parent, Vector3 pos, Vector3 size, Quaternion r, Material mat,
            PrimitiveType type = PrimitiveType.Cube)
        {
            var g = GameObject.CreatePrimitive(type);
            var col = g.GetComponent<Collider>();
            // DestroyImmediate removes the collider at once rather than at frame end, before the
            // rigidbody is added to the parent in this same call.
            if (col) Object.DestroyImmediate(col);
            g.transform.SetParent(parent, false);
            g.transform.localPosition = pos; g.transform.localRotation = r; g.transform.localScale = size;
            // sharedMaterial uses the skin's own material rather than a per-renderer copy.
            g.GetComponent<Renderer>().sharedMaterial = mat;
        }
    }
}
