/*
 * Shows an in-game settings window, drawn with Unity IMGUI, that groups the plugin's BepInEx
 * config entries into tabs by section and draws a control for each entry according to its setting
 * type. Tick opens and closes it from the menu key or Escape. SetOpen turns auto-save off while
 * the window is open, saves once on close, and rebuilds the tab lists through Collect on each
 * opening. Draw runs during the GUI pass: it scales by screen height, builds the styles, handles a
 * pending key rebind, and then passes layout to DrawWindow for the tab grid, the current tab's
 * entries, aura and developer tools and the reset and close buttons. Two Harmony patches keep the
 * game from reading input or capturing the cursor while Open is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using Zorro.Core;

namespace CWSkate;

internal static class SettingsMenu
{
    /// <summary>
    /// Read by both Harmony patches and ShowCursor; only SetOpen assigns it, which keeps the
    /// auto-save switch paired with the open state.
    /// </summary>
    public static bool Open { get; private set; }
    /// <summary>
    /// Starts zero-width so the first Draw centres it; after that it holds the rect returned by
    /// GUI.Window, including any drag.
    /// </summary>
    private static Rect window = new(0, 0, 0, 0);
    private static Vector2 scroll;
    /// <summary>
    /// Index into sections, shared across openings; Collect clamps it because the list can shrink
    /// when the Dev section is hidden.
    /// </summary>
    private static int tab;
    private static List<string> sections;
    /// <summary>
    /// Section name mapped to its entries in config enumeration order; null until the first
    /// Collect, which Draw checks for.
    /// </summary>
    private static Dictionary<string, List<ConfigEntryBase>> entries;

    /// <summary>
    /// Serves as a whitelist, since Collect skips any section not listed here, and as the Russian
    /// fallback label passed to Lang.Section; the number before the dot sets tab order.
    /// </summary>
    private static readonly Dictionary<string, string> SectionNames = new()
    {
        { "1. Keys", "Клавиши" }, { "2. Riding", "Езда" }, { "3. Air", "Прыжки" }, { "4. Grinds", "Гринды" },
        { "5. Bails", "Падения" }, { "6. Trampoline", "Батут" }, { "7. Camera", "Камера" },
        { "8. Aura", "Аура" }, { "9. HUD & Sound", "Интерфейс и звук" }, { "10. Shop", "Магазин" },
        { "11. Skin", "Скин" }, { "12. Combat", "Удар доской" }, { "13. Video", "Видео и комменты" },
        { "14. Dev", "Разработчик" }
    };

    public static void Tick()
    {
        // Escape closes the window only when no rebind is pending, because in that state Draw uses
        // Escape to cancel the rebind instead.
        if (Input.GetKeyDown(SkatePlugin.MenuKey.Value) || (Open && waitingKey == null && Input.GetKeyDown(KeyCode.Escape)))
            SetOpen(!Open);
    }

    private static void SetOpen(bool open)
    {
        // Returning on no change stops a repeated close from saving twice and a repeated open from
        // re-collecting.
        if (open == Open) return;
        Open = open;
        // Clears any pending rebind so reopening never resumes an old key capture.
        waitingKey = null;
        var cfg = SkatePlugin.Cfg;
        if (open)
        {
            // With SaveOnConfigSet off, slider drags change values in memory without writing the
            // file on every change; the single Save on close writes them all.
            cfg.SaveOnConfigSet = false;
            Collect();
        }
        else
        {
            cfg.SaveOnConfigSet = true;
            cfg.Save();
        }
    }

    private static void Collect()
    {
        entries = [];
        // Enumerating the ConfigFile yields definition/entry pairs; the definition's section picks
        // the tab.
        foreach (var kv in SkatePlugin.Cfg)
        {
            var section = kv.Key.Section;
            if (!SectionNames.ContainsKey(section)) continue;
            // The Dev section is dropped unless DevTools is on, so its tab and its entries appear
            // only in that case.
            if (section == "14. Dev" && !SkatePlugin.DevTools.Value) continue;
            if (!entries.TryGetValue(section, out var list)) entries[section] = list = [];
            list.Add(kv.Value);
        }
        // Sorts by the number before the first dot, so "10. Shop" comes after "9. HUD & Sound"
        // where string order would put it after "1. Keys"; a key whose prefix doesn't parse gets
        // 99 and goes last.
        sections = entries.Keys.OrderBy(k => int.TryParse(k.Split('.')[0], out var n) ? n : 99).ToList();
        // Keeps tab within range after the list changes; with no sections it becomes 0 and
        // DrawWindow's Count check skips the body.
        tab = Mathf.Clamp(tab, 0, Mathf.Max(0, sections.Count - 1));
    }

    // ---------- СТИЛИ ----------

    private static GUIStyle winStyle, labelStyle, descStyle, headerStyle, buttonStyle, tabStyle, tabOnStyle;
    private static Texture2D bgTex, tabTex, tabOnTex, btnTex;

    /// <summary>
    /// One-pixel texture that styles stretch into a flat colour; HideAndDontSave keeps it out of
    /// the hierarchy and stops scene loads from unloading it.
    /// </summary>
    private static Texture2D Tex(Color c)
    {
        var t = new Texture2D(1, 1); t.SetPixel(0, 0, c); t.Apply(); t.hideFlags = HideFlags.HideAndDontSave;
        return t;
    }

    /// <summary>
    /// Builds the styles and textures on the first call only (guarded by winStyle), then on every
    /// call rescales font sizes by s.
    /// </summary>
    private static void Styles(float s)
    {
        if (winStyle == null)
        {
            bgTex = Tex(new Color(0.07f, 0.06f, 0.09f, 0.96f));
            tabTex = Tex(new Color(0.18f, 0.16f, 0.22f, 1f));
            tabOnTex = Tex(new Color(0.95f, 0.30f, 0.60f, 1f));
            btnTex = Tex(new Color(0.25f, 0.22f, 0.30f, 1f));

            winStyle = new GUIStyle(GUI.skin.window) { fontStyle = FontStyle.Bold };
            winStyle.normal.background = bgTex; winStyle.onNormal.background = bgTex;
            winStyle.normal.textColor = new Color(1f, 0.85f, 0.30f);
            winStyle.onNormal.textColor = new Color(1f, 0.85f, 0.30f);
            labelStyle = new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold };
            labelStyle.normal.textColor = Color.white;
            descStyle = new GUIStyle(GUI.skin.label) { wordWrap = true };
            descStyle.normal.textColor = new Color(0.75f, 0.75f, 0.80f);
            headerStyle = new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft };
            headerStyle.normal.textColor = new Color(1f, 0.85f, 0.30f);
            buttonStyle = new GUIStyle(GUI.skin.button);
            buttonStyle.normal.background = btnTex; buttonStyle.hover.background = tabTex;
            buttonStyle.normal.textColor = Color.white; buttonStyle.hover.textColor = Color.white;
            tabStyle = new GUIStyle(buttonStyle);
            tabStyle.normal.background = tabTex;
            tabOnStyle = new GUIStyle(buttonStyle);
            tabOnStyle.normal.background = tabOnTex; tabOnStyle.hover.background = tabOnTex;
            tabOnStyle.fontStyle = FontStyle.Bold;
        }
        // Base size 16 for labels and buttons: s = 1 gives 16, s = 0.6 gives 9.6, which rounds to
        // 10.
        int f = Mathf.RoundToInt(16 * s);
        winStyle.fontSize = Mathf.RoundToInt(20 * s);
        labelStyle.fontSize = f; descStyle.fontSize = Mathf.RoundToInt(13 * s);
        headerStyle.fontSize = Mathf.RoundToInt(18 * s);
        buttonStyle.fontSize = f; tabStyle.fontSize = Mathf.RoundToInt(14 * s);
        tabOnStyle.fontSize = Mathf.RoundToInt(14 * s);
    }

    /// <summary>
    /// Set by a KeyCode entry's button in DrawEntry and consumed by Draw; tab switches and SetOpen
    /// clear it.
    /// </summary>
    private static ConfigEntryBase waitingKey;   // ждём нажатия новой клавиши
    /// <summary>
    /// Deadlines in unscaled time for the two-click resets: a first click stores now + 3 s, and a
    /// second click before then performs the reset; timeScale doesn't affect them.
    /// </summary>
    private static float resetAuraArmed, resetAllArmed;

    public static void Draw()
    {
        if (!Open) return;
        if (entries == null) Collect();
        // Scale relative to 1080p, clamped: 720 gives 0.667, 2160 gives 2.0, and 480 would give
        // 0.444 and is raised to 0.6.
        float s = Mathf.Clamp(Screen.height / 1080f, 0.6f, 2.0f);
        Styles(s);

        // The rebind press is handled before GUI.Window so the window's controls never see it;
        // KeyDown events without a key code are ignored so they don't end the capture.
        if (waitingKey != null && Event.current.type == EventType.KeyDown && Event.current.keyCode != KeyCode.None)
        {
            // Escape cancels the capture and leaves the old key in place; any other key becomes
            // the new value.
            if (Event.current.keyCode != KeyCode.Escape) waitingKey.BoxedValue = Event.current.keyCode;
            waitingKey = null; Event.current.Use();
        }

        // Size is capped to the screen minus a 40 px margin: at 1920x1080 and s = 1 this gives 900
        // by 760.
        float w = Mathf.Min(900f * s, Screen.width - 40);
        float h = Mathf.Min(760f * s, Screen.height - 40);
        // Recentres on the first draw or when the scaled width changes, for example after a
        // resolution change; otherwise the dragged position is kept. A change in height alone
        // doesn't recentre.
        if (window.width < 10 || window.width != w)
            window = new Rect((Screen.width - w) / 2f, (Screen.height - h) / 2f, w, h);
        ShowCursor();
        window = GUI.Window(0x5CA7E, window, DrawWindow, Lang.T("CW SKATE — НАСТРОЙКИ", "CW SKATE — SETTINGS"), winStyle);
    }

    public static void ShowCursor()
    {
        if (!Open) return;
        if (Cursor.lockState != CursorLockMode.None) Cursor.lockState = CursorLockMode.None;
        if (!Cursor.visible) Cursor.visible = true;
    }

    /// <summary>
    /// Recomputes the same scale as Draw because GUI.Window calls this as a callback with only the
    /// id.
    /// </summary>
    private static void DrawWindow(int id)
    {
        float s = Mathf.Clamp(Screen.height / 1080f, 0.6f, 2.0f);
        GUILayout.Space(8 * s);
        // сетка вкладок
        int perRow = 5;
        // Lays tabs out five per row while row*5 < Count: 14 sections give rows of 5, 5 and 4, and
        // 13 (Dev hidden) give 5, 5 and 3.
        for (int row = 0; row * perRow < sections.Count; row++)
        {
            GUILayout.BeginHorizontal();
            for (int i = row * perRow; i < Mathf.Min(sections.Count, row * perRow + perRow); i++)
            {
                // Label comes from Lang.Section with the section key and its Russian name, falling
                // back to the key itself.
                if (GUILayout.Button(Lang.Section(sections[i], SectionNames.TryGetValue(sections[i], out var n) ? n : sections[i]), i == tab ? tabOnStyle : tabStyle, GUILayout.Height(32 * s)))
                {
                    // A tab switch resets scroll and cancels key capture so a rebind can't land on
                    // an entry that is no longer shown.
                    tab = i; scroll = Vector2.zero; waitingKey = null;
                }
            }
            GUILayout.EndHorizontal();
        }
        GUILayout.Space(8 * s);

        scroll = GUILayout.BeginScrollView(scroll);
        if (sections.Count > 0)
        {
            var section = sections[tab];
            foreach (var e in entries[section]) DrawEntry(e, s);
            // The Aura and Dev tabs get their extra tools below their config entries.
            if (section == "8. Aura") DrawAuraTools(s);
            if (section == "14. Dev") DrawDevTools(s);
        }
        GUILayout.EndScrollView();

        // низ
        GUILayout.Space(6 * s);
        GUILayout.BeginHorizontal();
        // Restores defaults for the current tab only; with auto-save off, they reach the file on
        // close.
        if (GUILayout.Button(Lang.T("Сбросить вкладку", "Reset tab"), buttonStyle, GUILayout.Height(34 * s)))
            foreach (var e in entries[sections[tab]]) e.BoxedValue = e.DefaultValue;
        // The first click arms the button for 3 seconds and shows it in the highlighted style with
        // a question; a click within that time resets every collected entry in all tabs, so
        // sections outside SectionNames, and Dev when hidden, stay as they are.
        bool armed = Time.unscaledTime < resetAllArmed;
        if (GUILayout.Button(armed ? Lang.T("Точно сбросить всё?", "Really reset everything?") : Lang.T("Сбросить всё", "Reset all"), armed ? tabOnStyle : buttonStyle, GUILayout.Height(34 * s)))
        {
            if (armed) { foreach (var list in entries.Values) foreach (var e in list) e.BoxedValue = e.DefaultValue; resetAllArmed = 0f; }
            else resetAllArmed = Time.unscaledTime + 3f;
        }
        GUILayout.FlexibleSpace();
        // Closes through SetOpen, so the file is saved here too.
        if (GUILayout.Button(Lang.T("Закрыть", "Close"), buttonStyle, GUILayout.Width(160 * s), GUILayout.Height(34 * s))) SetOpen(false);
        GUILayout.EndHorizontal();

        // Dragging works only in the top strip, 30*s tall; the 10000 width covers the title bar at
        // any window size.
        GUI.DragWindow(new Rect(0, 0, 10000, 30 * s));
    }

    /// <summary>
    /// One row per entry: name label, a control chosen by SettingType, a reset arrow when the value
    /// differs from its default, then the description. The skin entry is replaced by the picker.
    /// </summary>
    private static void DrawEntry(ConfigEntryBase e, float s)
    {
        if (e == SkatePlugin.Skin) { DrawSkinPicker(s); return; }
        GUILayout.BeginVertical();
        GUILayout.BeginHorizontal();
        GUILayout.Label(e.Definition.Key, labelStyle, GUILayout.Width(250 * s));
        var type = e.SettingType;
        var range = e.Description.AcceptableValues;

        if (type == typeof(bool))
        {
            bool v = (bool)e.BoxedValue;
            if (GUILayout.Button(v ? Lang.T("ВКЛ", "ON") : Lang.T("ВЫКЛ", "OFF"), v ? tabOnStyle : buttonStyle, GUILayout.Width(120 * s), GUILayout.Height(26 * s))) e.BoxedValue = !v;
            GUILayout.FlexibleSpace();
        }
        else if (type == typeof(float))
        {
            float v = (float)e.BoxedValue;
            // Without an AcceptableValueRange the slider spans 0 to 10.
            float min = 0, max = 10;
            if (range is AcceptableValueRange<float> fr) { min = fr.MinValue; max = fr.MaxValue; }
            float nv = GUILayout.HorizontalSlider(v, min, max, GUILayout.MinWidth(200 * s));
            // Precision follows the range width: above 50 it shows and stores whole numbers,
            // otherwise two decimals. On 0–100, a drag to 37.46 stores 37; on 0–2, 1.234 stores
            // 1.23.
            GUILayout.Label(v.ToString(max - min > 50 ? "0" : "0.00"), labelStyle, GUILayout.Width(70 * s));
            // Writes only when the slider actually moved, so an idle frame doesn't reassign the
            // value.
            if (Mathf.Abs(nv - v) > 0.00001f) e.BoxedValue = (float)Math.Round(nv, max - min > 50 ? 0 : 2);
        }
        else if (type == typeof(int))
        {
            int v = (int)e.BoxedValue;
            // Without a range the slider spans 0 to 1000; its float result is rounded to the
            // nearest int.
            int min = 0, max = 1000;
            if (range is AcceptableValueRange<int> ir) { min = ir.MinValue; max = ir.MaxValue; }
            int nv = Mathf.RoundToInt(GUILayout.HorizontalSlider(v, min, max, GUILayout.MinWidth(200 * s)));
            GUILayout.Label(v.ToString(), labelStyle, GUILayout.Width(70 * s));
            if (nv != v) e.BoxedValue = nv;
        }
        else if (type == typeof(KeyCode))
        {
            if (GUILayout.Button(waitingKey == e ? Lang.T("нажми клавишу...", "press a key...") : e.BoxedValue.ToString(), waitingKey == e ? tabOnStyle : buttonStyle, GUILayout.Width(200 * s), GUILayout.Height(26 * s)))
                waitingKey = waitingKey == e ? null : e;
            GUILayout.FlexibleSpace();
        }
        else if (type.IsEnum)
        {
            if (GUILayout.Button(Lang.Value(e.BoxedValue), buttonStyle, GUILayout.Width(240 * s), GUILayout.Height(26 * s)))
            {
                // Steps to the next value in Enum.GetValues order and wraps after the last; a
                // value not in the array gives index -1, which steps to the first.
                var vals = Enum.GetValues(type);
                int idx = Array.IndexOf(vals, e.BoxedValue);
                e.BoxedValue = vals.GetValue((idx + 1) % vals.Length);
            }
            GUILayout.FlexibleSpace();
        }
        else
        {
            // Types without a control are shown read-only as text.
            GUILayout.Label(e.BoxedValue?.ToString() ?? "", labelStyle);
            GUILayout.FlexibleSpace();
        }

        // Equals compares boxed values by value. When the value equals the default, a 38*s space
        // (34 button plus spacing) keeps the description column aligned with rows that show the
        // arrow.
        if (!Equals(e.BoxedValue, e.DefaultValue) && GUILayout.Button("↺", buttonStyle, GUILayout.Width(34 * s), GUILayout.Height(26 * s)))
            e.BoxedValue = e.DefaultValue;
        else if (Equals(e.BoxedValue, e.DefaultValue))
            GUILayout.Space(38 * s);
        GUILayout.EndHorizontal();
        GUILayout.Label(Lang.Desc(e), descStyle);
        GUILayout.Space(8 * s);
        GUILayout.EndVertical();
    }

    // Выбор скина доски — стрелками, с кнопками «открыть папку» и «обновить список».
    private static void DrawSkinPicker(float s)
    {
        // Arrows step through Skins and the label shows the current Skin value; the refresh button
        // rescans, which updates the count shown below.
        GUILayout.BeginVertical();
        GUILayout.Label(Lang.T("Скин доски", "Board skin"), labelStyle);
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("◀", buttonStyle, GUILayout.Width(44 * s), GUILayout.Height(30 * s))) Skins.Cycle(-1);
        GUILayout.Label(SkatePlugin.Skin.Value, headerStyle, GUILayout.Width(300 * s), GUILayout.Height(30 * s));
        if (GUILayout.Button("▶", buttonStyle, GUILayout.Width(44 * s), GUILayout.Height(30 * s))) Skins.Cycle(1);
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.Space(4 * s);
        GUILayout.BeginHorizontal();
        if (GUILayout.Button(Lang.T("Открыть папку со скинами", "Open the skins folder"), buttonStyle, GUILayout.Width(280 * s), GUILayout.Height(30 * s))) Skins.OpenFolder();
        if (GUILayout.Button(Lang.T("Обновить", "Refresh"), buttonStyle, GUILayout.Width(160 * s), GUILayout.Height(30 * s))) Skins.Refresh();
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.Label(Lang.F("Найдено скинов: {0}. Свой скин: скопируй default.png в папке SkateSkins, переименуй и нарисуй что хочешь (верх картинки = нос доски), потом нажми «Обновить». Верх доски — файл имя_grip.png. Подробнее — в README.txt в той же папке. Игроки с модом видят твой скин.", "Skins found: {0}. Your own skin: copy default.png in the SkateSkins folder, rename it and draw whatever you like (top of the picture = nose of the board), then press Refresh. The top of the board is name_grip.png. More in README_EN.txt in the same folder. Players with the mod see your skin.", Skins.Available.Count), descStyle);
        GUILayout.EndVertical();
    }

    /// <summary>
    /// Shows the current save's key and counters; the reset uses the same two-click, 3-second arm
    /// as Reset all, with its own deadline.
    /// </summary>
    private static void DrawAuraTools(float s)
    {
        GUILayout.Space(10 * s);
        GUILayout.Label(Lang.T("Текущее сохранение: ", "Current save: ") + Progress.SaveKey, descStyle);
        GUILayout.Label(Lang.T("Аура: ", "Aura: ") + Progress.Aura.ToString("N0") + Lang.T("   Лучшее комбо: ", "   Best combo: ") + Progress.BestCombo.ToString("N0"), labelStyle);
        bool armed = Time.unscaledTime < resetAuraArmed;
        if (GUILayout.Button(armed ? Lang.T("Точно? Нажми ещё раз", "Sure? Press again") : Lang.T("Обнулить ауру (текущее сохранение)", "Reset aura (current save)"), armed ? tabOnStyle : buttonStyle, GUILayout.Width(360 * s), GUILayout.Height(30 * s)))
        {
            if (armed) { Progress.ResetCurrent(); resetAuraArmed = 0f; }
            else resetAuraArmed = Time.unscaledTime + 3f;
        }
    }

    // ---------- ВКЛАДКА РАЗРАБОТЧИКА ----------

    // Пока меню открыто — пересобирает список настроек.
    internal static void Recollect()
    {
        // When closed, nothing is needed, since the next SetOpen collects anyway.
        if (Open) Collect();
    }

    /// <summary>
    /// Indexes DevDifficulties and the four name arrays in parallel; 1 pairs DIFFICULTY.EASY with
    /// the second name in each language.
    /// </summary>
    private static int devDifficulty = 1;
    /// <summary>
    /// Filled once on the first Dev tab draw and kept; its order matches DevTools.Deals.
    /// </summary>
    private static string[] devDealNames;
    private static readonly DIFFICULTY[] DevDifficulties = [DIFFICULTY.VEASY, DIFFICULTY.EASY, DIFFICULTY.NORMAL, DIFFICULTY.HARD];
    private static readonly string[] DevDifficultyNamesRu = ["Лёгкая", "Средняя", "Сложная", "Очень сложная"];
    private static readonly string[] DevDifficultyNamesEn = ["Easy", "Medium", "Hard", "Very hard"];
    private static readonly string[] DevDifficultyNamesFr = ["Facile", "Moyen", "Difficile", "Très difficile"];
    private static readonly string[] DevDifficultyNamesZh = ["简单", "中等", "困难", "非常困难"];

    /// <summary>
    /// Shared button for the Dev tab, 230 wide by default and scaled by s.
    /// </summary>
    private static bool DevButton(string ru, string en, float s, float width = 230f)
    {
        return GUILayout.Button(Lang.T(ru, en), buttonStyle, GUILayout.Width(width * s), GUILayout.Height(28 * s));
    }

    private static void DevHeader(string ru, string en, float s)
    {
        GUILayout.Space(12 * s);
        GUILayout.Label(Lang.T(ru, en), headerStyle);
    }

    private static void DrawDevTools(float s)
    {
        // The dev tools below need a local player; without one only a hint is drawn.
        if (Player.localPlayer == null)
        {
            GUILayout.Label(Lang.T("Сначала зайди в игру.", "Get into the game first."), descStyle);
            return;
        }

        DevHeader("Выдать предмет (появится перед тобой)", "Give an item (appears in front of you)", s);
        GUILayout.BeginHorizontal();
        if (DevButton("Скейтборд", "Skateboard", s)) DevTools.Give(SkateItem.Item);
        if (DevButton("Доска Ride to Hell", "Ride to Hell board", s)) DevTools.Give(SkateItem.ProItem);
        if (DevButton("Страховой полис", "Insurance policy", s)) DevTools.Give(SponsorItems.Policy);
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        int buttons = 0;
        foreach (var p in SkateParts.Defs)
        {
            if (DevButton(p.NameRu, p.NameEn, s)) DevTools.Give(p.Item);
            // Closes the row after every third button and opens a new one: seven parts give rows
            // of 3, 3 and 1; the EndHorizontal after the loop closes the last row even if it is
            // empty.
            if (++buttons % 3 == 0) { GUILayout.FlexibleSpace(); GUILayout.EndHorizontal(); GUILayout.BeginHorizontal(); }
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        DevHeader("Скейт-спонсоры: запустить контракт", "Skate sponsors: start a deal", s);
        GUILayout.BeginHorizontal();
        GUILayout.Label(Lang.T("Сложность:", "Difficulty:"), labelStyle, GUILayout.Width(120 * s));
        // Lang.Pick chooses the array for the current language; each click steps through the four
        // difficulties and wraps.
        if (GUILayout.Button(Lang.Pick(DevDifficultyNamesRu, DevDifficultyNamesEn, DevDifficultyNamesFr, DevDifficultyNamesZh)[devDifficulty], buttonStyle, GUILayout.Width(200 * s), GUILayout.Height(28 * s)))
            devDifficulty = (devDifficulty + 1) % DevDifficulties.Length;
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        buttons = 0;
        // Названия сделок берём из самих классов (у NetworkDealBase есть DealName).
        devDealNames ??= [.. DevTools.Deals.Select(d => ((NetworkDealBase)Activator.CreateInstance(d)).DealName)];
        for (int i = 0; i < DevTools.Deals.Length; i++)
        {
            if (GUILayout.Button(devDealNames[i], buttonStyle, GUILayout.Width(230 * s), GUILayout.Height(28 * s)))
                DevTools.StartDeal(DevTools.Deals[i], DevDifficulties[devDifficulty]);
            if (++buttons % 3 == 0) { GUILayout.FlexibleSpace(); GUILayout.EndHorizontal(); GUILayout.BeginHorizontal(); }
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.Label(DevTools.ActiveDealText(), descStyle);
        GUILayout.BeginHorizontal();
        if (DevButton("Выполнить текущий контракт", "Complete the current deal", s, 300f)) DevTools.CompleteDeal();
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        DevHeader("Аура", "Aura", s);
        GUILayout.BeginHorizontal();
        if (DevButton("+10 000 ауры", "+10,000 aura", s)) Progress.Aura += 10_000;
        // Max so this never lowers an aura already above 1,500,000.
        if (DevButton("Сразу AURA GOD", "AURA GOD now", s)) Progress.Aura = Math.Max(Progress.Aura, 1_500_000);
        if (DevButton("Аура = 0", "Aura = 0", s)) Progress.Aura = 0;
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        DevHeader("Доска в инвентаре", "The board in your inventory", s);
        GUILayout.BeginHorizontal();
        // Wear is passed as a fraction: 1 is full condition, 0.10 is ten percent.
        if (DevButton("Починить (100%)", "Repair (100%)", s)) DevTools.SetWear(1f);
        if (DevButton("Почти сломать (10%)", "Nearly broken (10%)", s)) DevTools.SetWear(0.10f);
        if (DevButton("Полный бак ракеты", "Fill the rocket", s)) DevTools.FillFuel();
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        if (DevButton("Снять все детали", "Remove all parts", s)) DevTools.ClearParts();
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        DevHeader("Мод", "The mod", s);
        GUILayout.BeginHorizontal();
        if (DevButton("Подсказки ещё раз", "Show the tips again", s))
        {
            // With auto-save off while the menu is open, this reaches the file when the menu
            // closes.
            SkatePlugin.TutorialDone.Value = false;
            SkateHUD.Popup(Lang.T("Подсказки появятся, когда залезешь на доску", "The tips show up when you get on the board"), new Color(0.6f, 0.9f, 1f), 2f, true);
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }

    // Пока открыто меню, игра не получает ввод.
    [HarmonyPatch(typeof(GlobalInputHandler), "CanTakeInput")]
    private static class Patch_CanTakeInput
    {
        /// <summary>
        /// Runs after the game's check and overrides its result while the menu is open.
        /// </summary>
        private static void Postfix(ref bool __result) { if (Open) __result = false; }
    }

    // Пока открыто меню, игра не захватывает курсор мыши.
    [HarmonyPatch(typeof(CursorHandler), "Update")]
    private static class Patch_Cursor
    {
        /// <summary>
        /// Returning false from a Harmony prefix skips the game's CursorHandler.Update for that
        /// frame.
        /// </summary>
        private static bool Prefix()
        {
            if (!Open) return true;     // меню закрыто — курсором игры правит она сама
            ShowCursor();
            return false;               // меню открыто — игра курсор не трогает
        }
    }
}
