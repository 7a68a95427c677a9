using UnityEngine;

namespace CWSkate
{
    // Glowing tracks behind the four wheels in the rider's aura rank colour. The owner calls Tick
    // every frame; the trails fade in and out instead of popping.
    internal class WheelTrails : MonoBehaviour
    {
        private TrailRenderer[] trails;
        private float fade;
        private bool wasOn;
        private static Material mat;

        /// <summary>
        /// Adds the trails to a board: one under each wheel where it meets the ground, on the
        /// board's model so they follow its pose. They start hidden.
        /// </summary>
        public static WheelTrails Attach(BoardVisual board)
        {
            var wt = board.gameObject.AddComponent<WheelTrails>();
            var list = new System.Collections.Generic.List<TrailRenderer>();
            // The wheels sit at ±0.087 across and ±0.215 along; WheelDrop is the drop from the
            // deck's centre to the bottom of a wheel.
            foreach (float fz in new[] { 0.215f, -0.215f })
                foreach (float fx in new[] { 0.087f, -0.087f })
                {
                    var go = new GameObject("CWSkate_WheelTrail");
                    go.transform.SetParent(board.model, false);
                    go.transform.localPosition = new Vector3(fx, -BoardVisual.WheelDrop + 0.004f, fz);
                    var tr = go.AddComponent<TrailRenderer>();
                    tr.sharedMaterial = Mat();
                    tr.time = 0.45f;
                    tr.startWidth = 0.035f;
                    tr.endWidth = 0f;
                    tr.minVertexDistance = 0.05f;
                    tr.emitting = false;
                    tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    tr.receiveShadows = false;
                    list.Add(tr);
                }
            wt.trails = list.ToArray();
            return wt;
        }

        /// <summary>
        /// One frame: the trails emit only while on and fade in (0.25 s) or out (0.5 s). The
        /// colour is the rank colour (already cycling at the top rank), or a flickering fire on
        /// the pro board.
        /// </summary>
        public void Tick(bool on, Color rank, float dt, bool proBoard)
        {
            // A trail that starts again drops its old points, so it draws no streak from where
            // it last stopped.
            bool restart = on && !wasOn;
            wasOn = on;
            fade = Mathf.MoveTowards(fade, on ? 1f : 0f, dt * (on ? 4f : 2f));
            var c = proBoard
                ? Color.Lerp(new Color(1f, 0.55f, 0.05f), new Color(1f, 0.12f, 0.02f), 0.5f + 0.5f * Mathf.Sin(Time.time * 9f))
                : rank;
            var head = c; head.a = 0.75f * fade;
            var tail = c; tail.a = 0f;
            float life = Perf.Low ? 0.25f : 0.45f;
            foreach (var tr in trails)
            {
                if (restart) tr.Clear();
                tr.emitting = on;
                tr.time = life;
                tr.startColor = head;
                tr.endColor = tail;
            }
        }

        // Additive glow without a texture, so the trail's own colours show as they are.
        private static Material Mat()
        {
            if (mat) return mat;
            var sh = Shader.Find("Universal Render Pipeline/Particles/Unlit");
            if (sh != null && sh.isSupported)
            {
                mat = new Material(sh);
                mat.SetFloat("_Surface", 1);        // Transparent
                mat.SetFloat("_Blend", 2);          // Additive
                mat.SetFloat("_SrcBlend", 5f);      // SrcAlpha
                mat.SetFloat("_DstBlend", 1f);      // One
                mat.SetFloat("_ZWrite", 0);
                mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            }
            else mat = new Material(Shader.Find("Sprites/Default"));
            mat.renderQueue = 3000;
            mat.name = "CWSkate_WheelTrail";
            mat.hideFlags = HideFlags.DontUnloadUnusedAsset;
            return mat;
        }
    }
}
