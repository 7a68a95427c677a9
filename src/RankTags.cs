/*
 * Draws a floating rank tag over other players on each GUI repaint. A player gets a tag only if
 * they are not local, not AI, alive, set up and ready, and have a non-negative synced aura. A
 * point just above their head is projected to the screen, and two centred lines are drawn there:
 * the rank name in its rank colour, and the aura count. Players who are too far away, behind the
 * camera or hidden by terrain are skipped.
 */
using UnityEngine;

namespace CWSkate;

/// <summary>
/// Floating rank/aura tag over every other player with the mod who is within range and in view.
/// </summary>
internal static class RankTags
{
    private const float MaxDistance = 35f;

    public static void Draw()
    {
        // OnGUI runs for several event types per frame, so drawing only on Repaint keeps the tags
        // from being emitted more than once.
        if (Event.current.type != EventType.Repaint || !SkatePlugin.ShowRanks.Value)
            return;
        var handler = PlayerHandler.instance;
        var cam = MainCamera.instance;
        if (handler == null || handler.players == null || cam == null || cam.Cam == null)
            return;
        var camera = cam.Cam;
        var camPos = camera.transform.position;
        var mask = (int)HelperFunctions.GetMask(HelperFunctions.LayerType.TerrainMapMask);
        var u = Screen.height / 1080f * Mathf.Max(0.7f, SkatePlugin.HudScale.Value);

        foreach (var p in handler.players)
        {
            if (p == null || p.ai || p.IsLocal || p.data == null || p.data.dead || !p.data.playerSetUpAndReady)
                continue;
            var aura = NetSync.GetAura(p);
            if (aura < 0) // this player doesn't have the mod
                continue;
            var rag = p.refs.ragdoll;
            var head = rag.GetBodypart(BodypartType.Head);
            if (head == null)
                continue;
            var worldPos = head.transform.position + Vector3.up * 0.45f;
            var dist = Vector3.Distance(camPos, worldPos);
            if (dist > MaxDistance)
                continue;
            var screen = camera.WorldToScreenPoint(worldPos);
            if (screen.z <= 0)
                continue;
            // only when the player is roughly in the line of sight
            if (Physics.Linecast(camPos, worldPos, out var hit, mask, QueryTriggerInteraction.Ignore)
                && hit.collider.GetComponentInParent<Player>() != p)
                continue;

            // Scale is 1 at the camera and 0.55 at 35 m. Fade stays 1 up to 29 m and drops to 0 at
            // 35 m; for example, 32 m gives 0.5.
            var scale = Mathf.Lerp(1f, 0.55f, dist / MaxDistance);
            var fade = Mathf.Clamp01((MaxDistance - dist) / 6f);
            var cy = Screen.height - screen.y;
            var tier = Mathf.Max(10, (int)(24f * u * scale));
            var info = Mathf.Max(9, (int)(15f * u * scale));
            SkateHUD.Text(new Rect(screen.x - 200f, cy - tier * 2.1f, 400f, tier * 1.4f),
                Aura.RankName(aura),
                tier, Aura.RankColor(aura), TextAnchor.LowerCenter, fade);
            SkateHUD.Text(new Rect(screen.x - 200f, cy - tier * 0.75f, 400f, info * 1.4f),
                aura.ToString("N0") + " aura", info, new Color(1f, 1f, 1f, 0.75f), TextAnchor.UpperCenter, fade);
        }
    }
}
