/*
 * Draws a soft, camera-facing glow quad that fades in and out around a player. Create builds a
 * quad with no collider and gives it its own copy of one lazily built shared material and texture.
 * SharedMaterial must run before the first Set, which Create ensures, because it sets the static
 * additive flag that Set reads. The caller passes a target strength to Set each frame; strength
 * eases toward it, the renderer turns off near zero, and otherwise Set moves, turns, pulses and
 * tints the quad. Hide cuts strength to zero at once instead of fading.
 */
using UnityEngine;

namespace CWSkate
{
    // Аура: плоскость-билборд с мягкой радиальной текстурой, повёрнутая к камере.
    internal class AuraHalo : MonoBehaviour
    {
        /// <summary>
        /// The halo starts with its renderer off and becomes visible only after Set raises strength
        /// above 0.01; the 1.7 scale set here is overwritten on the first visible Set.
        /// </summary>
        public static AuraHalo Create(bool localPlayer)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            go.name = "CWSkate_AuraHalo";
            var col = go.GetComponent<Collider>();
            if (col) Object.DestroyImmediate(col);
            if (localPlayer) go.layer = LocalHiddenLayer;
            go.transform.localScale = Vector3.one * 1.7f;
            var aura = go.AddComponent<AuraHalo>();
            aura.rend = go.GetComponent<MeshRenderer>();
            aura.rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            aura.rend.receiveShadows = false;
            // Each halo gets its own copy so that writing mat.color in Set tints only this halo;
            // OnDestroy frees the copy.
            aura.mat = new Material(SharedMaterial());
            aura.rend.sharedMaterial = aura.mat;
            aura.rend.enabled = false;
            return aura;
        }

        private static Material sharedMat;
        private static Texture2D tex;
        private Material mat;
        private MeshRenderer rend;
        private float strength;
        /// <summary>
        /// Three states: -1 means not yet checked, 0 or 1 cache whether the material has
        /// _BaseColor, so HasProperty runs once per halo.
        /// </summary>
        private int hasBaseColor = -1;
        private const int LocalHiddenLayer = 29;

        private static Material SharedMaterial()
        {
            // Built once and shared by all halos; HideAndDontSave keeps it out of the hierarchy
            // and alive across scene loads.
            if (sharedMat != null) return sharedMat;
            var t = Texture();
            // URP Particles/Unlit в аддитивном режиме; если его нет — Sprites/Default
            var sh = Shader.Find("Universal Render Pipeline/Particles/Unlit");
            if (sh != null && sh.isSupported)
            {
                var m = new Material(sh);
                m.SetFloat("_Surface", 1);          // Transparent
                m.SetFloat("_Blend", 2);            // Additive
                m.SetFloat("_SrcBlend", 5f);        // SrcAlpha
                m.SetFloat("_DstBlend", 1f);        // One
                m.SetFloat("_ZWrite", 0);
                m.SetFloat("_Cull", 0f);
                m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
                m.renderQueue = 3000;
                if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", t);
                m.mainTexture = t;
                sharedMat = m;
                // Set uses this flag to pick the alpha scale: 0.8 with the additive URP shader and
                // 0.45 with the Sprites/Default fallback.
                additive = true;
            }
            else
            {
                sharedMat = new Material(Shader.Find("Sprites/Default"))
                {
                    mainTexture = t,
                    renderQueue = 3000
                };
            }
            sharedMat.hideFlags = HideFlags.HideAndDontSave;
            SkatePlugin.Log.LogInfo("Aura halo shader: " + sharedMat.shader.name);
            return sharedMat;
        }

        private static bool additive;

        // Мягкое радиальное пятно: яркий центр, плавно гаснущий к краю.
        private static Texture2D Texture()
        {
            // The texture is generated once, 64×64, and clamped so the faded edge does not wrap
            // around.
            if (tex != null) return tex;
            const int S = 64;
            tex = new Texture2D(S, S, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.hideFlags = HideFlags.HideAndDontSave;
            var px = new Color[S * S];
            for (int y = 0; y < S; y++)
                for (int x = 0; x < S; x++)
                {
                    // Pixel centres map to -1..1. For example, x = 0 gives (0.5/64)*2-1 ≈ -0.98,
                    // so r is 0 at the centre, about 1 at the edge midpoints and about 1.41 at the
                    // corners, where alpha clamps to 0.
                    float fx = ((x + 0.5f) / S) * 2f - 1f, fy = ((y + 0.5f) / S) * 2f - 1f;
                    float r = Mathf.Sqrt(fx * fx + fy * fy);
                    float a = Mathf.Clamp01(1f - r);
                    a = a * a * (3f - 2f * a);   // smoothstep
                    // Alpha is the smoothstep value squared, which keeps the falloff soft. For
                    // example, r = 0.5 gives a = 0.5, smoothstep 0.5, and a final alpha of 0.25.
                    px[y * S + x] = new Color(1f, 1f, 1f, a * a);
                }
            tex.SetPixels(px);
            tex.Apply();
            return tex;
        }

        public void Set(Vector3 pos, Color color, float target, float dt)
        {
            // Strength moves by 2 per second, so a fade from 0 to 1 takes half a second.
            strength = Mathf.MoveTowards(strength, target, dt * 2f);
            rend.enabled = strength > 0.01f;
            if (!rend.enabled) return;
            transform.position = pos;
            // разворачиваем к камере
            var cam = MainCamera.instance != null ? MainCamera.instance.Cam : Camera.main;
            // The quad's forward points from the camera through the halo, which turns the quad to
            // face the viewer.
            if (cam != null) transform.rotation = Quaternion.LookRotation(transform.position - cam.transform.position);
            float pulse = 1f + Mathf.Sin(Time.time * 3f) * 0.06f;     // медленное дыхание
            // Size grows with strength, from about 1.41 near zero to 2.2 at strength 1, and then
            // varies by ±6% with the sine pulse.
            transform.localScale = Vector3.one * (1.4f + strength * 0.8f) * pulse;
            color.a = Mathf.Clamp01(strength) * (additive ? 0.8f : 0.45f);
            mat.color = color;
            if (hasBaseColor < 0) hasBaseColor = mat.HasProperty(BaseColorId) ? 1 : 0;
            if (hasBaseColor == 1) mat.SetColor(BaseColorId, color);   // _BaseColor (URP Unlit)
        }

        private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");

        public void Hide()
        {
            strength = 0f;
            if (rend) rend.enabled = false;
        }

        private void OnDestroy()
        {
            // Only the per-instance copy is destroyed; the shared material and texture stay alive.
            if (mat) Destroy(mat);
        }
    }
}
