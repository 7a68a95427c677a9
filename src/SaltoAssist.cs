using System.Collections.Generic;
using UnityEngine;

namespace CWSkate;

internal static class SaltoAssist
{
    /// <summary>
    /// Вращает всё тело вокруг оси right через таз со скоростью degPerSec (град/с).
    /// target - куда в итоге должен смотреть "верх" тела; отставание от него
    /// добирается добавкой к скорости вращения.
    /// </summary>
    public static void Spin(PlayerRagdoll rag, Vector3 right, float degPerSec, Quaternion target)
    {
        // With no ragdoll or no hip rigidbody there is no pivot, so the call does nothing.
        if (rag == null) return;
        Bodypart pel = rag.GetBodypart(BodypartType.Hip);
        if (pel == null || pel.rig == null) return;
        Vector3 pivot = pel.rig.position;
        Vector3 pelVel = pel.rig.linearVelocity;

        // угол, на который тело отстаёт от target вокруг right
        float lag = 0f;
        Bodypart head = rag.GetBodypart(BodypartType.Head);
        // With a positive spin rate the lag comes from the hip-to-head direction. With a zero or
        // negative rate, or no head, it comes from the hip's animation target.
        if (degPerSec > 0f && head != null && head.rig != null)
        {
            // во время вращения сравниваем направление таз -> голова с "верхом" цели
            Vector3 up = Vector3.ProjectOnPlane(head.rig.position - pivot, right);
            Vector3 want = Vector3.ProjectOnPlane(target * Vector3.up, right);
            // A near-zero projection means the direction lies along the axis, where SignedAngle
            // gives no usable angle.
            if (up.sqrMagnitude > 0.0001f && want.sqrMagnitude > 0.0001f)
                lag = Vector3.SignedAngle(up, want, right);
        }
        else if (pel.animationTarget != null)
        {
            Quaternion cur = pel.animationTarget.transform.rotation * Quaternion.Inverse(pel.rig.rotation);
            cur.ToAngleAxis(out float cAngle, out Vector3 cAxis);
            // ToAngleAxis yields 0..360. Folding it to -180..180 takes the short way, e.g. 350
            // becomes -10.
            if (cAngle > 180f) cAngle -= 360f;
            // A near-identity rotation gives a degenerate axis, so anything under half a degree is
            // ignored.
            if (Mathf.Abs(cAngle) > 0.5f && !float.IsNaN(cAxis.x))
                lag = cAngle * Vector3.Dot(cAxis.normalized, right);
        }

        // The correction gain is 8 per second: 30° behind adds 240 °/s. Past 112.5° it saturates
        // at ±900 °/s.
        float w = degPerSec + Mathf.Clamp(lag * 8f, -900f, 900f);
        Vector3 omega = right * (w * Mathf.Deg2Rad);
        List<Rigidbody> rbs = rag.rigList;
        for (int i = 0; i < rbs.Count; i++)
        {
            Rigidbody r = rbs[i];
            if (r == null || r.isKinematic) continue;

            // The hip is the pivot and keeps its own velocity. Every other body gets the
            // rigid-rotation velocity about it.
            if (r != pel.rig)
                r.linearVelocity = Vector3.Lerp(r.linearVelocity, pelVel + Vector3.Cross(omega, r.position - pivot), 0.6f);
            // lerp - только чтобы склеить исходную угловую скорость с рывком без щелчка
            r.angularVelocity = Vector3.Lerp(r.angularVelocity, omega, 0.6f);
        }
    }

    /// <summary>
    /// Доска приклеивается подошвами к плоскости тела: <paramref name="noseHint"/> - запасное
    /// направление носа, если ступни почти совпадают в этой плоскости.
    /// </summary>
    public static bool WeldBoard(PlayerRagdoll rag, bool goofy, Vector3 noseHint, float feetOffset,
                                 out Vector3 pos, out Quaternion rot)
    {
        pos = Vector3.zero;
        rot = Quaternion.identity;
        Bodypart fL = rag.GetBodypart(BodypartType.Foot_L);
        Bodypart fR = rag.GetBodypart(BodypartType.Foot_R);
        Bodypart hip = rag.GetBodypart(BodypartType.Hip);
        // On false, pos and rot stay at zero and identity.
        if (fL == null || fR == null || hip == null) return false;

        Vector3 front = (goofy ? fR : fL).transform.position;
        Vector3 back = (goofy ? fL : fR).transform.position;
        Vector3 center = (front + back) * 0.5f;
        Vector3 normal = hip.transform.position - center;
        // The foot midpoint must be at least 0.1 m from the hip part to define an up direction.
        if (normal.sqrMagnitude < 0.01f) return false;
        normal.Normalize();

        Vector3 fwd = Vector3.ProjectOnPlane(front - back, normal);
        // With under 8 cm of foot separation in the plane, the nose falls back to noseHint.
        if (fwd.magnitude < 0.08f) fwd = Vector3.ProjectOnPlane(noseHint, normal);
        if (fwd.sqrMagnitude < 0.0001f) return false;

        rot = Quaternion.LookRotation(fwd.normalized, normal);
        // The board sits feetOffset below the foot midpoint, along the body's up.
        pos = center - normal * feetOffset;
        return true;
    }
}
