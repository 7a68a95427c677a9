using UnityEngine;

namespace CWSkate
{
    // Particle effects: explosions, the insurance burst, the rocket's flame and smoke. One-shot
    // effects clean themselves up; the rocket's stay on the nozzle and the board sets their rate.
    internal static class SkateFx
    {
        /// <summary>
        /// Fireball, smoke and flying sparks at pos, sized by power (1 = a fuel can). Gone after 4 s.
        /// </summary>
        public static void Explosion(Vector3 pos, float power)
        {
            power = Mathf.Clamp(power, 0.3f, 4f);
            var go = new GameObject("CWSkate_Explosion");
            go.transform.position = pos;

            var fire = Particles("CWSkate_ExplosionFire", go.transform, true);
            var m = fire.main;
            m.startLifetime = new ParticleSystem.MinMaxCurve(0.35f, 0.8f);
            m.startSpeed = new ParticleSystem.MinMaxCurve(2f * power, 7f * power);
            m.startSize = new ParticleSystem.MinMaxCurve(0.4f * power, 1.1f * power);
            m.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.9f, 0.4f), new Color(1f, 0.45f, 0.1f));
            m.gravityModifier = -0.2f;
            var sh = fire.shape; sh.shapeType = ParticleSystemShapeType.Sphere; sh.radius = 0.3f * power;
            Fade(fire, new Color(1f, 0.85f, 0.4f), new Color(0.6f, 0.08f, 0.02f), 1f);
            fire.Emit(Count(60f * power));

            // Smoke is the first thing dropped in low performance mode.
            if (!Perf.Low)
            {
                var smoke = Particles("CWSkate_ExplosionSmoke", go.transform, false);
                m = smoke.main;
                m.startLifetime = new ParticleSystem.MinMaxCurve(1.2f, 2.5f);
                m.startSpeed = new ParticleSystem.MinMaxCurve(0.8f * power, 2.5f * power);
                m.startSize = new ParticleSystem.MinMaxCurve(0.8f * power, 1.8f * power);
                m.startColor = new Color(0.25f, 0.24f, 0.23f, 0.7f);
                m.gravityModifier = -0.05f;
                sh = smoke.shape; sh.shapeType = ParticleSystemShapeType.Sphere; sh.radius = 0.4f * power;
                Fade(smoke, new Color(0.3f, 0.29f, 0.28f), new Color(0.15f, 0.15f, 0.15f), 0.7f);
                smoke.Emit(Count(25f * power));
            }

            var sparks = Particles("CWSkate_ExplosionSparks", go.transform, true);
            m = sparks.main;
            m.startLifetime = new ParticleSystem.MinMaxCurve(0.4f, 1f);
            m.startSpeed = new ParticleSystem.MinMaxCurve(6f * power, 14f * power);
            m.startSize = new ParticleSystem.MinMaxCurve(0.03f, 0.07f);
            m.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.95f, 0.6f), new Color(1f, 0.6f, 0.2f));
            m.gravityModifier = 1f;
            sh = sparks.shape; sh.shapeType = ParticleSystemShapeType.Sphere; sh.radius = 0.2f;
            Stretch(sparks);
            sparks.Emit(Count(40f * power));

            Object.Destroy(go, 4f);
        }

        /// <summary>The insurance policy saving a life: gold and green sparkles floating up. Gone after 3 s.</summary>
        public static void TotemBurst(Vector3 pos)
        {
            var go = new GameObject("CWSkate_TotemBurst");
            go.transform.position = pos;
            var ps = Particles("CWSkate_TotemSparkles", go.transform, true);
            var m = ps.main;
            m.startLifetime = new ParticleSystem.MinMaxCurve(0.8f, 1.6f);
            m.startSpeed = new ParticleSystem.MinMaxCurve(2f, 5f);
            m.startSize = new ParticleSystem.MinMaxCurve(0.05f, 0.12f);
            m.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.85f, 0.25f), new Color(0.45f, 1f, 0.35f));
            m.gravityModifier = -0.3f;
            var sh = ps.shape; sh.shapeType = ParticleSystemShapeType.Sphere; sh.radius = 0.3f;
            Fade(ps, Color.white, Color.white, 1f);
            ps.Emit(Count(70f));
            Object.Destroy(go, 3f);
        }

        /// <summary>
        /// The rocket's flame on the nozzle, pointing along its forward. Emits nothing until the
        /// board sets its rate.
        /// </summary>
        public static ParticleSystem Flame(Transform nozzle)
        {
            var ps = Particles("CWSkate_RocketFlame", nozzle, true);
            var m = ps.main;
            m.loop = true;
            m.startLifetime = new ParticleSystem.MinMaxCurve(0.08f, 0.16f);
            m.startSpeed = new ParticleSystem.MinMaxCurve(4f, 7f);
            m.startSize = new ParticleSystem.MinMaxCurve(0.05f, 0.11f);
            m.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.95f, 0.7f), new Color(1f, 0.6f, 0.15f));
            m.maxParticles = Count(300f);
            var sh = ps.shape; sh.shapeType = ParticleSystemShapeType.Cone; sh.angle = 8f; sh.radius = 0.02f;
            Fade(ps, new Color(1f, 0.8f, 0.35f), new Color(0.8f, 0.1f, 0.02f), 1f);
            ps.Play();
            return ps;
        }

        /// <summary>Grey smoke behind the flame. Emits nothing until the board sets its rate.</summary>
        public static ParticleSystem Smoke(Transform nozzle)
        {
            var ps = Particles("CWSkate_RocketSmoke", nozzle, false);
            var m = ps.main;
            m.loop = true;
            m.startLifetime = new ParticleSystem.MinMaxCurve(0.8f, 1.4f);
            m.startSpeed = new ParticleSystem.MinMaxCurve(1f, 2f);
            m.startSize = new ParticleSystem.MinMaxCurve(0.12f, 0.3f);
            m.startColor = new Color(0.4f, 0.4f, 0.4f, 0.5f);
            m.gravityModifier = -0.03f;
            m.maxParticles = Count(120f);
            var sh = ps.shape; sh.shapeType = ParticleSystemShapeType.Cone; sh.angle = 15f; sh.radius = 0.03f;
            Fade(ps, new Color(0.45f, 0.45f, 0.45f), new Color(0.3f, 0.3f, 0.3f), 0.5f);
            ps.Play();
            return ps;
        }

        /// <summary>
        /// The flame's bright core: a glowing stretched sphere on the nozzle, no collider, no
        /// shadow. The board scales and shows it.
        /// </summary>
        public static Transform FlameCore(Transform nozzle)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.name = "CWSkate_FlameCore";
            var col = go.GetComponent<Collider>();
            if (col) Object.DestroyImmediate(col);
            go.transform.SetParent(nozzle, false);
            go.transform.localPosition = new Vector3(0f, 0f, 0.09f);
            go.transform.localScale = new Vector3(0.05f, 0.05f, 0.18f);
            var r = go.GetComponent<Renderer>();
            r.sharedMaterial = CoreMat();
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            return go.transform;
        }

        // ---------- Shared pieces ----------

        /// <summary>Particle count scaled for performance mode, at least 1.</summary>
        internal static int Count(float n) => Mathf.Max(1, Mathf.RoundToInt(n * Perf.ParticleMul));

        /// <summary>
        /// A particle system on a new child object: world space, no emission of its own, soft dot
        /// particles, additive (glow) or alpha blended (smoke).
        /// </summary>
        internal static ParticleSystem Particles(string name, Transform parent, bool additive)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var ps = go.AddComponent<ParticleSystem>();
            var m = ps.main;
            m.loop = false;
            m.simulationSpace = ParticleSystemSimulationSpace.World;
            m.maxParticles = 400;
            var e = ps.emission; e.rateOverTime = 0f;
            var r = go.GetComponent<ParticleSystemRenderer>();
            r.sharedMaterial = ParticleMat(additive);
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            return ps;
        }

        /// <summary>Sparks are drawn as streaks along their motion.</summary>
        internal static void Stretch(ParticleSystem ps)
        {
            var r = ps.GetComponent<ParticleSystemRenderer>();
            r.renderMode = ParticleSystemRenderMode.Stretch;
            r.lengthScale = 3f;
        }

        /// <summary>Colour from start to end over each particle's life, alpha from alpha to 0.</summary>
        internal static void Fade(ParticleSystem ps, Color start, Color end, float alpha)
        {
            var g = new Gradient();
            g.SetKeys(
                new[] { new GradientColorKey(start, 0f), new GradientColorKey(end, 1f) },
                new[] { new GradientAlphaKey(alpha, 0f), new GradientAlphaKey(alpha, 0.6f), new GradientAlphaKey(0f, 1f) });
            var col = ps.colorOverLifetime;
            col.enabled = true;
            col.color = g;
        }

        private static Material additiveMat, blendMat, coreMat;
        private static Texture2D dot;

        // URP's particle shader, additive or alpha blended, with Sprites/Default as the fallback.
        private static Material ParticleMat(bool additive)
        {
            if (additive && additiveMat) return additiveMat;
            if (!additive && blendMat) return blendMat;
            Material m;
            var sh = Shader.Find("Universal Render Pipeline/Particles/Unlit");
            if (sh != null && sh.isSupported)
            {
                m = new Material(sh);
                m.SetFloat("_Surface", 1);                     // Transparent
                m.SetFloat("_Blend", additive ? 2 : 0);        // Additive or Alpha
                m.SetFloat("_SrcBlend", 5f);                   // SrcAlpha
                m.SetFloat("_DstBlend", additive ? 1f : 10f);  // One or OneMinusSrcAlpha
                m.SetFloat("_ZWrite", 0);
                m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
                if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", Dot());
            }
            else m = new Material(Shader.Find("Sprites/Default"));
            m.mainTexture = Dot();
            m.renderQueue = 3000;
            m.name = additive ? "CWSkate_FxAdditive" : "CWSkate_FxSmoke";
            m.hideFlags = HideFlags.DontUnloadUnusedAsset;
            if (additive) additiveMat = m; else blendMat = m;
            return m;
        }

        // Unlit, bright orange-white, for the flame core.
        private static Material CoreMat()
        {
            if (coreMat) return coreMat;
            var sh = Shader.Find("Universal Render Pipeline/Unlit");
            if (sh == null || !sh.isSupported) sh = Shader.Find("Unlit/Color");
            coreMat = new Material(sh) { color = new Color(1f, 0.8f, 0.4f), name = "CWSkate_FlameCore" };
            coreMat.hideFlags = HideFlags.DontUnloadUnusedAsset;
            return coreMat;
        }

        // A soft round particle: white, alpha falling smoothly from the centre to the edge.
        private static Texture2D Dot()
        {
            if (dot) return dot;
            const int S = 32;
            dot = new Texture2D(S, S, TextureFormat.RGBA32, false) { name = "CWSkate_FxDot", wrapMode = TextureWrapMode.Clamp };
            var px = new Color[S * S];
            for (int y = 0; y < S; y++)
                for (int x = 0; x < S; x++)
                {
                    float fx = (x + 0.5f) / S * 2f - 1f, fy = (y + 0.5f) / S * 2f - 1f;
                    float a = Mathf.Clamp01(1f - Mathf.Sqrt(fx * fx + fy * fy));
                    px[y * S + x] = new Color(1f, 1f, 1f, a * a * (3f - 2f * a));
                }
            dot.SetPixels(px);
            dot.Apply();
            dot.hideFlags = HideFlags.DontUnloadUnusedAsset;
            return dot;
        }
    }
}
