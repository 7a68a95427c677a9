/*
 * Draws a centred, translucent panel while the records key is held. It shows the current entry's
 * aura and rank, the stored top combos, and twenty stat lines in two columns. Every value is read
 * through Progress, so it follows the per-save or shared entry that the setting selects. Layout
 * runs top to bottom with one y cursor that each block advances, and every size is multiplied by u
 * so the panel scales with screen height and HUD scale.
 */
using UnityEngine;

namespace CWSkate;

/// <summary>
/// Records screen (hold the records key): your aura (per save-file or shared, per the setting),
/// your top 5 trick combos with the run that scored every point, and your trick stats. Drawn from
/// OnGUI while the key is held and no panel or game menu is up.
/// </summary>
internal static class Records
{
    /// <summary>
    /// A one-pixel fill texture, built on the first draw and reused afterwards; HideAndDontSave
    /// keeps it out of the hierarchy and unsaved.
    /// </summary>
    private static Texture2D bg;

    public static void Draw()
    {
        if (Event.current.type != EventType.Repaint)
            return;
        if (SettingsMenu.Open || !Input.GetKey(SkatePlugin.RecordsKey.Value))
            return;
        // Nothing is shown for a player who doesn't own a board and has no aura or combos in the
        // current entry.
        if (!SkateController.Owns && Progress.Aura == 0 && Progress.TopCombos.Count == 0)
            return;
        var player = Player.localPlayer;
        // Also hidden before a local player exists, or while the local player's input is locked.
        if (player == null || player.HasLockedInput())
            return;

        var u = Screen.height / 1080f * Mathf.Max(0.7f, SkatePlugin.HudScale.Value);
        var w = 820f * u;
        var h = 720f * u;
        // At u of 1 the panel is 820 by 720, so on a 1920 by 1080 screen it starts at (550, 180).
        var panel = new Rect((Screen.width - w) / 2f, (Screen.height - h) / 2f, w, h);
        if (bg == null)
        {
            bg = new Texture2D(1, 1) { hideFlags = HideFlags.HideAndDontSave };
            bg.SetPixel(0, 0, new Color(0.05f, 0.04f, 0.08f, 0.88f));
            bg.Apply();
        }
        GUI.DrawTexture(panel, bg);

        var x = panel.x + 30f * u;
        var y = panel.y + 22f * u;
        var contentW = w - 60f * u;
        var gold = new Color(1f, 0.85f, 0.3f);
        var faded = new Color(1f, 1f, 1f, 0.6f);

        SkateHUD.Text(new Rect(x, y, contentW, 44f * u), Lang.T("РЕКОРДЫ", "RECORDS"),
            (int)(34f * u), gold, TextAnchor.MiddleLeft, 1f);
        // Drawn on the title's row but right-aligned, so the scope label sits opposite the heading
        // without taking its own line.
        SkateHUD.Text(new Rect(x, y + 8f * u, contentW, 30f * u),
            SkatePlugin.AuraPerSaveFile.Value ? Lang.T("это сохранение", "this save file") : Lang.T("все сохранения", "all saves"),
            (int)(17f * u), faded, TextAnchor.MiddleRight, 1f);
        y += 52f * u;

        var aura = Progress.Aura;
        SkateHUD.Text(new Rect(x, y, contentW, 36f * u),
            Lang.T("АУРА ", "AURA ") + aura.ToString("N0") + "   " + Aura.RankName(aura), (int)(26f * u), Aura.RankColor(aura), TextAnchor.MiddleLeft, 1f);
        y += 46f * u;

        SkateHUD.Text(new Rect(x, y, contentW, 28f * u), Lang.T("ЛУЧШИЕ КОМБО", "BEST COMBOS"), (int)(20f * u), gold, TextAnchor.MiddleLeft, 1f);
        y += 30f * u;
        var top = Progress.TopCombos;
        if (top.Count == 0)
        {
            SkateHUD.Text(new Rect(x, y, contentW, 26f * u),
                Lang.T("Пока пусто. Сделай пару трюков!", "Nothing yet. Land some tricks!"), (int)(18f * u), faded, TextAnchor.MiddleLeft, 1f);
            y += 30f * u;
        }
        // Progress keeps this list sorted by value, highest first, and trimmed to TopCount, so the
        // index plus one is the rank shown. Each row advances 44 units, taller than the 26-unit
        // score label, leaving room for the combo text.
        for (var i = 0; i < top.Count; i++)
        {
            SkateHUD.Text(new Rect(x, y, 170f * u, 26f * u), $"{i + 1}.  {top[i].Key:N0}",
                (int)(19f * u), Color.white, TextAnchor.MiddleLeft, 1f);
            SkateHUD.Text(new Rect(x + 175f * u, y + 1f * u, contentW - 175f * u, 44f * u), top[i].Value,
                (int)(15f * u), faded, TextAnchor.MiddleLeft, 1f);
            y += 44f * u;
        }

        y += 10f * u;
        SkateHUD.Text(new Rect(x, y, contentW, 28f * u), Lang.T("СТАТИСТИКА", "STATS"), (int)(20f * u), gold, TextAnchor.MiddleLeft, 1f);
        y += 32f * u;
        // two columns so the page stays short
        string[] left =
        {
            Lang.T("Комбо   ", "Combos landed   ") + Progress.Stat("combos").ToString("N0"),
            Lang.T("Трюков   ", "Tricks done   ") + Progress.Stat("tricks").ToString("N0"),
            Lang.T("Флипов   ", "Flips   ") + Progress.Stat("flips").ToString("N0"),
            Lang.T("Сальто   ", "Front / backflips   ") + Progress.Stat("saltos").ToString("N0"),
            Lang.T("Падений   ", "Bails   ") + Progress.Stat("bails").ToString("N0"),
            Lang.T("Врезаний в монстров   ", "Monster bonks   ") + Progress.Stat("bonks").ToString("N0"),
            Lang.T("Ударов по монстрам   ", "Monsters smacked   ") + Progress.Stat("smacks").ToString("N0"),
            Lang.T("Побегов от монстров   ", "Monster escapes   ") + Progress.Stat("escapes").ToString("N0"),
            Lang.T("Раз опустили   ", "Times humbled   ") + Progress.Stat("humbled").ToString("N0"),
            Lang.T("Танцев на доске   ", "Board dances   ") + Progress.Stat("dances").ToString("N0"),
        };
        // Stats missing from the entry read as 0 through Progress.Stat. The _ms entries are in
        // milliseconds and dist is in metres; the helpers below format both.
        string[] right =
        {
            Lang.T("Хиппи-джампов   ", "Hippie jumps   ") + Progress.Stat("hippies").ToString("N0"),
            Lang.T("Гриндов по монстрам   ", "Monster grinds   ") + Progress.Stat("monster_grinds").ToString("N0"),
            Lang.T("Паровозиков   ", "Skate trains   ") + Progress.Stat("trains").ToString("N0"),
            Lang.T("Сломано досок   ", "Boards broken   ") + Progress.Stat("boards_broken").ToString("N0"),
            Lang.T("Дольше всего в воздухе   ", "Longest air   ") + Seconds(Progress.Stat("air_ms")),
            Lang.T("Самый долгий гринд   ", "Longest grind   ") + Seconds(Progress.Stat("grind_ms")),
            Lang.T("Самый долгий мэнуал   ", "Longest manual   ") + Seconds(Progress.Stat("manual_ms")),
            Lang.T("Самое большое вращение   ", "Biggest spin   ") + Progress.Stat("spin") + "°",
            Lang.T("Самый долгий полёт на ракете   ", "Longest rocket ride   ") + Seconds(Progress.Stat("rocket_ms")),
            Lang.T("Проехано   ", "Distance skated   ") + Distance(Progress.Stat("dist")),
        };
        // Walks both columns together, one 28-unit row per index; the length checks let the two
        // columns have different lengths.
        for (var i = 0; i < Mathf.Max(left.Length, right.Length); i++)
        {
            if (i < left.Length)
                SkateHUD.Text(new Rect(x, y, contentW / 2f, 26f * u), left[i], (int)(18f * u), Color.white, TextAnchor.MiddleLeft, 1f);
            if (i < right.Length)
                SkateHUD.Text(new Rect(x + contentW / 2f, y, contentW / 2f, 26f * u), right[i], (int)(18f * u), Color.white, TextAnchor.MiddleLeft, 1f);
            y += 28f * u;
        }
    }

    /// <summary>
    /// Converts milliseconds to seconds with one decimal; for example, 1234 gives 1.2 s.
    /// </summary>
    private static string Seconds(long ms) => (ms / 1000f).ToString("0.0") + Lang.T(" с", " s");
    /// <summary>
    /// Below 1000 it shows whole metres, and from 1000 up it switches to kilometres; for example,
    /// 999 gives 999 m and 1500 gives 1.5 km.
    /// </summary>
    private static string Distance(long m) => m < 1000 ? m + Lang.T(" м", " m") : (m / 1000f).ToString("0.0") + Lang.T(" км", " km");
}
