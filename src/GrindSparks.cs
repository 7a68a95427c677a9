using UnityEngine;

namespace CWSkate
{
    // Sparks from under the board on a rail. One emitter per rider, moved each frame to the
    // contact point; off means a rate of zero, so sparks already flying finish their arc.
    internal class GrindSparks : MonoBehaviour
    {
        private ParticleSystem ps;

        public static GrindSparks Create()
        {
            var go = new GameObject("CWSkate_GrindSparks");
            var gs = go.AddComponent<GrindSparks>();
            gs.ps = SkateFx.Particles("CWSkate_GrindSparkEmitter", go.transform, true);
            // The emitter leans 15° up from the spray direction, so sparks arc before they fall.
            gs.ps.transform.localRotation = Quaternion.Euler(-15f, 0f, 0f);
            var m = gs.ps.main;
            m.loop = true;
            m.startLifetime = new ParticleSystem.MinMaxCurve(0.2f, 0.45f);
            m.startSpeed = new ParticleSystem.MinMaxCurve(2.5f, 6f);
            m.startSize = new ParticleSystem.MinMaxCurve(0.015f, 0.035f);
            m.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.95f, 0.6f), new Color(1f, 0.55f, 0.15f));
            m.gravityModifier = 1.2f;
            m.maxParticles = SkateFx.Count(200f);
            var sh = gs.ps.shape; sh.shapeType = ParticleSystemShapeType.Cone; sh.angle = 30f; sh.radius = 0.03f;
            SkateFx.Stretch(gs.ps);
            SkateFx.Fade(gs.ps, new Color(1f, 0.9f, 0.5f), new Color(1f, 0.3f, 0.05f), 1f);
            gs.ps.Play();
            return gs;
        }

        /// <summary>
        /// Moves the emitter to pos facing dir. While on it sprays rate sparks per second, scaled
        /// for performance mode; off sets the rate to 0.
        /// </summary>
        public void Set(bool on, Vector3 pos, Vector3 dir, float rate)
        {
            transform.position = pos;
            if (dir.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(dir);
            var e = ps.emission;
            e.rateOverTime = on ? rate * Perf.ParticleMul : 0f;
            if (on && !ps.isPlaying) ps.Play();
        }
    }
}
