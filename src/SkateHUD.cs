/*
 * Draws the skating overlay through Unity's immediate-mode GUI and holds a short queue of timed
 * center-screen popups. Gameplay code pushes messages with Popup, and Draw, called each GUI pass
 * with the rider's controller, prunes and renders them. Draw also paints a dev debug panel and an
 * invulnerability countdown, then hands off to DrawRiding for the rank, status, combo and tip
 * readouts, which in turn opens the help panel on request. Every piece of text goes through Text,
 * which reuses one shared GUIStyle and restyles it on each call. All sizes are multiplied by a
 * scale derived from a 1080-pixel-high reference screen.
 */
using System.Text;
using UnityEngine;

namespace CWSkate
{
    /// <summary>Visual layer: HUD, help panel and event popups (IMGUI overlay).</summary>
    internal static class SkateHUD
    {
        /// <summary>
        /// One label style shared by every Text call. It is built lazily because GUI.skin can only
        /// be read during a GUI pass. Each call overwrites its size, alignment and color before
        /// drawing, so no earlier setting carries over.
        /// </summary>
        private static GUIStyle style;

        /// <summary>Push a center-screen popup (lands/bails/combo triggers).</summary>
        public static void Popup(string text, Color color, float life, bool small = false)
        {
            // The popup's start time is stamped here. Draw later measures its age against life, in
            // seconds, to fade it, slide it and drop it.
            pops.Add(new Pop { text = text, color = color, born = Time.time, life = life, small = small });
            // The queue is capped at eight entries by dropping the oldest, which sits at index 0
            // because new popups are appended. A ninth popup pushes out the first one even if it
            // still has time left.
            if (pops.Count > 8) pops.RemoveAt(0);
        }

        /// <summary>Shadowed text: black drop behind a colored label.</summary>
        internal static void Text(Rect r, string text, int size, Color color, TextAnchor anchor, float alpha = 1f)
        {
            // The style starts as a copy of the skin's label so it keeps the skin's font. Word
            // wrap is on and clipping is set to overflow, so long strings wrap inside the rect and
            // the shadow offsets are not cut off at its edges.
            if (style == null)
                style = new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold, richText = false, wordWrap = true, clipping = TextClipping.Overflow };
            style.fontSize = size;
            style.alignment = anchor;
            // a soft black drop-shadow
            Color shadow = new Color(0, 0, 0, 0.85f * alpha);
            // The shadow offset grows with font size but never drops below one pixel. For example,
            // size 28 gives an offset of 2 and size 10 gives 1.
            float off = Mathf.Max(1f, size / 14f);
            // The shadow color is written into the shared style, and the foreground color replaces
            // it after the shadow labels are drawn. Both colors, and so both layers, are scaled by
            // alpha.
            style.normal.textColor = shadow;
            GUI.Label(new Rect(r.x + off, r.y + off, r.width, r.height), text, style);
            // A second, half-shifted shadow to the left thickens the drop. It is skipped when
            // Perf.Low is set, which saves one label draw per string.
            if (!Perf.Low) GUI.Label(new Rect(r.x - off * 0.5f, r.y + off, r.width, r.height), text, style);
            // Only the local copy of the caller's color is faded, because Color is a struct.
            color.a *= alpha;
            style.normal.textColor = color;
            GUI.Label(r, text, style);
        }

        /// <summary>
        /// Entry point, called with the local rider's controller, which may be null. Popups, the
        /// debug panel and the invulnerability line do not need a riding player. Only DrawRiding's
        /// panels are gated on riding.
        /// </summary>
        public static void Draw(SkateController sc)
        {
            // With the HUD switched off, queued popups are discarded rather than kept, so they
            // cannot reappear later when the HUD is turned back on.
            if (!SkatePlugin.ShowHUD.Value) { pops.Clear(); return; }
            // The GUI pass runs once per event (layout, input, repaint). Drawing and pruning only
            // on Repaint stops popups from being expired or drawn more than once per frame.
            if (Event.current.type != EventType.Repaint) return;
            // The scale is relative to 1080 pixels of height, times the user's HUD scale. For
            // example, a 720-pixel screen at scale 1 gives s ≈ 0.667, so a 44-point popup renders
            // at about 29.
            float s = Screen.height / 1080f * SkatePlugin.HudScale.Value;
            float W = Screen.width;
            float H = Screen.height;

            // The riding panels need a live player that is actually on the board. A dead player or
            // a player on foot sees only the popups and global lines.
            if (sc != null && sc.player != null && !sc.player.data.dead && sc.Riding) DrawRiding(sc, s, W, H);
            // dev debug sits outside the Riding gate so it shows while watching/editing your own board
            if (sc != null && SkatePlugin.DevTools.Value && SkatePlugin.DevShowDebug.Value)
            {
                // This is a fixed 640 by 300 scaled panel in the top-left corner. Long debug text
                // overflows it rather than growing the box.
                Rect dbg = new Rect(10 * s, 10 * s, 640 * s, 300 * s);
                // GUI.color tints the white texture into a translucent black backdrop. It is reset
                // to white right after, because GUI.color also tints later draws.
                GUI.color = new Color(0, 0, 0, 0.55f);
                GUI.DrawTexture(dbg, Texture2D.whiteTexture);
                GUI.color = Color.white;
                Text(new Rect(dbg.x + 8 * s, dbg.y + 6 * s, dbg.width - 16 * s, dbg.height - 12 * s), sc.DebugInfo(), (int)(15 * s), new Color(0.7f, 1f, 0.75f), TextAnchor.UpperLeft);
            }

            if (SponsorItems.Invulnerable)
            {
                float left = SponsorItems.InvulnerableLeft;
                // In the last three seconds the line pulses. With a sine at 10 radians per second,
                // alpha swings between 0.1 and 1.0; before that it stays fully opaque.
                float blink = left < 3f ? 0.55f + 0.45f * Mathf.Sin(Time.time * 10f) : 1f;
                // Seconds are rounded up, so 2.3 seconds left reads as 3 and the count never shows
                // 0 while the effect still runs.
                Text(new Rect(0f, H * 0.07f, W, 40 * s), Lang.T("НЕУЯЗВИМ  ", "INVULNERABLE  ") + Mathf.CeilToInt(left) + Lang.T(" с", "s"), (int)(30 * s), new Color(1f, 0.85f, 0.3f), TextAnchor.MiddleCenter, blink);
            }

            // Expired popups are removed walking backwards, so RemoveAt does not shift an
            // unvisited entry into the index just checked.
            for (int i = pops.Count - 1; i >= 0; i--)
                if (Time.time - pops[i].born > pops[i].life) pops.RemoveAt(i);
            // Popups stack downward from 30% of screen height. The oldest sits on top because the
            // list is in push order.
            float py = H * 0.30f;
            foreach (Pop p in pops)
            {
                float age = Time.time - p.born;
                // Opacity falls linearly over the final half second of life. For example, with
                // life 2 and age 1.75, fade is 0.5; before that it clamps at 1.
                float fade = Mathf.Clamp01((p.life - age) / 0.5f);
                // Each popup starts 35% larger and shrinks to normal size over its first 0.15
                // seconds. At age 0.075 the factor is 1.175.
                float pop = Mathf.Lerp(1.35f, 1f, Mathf.Clamp01(age / 0.15f)); // punch in, settle
                int baseSize = (p.small ? 26 : 44);
                // At s = 1 a fresh large popup is 44 × 1.35 ≈ 59 points and settles at 44. Small
                // ones go from 26 to about 35.
                int size = (int)(baseSize * s * pop);
                // Each popup drifts upward 25 scaled pixels per second of age. The rect height is
                // 1.4 times the font size to leave room for descenders.
                Text(new Rect(0, py - age * 25f * s, W, size * 1.4f), p.text, size, p.color, TextAnchor.MiddleCenter, fade);
                // The next slot's spacing is fixed by the size class, 56 or 34 scaled pixels, not
                // by the current pop scale. The punch-in therefore overlaps neighbours briefly
                // instead of shoving them around.
                py += (p.small ? 34 : 56) * s;
            }
        }

        /// <summary>
        /// Draws everything shown only while riding: the rank block at the top right, status lines
        /// at the bottom left, tips, the chase warning, the charge bar, the combo banner and
        /// optionally help. Later draws land on top of earlier ones.
        /// </summary>
        private static void DrawRiding(SkateController sc, float s, float W, float H)
        {
            // top right: prestige
            long aura = Progress.Aura;
            // The aura total, rank name and next-threshold line share one rank color, so the whole
            // top-right block recolors together when the rank changes.
            Color auraCol = Aura.RankColor(aura);
            // Three right-aligned lines sit in a 520-wide column 24 scaled pixels from the right
            // edge, at y = 18, 66 and 100.
            float panelW = 520f * s;
            Text(new Rect(W - panelW - 24 * s, 18 * s, panelW, 50 * s), Lang.T("АУРА ", "AURA ") + aura.ToString("N0"), (int)(40 * s), auraCol, TextAnchor.UpperRight);
            Text(new Rect(W - panelW - 24 * s, 66 * s, panelW, 34 * s), Aura.RankName(aura), (int)(26 * s), auraCol, TextAnchor.UpperRight);
            long nextAt = Aura.NextThreshold(aura);
            // A non-positive next threshold is read as already at the top rank.
            string nextLine = nextAt > 0 ? (Lang.T("след. ранг с ", "next rank at ") + nextAt.ToString("N0")) : Lang.T("максимальный ранг", "max rank");
            nextLine += Lang.T("   |   лучшее комбо ", "   |   best combo ") + Progress.BestCombo.ToString("N0");
            Text(new Rect(W - panelW - 24 * s, 100 * s, panelW, 28 * s), nextLine, (int)(18 * s), new Color(1, 1, 1, 0.7f), TextAnchor.UpperRight);

            // bottom left
            string mode = sc.MonsterGrinding ? "MONSTER GRIND" : sc.Skitching ? sc.SkitchName.ToUpperInvariant()
                : sc.Grinding ? sc.GrindName.ToUpperInvariant()
                : sc.Wallriding ? "WALLRIDE" : sc.Salto ? sc.SaltoLabel : sc.Hippie ? "HIPPIE JUMP" : sc.Airborne ? Lang.T("В ВОЗДУХЕ", "AIR") : sc.Dancing ? Lang.T("ТАНЕЦ НА ДОСКЕ", "BOARD DANCE") : (sc.Escaping && SkatePlugin.ShowChaseHUD.Value) ? Lang.T("ПОБЕГ!", "ESCAPE!")
                : sc.NoseManualing ? "NOSE MANUAL" : sc.Manualing ? "MANUAL" : sc.Kickturning ? "KICKTURN" : sc.Sliding ? "POWERSLIDE" : sc.Fakie ? "FAKIE" : Lang.T("ЕДЕШЬ", "ROLLING");
            // Speed is multiplied by 3.6 and labelled km/h, so 5 units of Speed display as "18
            // km/h".
            if (SkatePlugin.ShowSpeed.Value)
                Text(new Rect(24 * s, H - 110 * s, 500 * s, 40 * s), Mathf.RoundToInt(sc.Speed * 3.6f) + Lang.T(" км/ч", " km/h"), (int)(32 * s), Color.white, TextAnchor.MiddleLeft);
            // The wear readout appears only once the board drops below 95%, so a near-new board
            // shows nothing.
            float wear = BoardWear.Local;
            if (SkatePlugin.WearEnabled.Value && wear < 0.95f)
            {
                // Above half wear the color runs from amber at 0.5 to white at 1.0; below half,
                // from red at 0 to amber at 0.5. For example, 0.75 is halfway between amber and
                // white, and 0.25 halfway between red and amber.
                Color wc = wear > 0.5f ? Color.Lerp(new Color(1f, 0.85f, 0.3f), Color.white, (wear - 0.5f) * 2f)
                                       : Color.Lerp(new Color(1f, 0.25f, 0.2f), new Color(1f, 0.85f, 0.3f), wear * 2f);
                // Below 20% the readout pulses between alpha 0.2 and 1.0 at 8 radians per second.
                float blink = wear < 0.2f ? 0.6f + 0.4f * Mathf.Sin(Time.time * 8f) : 1f;
                // The percentage is rounded up, so 0.031 shows as 4%. Any wear above zero
                // therefore shows at least 1%.
                Text(new Rect(24 * s, H - 145 * s, 500 * s, 34 * s), Lang.T("ДОСКА ", "BOARD ") + Mathf.CeilToInt(wear * 100f) + "%", (int)(22 * s), wc, TextAnchor.MiddleLeft, blink);
            }
            // The bottom-left lines use fixed slots measured up from the screen bottom: mode at
            // 75, speed at 110, wear at 145, upgrades at 172 and rocket at 199. A hidden line
            // leaves a gap instead of shifting the others.
            string upg = BoardUpgrades.Describe(BoardUpgrades.Local);
            // An empty description means no upgrades, and the line is skipped.
            if (upg.Length > 0)
                Text(new Rect(24 * s, H - 172 * s, 700 * s, 28 * s), upg, (int)(17 * s), new Color(1f, 0.9f, 0.7f, 0.75f), TextAnchor.MiddleLeft);
            if (sc.HasRocket)
            {
                int fuel = sc.RocketFuel;
                // Fuel under 15% blinks between alpha 0.1 and 1.0 at 9 radians per second.
                float blink = fuel < 15 ? 0.55f + 0.45f * Mathf.Sin(Time.time * 9f) : 1f;
                // The color is chosen in priority order: orange while firing, red when empty, and
                // pale amber otherwise. Firing wins even at zero fuel.
                Color rc = sc.RocketOn ? new Color(1f, 0.55f, 0.15f) : fuel <= 0 ? new Color(1f, 0.3f, 0.25f) : new Color(1f, 0.8f, 0.4f);
                Text(new Rect(24 * s, H - 199 * s, 700 * s, 28 * s), Lang.T("ТОПЛИВО РАКЕТЫ ", "ROCKET FUEL ") + fuel + "%   [" + SkatePlugin.RocketKey.Value + "]", (int)(19 * s), rc, TextAnchor.MiddleLeft, blink);
            }
            // The mode string from the chain above is checked top to bottom, so the first matching
            // state names the line. For example, monster grinding outranks skitching and grinding,
            // and plain rolling is shown only when nothing else holds. The escape label shows only
            // if the chase HUD option is on.
            Text(new Rect(24 * s, H - 75 * s, 700 * s, 30 * s), mode + "   [" + SkatePlugin.HelpKey.Value + Lang.T("] управление   [", "] controls   [") + SkatePlugin.MenuKey.Value + Lang.T("] настройки", "] settings"), (int)(18 * s), new Color(1, 1, 1, 0.65f), TextAnchor.MiddleLeft);

            if (sc.TutorialTip != null)
            {
                // One alpha fades the backdrop, header and body together, so the tip appears and
                // disappears as a unit.
                float ta = sc.TutorialAlpha;
                // The tip box is 940 scaled pixels wide, centered horizontally, at 16% of screen
                // height. It is split into a 24-high header row and a 60-high body.
                Rect tip = new Rect(W * 0.5f - 470 * s, H * 0.16f, 940 * s, 92 * s);
                GUI.color = new Color(0, 0, 0, 0.6f * ta);
                GUI.DrawTexture(tip, Texture2D.whiteTexture);
                GUI.color = Color.white;
                Text(new Rect(tip.x + 16 * s, tip.y + 6 * s, tip.width - 32 * s, 24 * s), Lang.T("СОВЕТ ", "TIP ") + sc.TutorialCounter, (int)(16 * s), new Color(1f, 0.85f, 0.3f), TextAnchor.UpperLeft, ta);
                Text(new Rect(tip.x + 16 * s, tip.y + 28 * s, tip.width - 32 * s, 60 * s), sc.TutorialTip, (int)(22 * s), Color.white, TextAnchor.UpperLeft, ta);
            }

            // monster chase: escape countdown or a push warning
            if (SkatePlugin.ShowChaseHUD.Value && sc.Chased)
            {
                // Whether the rider counts as escaping is decided right here, from speed above 5
                // or being airborne, not from the controller's Escaping flag. Standing slowly on
                // the ground shows the red push warning instead.
                bool escaping = sc.Speed > 5f || sc.Airborne;
                // Once EscapeTime reaches 2.0 the countdown adds a hint about the bonus. At 1.9
                // only the time is shown.
                string ct = escaping
                    ? (Lang.T("ПОБЕГ ", "ESCAPE ") + sc.EscapeTime.ToString("0.0") + Lang.T(" с", "s") + (sc.EscapeTime >= 2f ? Lang.T("  - оторвись ради бонуса!", "  - lose it for the bonus!") : ""))
                    : Lang.T("СЛИШКОМ МЕДЛЕННО - ТОЛКАЙСЯ!", "TOO SLOW - PUSH!");
                Text(new Rect(0, H * 0.12f, W, 40 * s), ct, (int)(28 * s), escaping ? new Color(1f, 0.85f, 0.4f) : new Color(1f, 0.3f, 0.25f), TextAnchor.MiddleCenter);
            }

            // crouch charge bar
            if (sc.Charge > 0f)
            {
                // The bar is 200 by 10 scaled pixels at 62% of screen height. The fill width is
                // Charge times 200, so a Charge of 0.5 fills 100.
                Rect bg = new Rect(W * 0.5f - 100 * s, H * 0.62f, 200 * s, 10 * s);
                GUI.color = new Color(0, 0, 0, 0.5f);
                GUI.DrawTexture(bg, Texture2D.whiteTexture);
                // Color.Lerp clamps its factor, so the fill tint goes from light blue to amber as
                // Charge rises to 1 and stays amber past it.
                GUI.color = Color.Lerp(new Color(0.6f, 0.9f, 1f), new Color(1f, 0.85f, 0.3f), sc.Charge);
                GUI.DrawTexture(new Rect(bg.x, bg.y, bg.width * sc.Charge, bg.height), Texture2D.whiteTexture);
                GUI.color = Color.white;
            }

            // combo banner
            Combo cb = sc.combo;
            // The banner also shows during a sustained manual, grind, monster grind or skitch,
            // even before the combo itself is active. This lets the running timer appear from the
            // first moment of the trick.
            if (cb.Active || sc.Manualing || sc.Grinding || sc.MonsterGrinding || sc.Skitching)
            {
                StringBuilder sb = new StringBuilder();
                // Appends one still-running trick with its elapsed seconds, such as "Manual 1.4s".
                // It adds the separator only when the builder already holds text.
                void Live(string name, float seconds)
                {
                    if (sb.Length > 0) sb.Append(" + ");
                    sb.Append(name).Append(' ').Append(seconds.ToString("0.0")).Append('s');
                }
                // Only the last six completed trick names are listed. With nine names, start is 3,
                // the banner begins with "... + ", and names 3 to 8 follow.
                int start = Mathf.Max(0, cb.Names.Count - 6);
                if (start > 0) sb.Append("... + ");
                for (int i = start; i < cb.Names.Count; i++)
                {
                    if (i > start) sb.Append(" + ");
                    sb.Append(cb.Names[i]);
                }
                // Live tricks come after the completed names in a fixed order: manual, grind,
                // monster grind, skitch. More than one can appear at once.
                if (sc.Manualing) Live(sc.NoseManualing ? "Nose Manual" : "Manual", sc.ManualTime);
                if (sc.Grinding) Live(sc.GrindName, sc.GrindTime);
                if (sc.MonsterGrinding) Live("Monster Grind", sc.MonsterGrindTime);
                if (sc.Skitching) Live(sc.SkitchName, sc.SkitchTime);
                // Lower-center anchoring with word wrap makes a long chain grow upward inside its
                // 80-high box, above the points line.
                Text(new Rect(W * 0.1f, H - 210 * s, W * 0.8f, 80 * s), sb.ToString(), (int)(28 * s), Color.white, TextAnchor.LowerCenter);
                // Points are rounded and grouped with N0, whose separator follows the current
                // culture, and then followed by the multiplier, e.g. "12,340  x3".
                string pts = Mathf.RoundToInt(cb.Points).ToString("N0") + "  x" + cb.Multiplier;
                // The multiplier color shifts from gold toward magenta as the combo count climbs.
                // It reaches full magenta at 10 tricks, and 5 tricks is halfway.
                Color mc = Color.Lerp(new Color(1f, 0.9f, 0.5f), new Color(1f, 0.4f, 0.9f), Mathf.Clamp01(cb.Count / 10f));
                Text(new Rect(0, H - 128 * s, W, 50 * s), pts, (int)(42 * s), mc, TextAnchor.MiddleCenter);
            }

            // Help is drawn last so it covers the other riding panels.
            if (sc.ShowHelp) DrawHelp(s, H);
        }

        private static void DrawHelp(float s, float H)
        {
            // Formats a bound key by its KeyCode name, so the text always shows the current
            // binding rather than a fixed letter.
            string KeyName(BepInEx.Configuration.ConfigEntry<KeyCode> k) => k.Value.ToString();
            // The steering line switches between the keyboard and mouse wording.
            bool kb = SkatePlugin.Steering.Value == SteeringMode.Keyboard;
            // Russian, French and Chinese have their own bodies, and any other language falls
            // through to English. Optional lines about pick-up, bail damage and wear are included
            // only when their settings are enabled.
            string body = Lang.Cur == Lng.Ru ?
                "УПРАВЛЕНИЕ СКЕЙТОМ\n" +
                "W  толчок (одно нажатие = один толчок, держи - толкаешься дальше)\n" +
                (kb ? "A / D  поворот, камера сама разворачивается за доской\n" : "Мышь  поворот\n") +
                "S  тормоз, на скорости = пауэрслайд\n" +
                "Держи ПРЫЖОК - присел, отпусти = олли (дольше держишь - выше)\n" +
                "ПРИСЕД (держать)  мэнуал,  ПРИСЕД + W  ноуз-мэнуал\n" +
                "ПРИСЕД + A / D на малой скорости  кикторн\n" +
                "ПРИСЕД + нажать ПРЫЖОК  бонлесс (выше олли)\n" +
                "S + нажать ПРЫЖОК  хиппи-джамп (прыгаешь, доска катится под тобой)\n" +
                "БЕГ сразу после приземления  ревёрт (разворот на 180)\n" +
                "Олли на перила или край = гринд, ПРЫЖОК - спрыгнуть\n" +
                "Олли в стену под углом = уоллрайд, ПРЫЖОК - спрыгнуть\n" +
                "Олли сверху на монстра = едешь на нём, ПРЫЖОК - спрыгнуть\n" +
                $"Держи {KeyName(SkatePlugin.SkitchKey)} рядом с монстром / игроком = скитчинг (он тебя тащит)\n" +
                $"Держи {KeyName(SkatePlugin.TrainKey)} прямо за игроком = паровозик (руки ему на плечи)\n" +
                "Летишь в стену: держи ПРИСЕД = уоллплант (оттолкнуться)\n" +
                "Съехать с уступа = дроп-ин (с ПРИСЕДОМ выдержишь высоту больше)\n" +
                $"Без доски: {KeyName(SkatePlugin.ThrowKey)} бросить её вперёд, догони - запрыгнешь\n" +
                "В воздухе:\n" +
                "  A / D  вращение (180, 360, 540...)\n" +
                "  W + ПРЫЖОК  сальто вперёд,  S + ПРЫЖОК  сальто назад  (ещё раз = двойное)\n" +
                $"  {KeyName(SkatePlugin.KickflipKey)} кикфлип   {KeyName(SkatePlugin.HeelflipKey)} хилфлип   {KeyName(SkatePlugin.ShoveItKey)} шов-ит\n" +
                $"  {KeyName(SkatePlugin.TreFlipKey)} тре флип   {KeyName(SkatePlugin.ImpossibleKey)} импосибл  (ещё раз во время флипа = дабл)\n" +
                "  БЕГ  Indy grab  (+W нозграб, +S тейлграб, +ПРИСЕД мелон)\n" +
                "  БЕГ + ПРИСЕД + W  крейл,  БЕГ + ПРИСЕД + S  стейлфиш\n" +
                "  во время грэба: ПРЫЖОК = эйрволк,  W + ПРЫЖОК = суперман\n" +
                "  отпусти грэб до приземления!\n" +
                "Приземляйся ровно или задом наперёд (фейки).\n" +
                "Бордюры, ступеньки, стены сбивают - перепрыгивай их олли.\n" +
                (SkatePlugin.PickUpAfterBail.Value ? "После падения доска улетает: подойди и подбери на E.\n" : "") +
                "Доска - предмет: выбери её слот, чтобы держать, ЛКМ = ударить ей.\n" +
                "Детали из магазина (Misc): возьми в руки + ЛКМ = поставить на доску.\n" +
                $"Ракета на доске: держи {KeyName(SkatePlugin.RocketKey)} (канистры заливают топливо).\n" +
                "Врежься в монстра на скорости - получишь бонус ауры.\n" +
                "Монстр гонится? Уезжай быстро: аура и просмотры за побег.\n" +
                "Клавиша эмоций (T) на доске = танец прямо на ходу.\n" +
                (SkatePlugin.BailDamage.Value > 0 ? "Падения больно (на скорости - сильнее).\n" : "") +
                (SkatePlugin.WearEnabled.Value ? "Падения изнашивают доску: скрипит, тормозит, потом ломается.\n" : "") +
                "Батут: олли на нём - улетишь (держи ПРЫЖОК при приземлении - подбросит).\n" +
                "Трюки подряд = комбо с множителем, оно превращается в АУРУ.\n" +
                "Трюки на камеру дают просмотры и комменты.\n" +
                $"{KeyName(SkatePlugin.ToggleKey)} слезть   {KeyName(SkatePlugin.ThirdPersonKey)} камера   {KeyName(SkatePlugin.RecordsKey)} рекорды   {KeyName(SkatePlugin.MenuKey)} настройки"
                : Lang.Cur == Lng.Fr ?
                "COMMANDES DU SKATE\n" +
                "W  pousser (un appui = une poussée, maintiens pour continuer)\n" +
                (kb ? "A / D  tourner, la caméra suit la planche\n" : "Souris  diriger\n") +
                "S  freiner, en vitesse = powerslide\n" +
                "Maintiens SAUT pour t'accroupir, relâche = ollie (plus long = plus haut)\n" +
                "ACCROUPI (maintenir)  manual,  ACCROUPI + W  nose manual\n" +
                "ACCROUPI + A / D à petite vitesse  kickturn\n" +
                "ACCROUPI + appuie sur SAUT  boneless (plus haut qu'un ollie)\n" +
                "S + appuie sur SAUT  hippie jump (tu sautes, la planche roule sous toi)\n" +
                "SPRINT juste après l'atterrissage  revert (180 au sol)\n" +
                "Ollie sur une rampe ou un rebord = grind, SAUT pour sortir\n" +
                "Ollie dans un mur en biais = wallride, SAUT pour sauter\n" +
                "Ollie sur un monstre = tu rides sur son dos, SAUT pour descendre\n" +
                $"Maintiens {KeyName(SkatePlugin.SkitchKey)} près d'un monstre / joueur = skitch (il te tracte)\n" +
                $"Maintiens {KeyName(SkatePlugin.TrainKey)} juste derrière un joueur = petit train (mains sur ses épaules)\n" +
                "Tu fonces sur un mur : maintiens ACCROUPI = wallplant (repousse-toi)\n" +
                "Descends d'un rebord = drop in (avec ACCROUPI tu encaisses plus de hauteur)\n" +
                $"Sans planche : {KeyName(SkatePlugin.ThrowKey)} la lance devant toi, rattrape-la pour sauter dessus\n" +
                "En l'air :\n" +
                "  A / D  rotation (180, 360, 540...)\n" +
                "  W + SAUT  frontflip,  S + SAUT  backflip  (encore une fois = double)\n" +
                $"  {KeyName(SkatePlugin.KickflipKey)} kickflip   {KeyName(SkatePlugin.HeelflipKey)} heelflip   {KeyName(SkatePlugin.ShoveItKey)} shove-it\n" +
                $"  {KeyName(SkatePlugin.TreFlipKey)} tre flip   {KeyName(SkatePlugin.ImpossibleKey)} impossible  (encore pendant le flip = double)\n" +
                "  SPRINT  Indy grab  (+W nosegrab, +S tailgrab, +ACCROUPI melon)\n" +
                "  SPRINT + ACCROUPI + W  crail,  SPRINT + ACCROUPI + S  stalefish\n" +
                "  pendant un grab : SAUT = airwalk,  W + SAUT = superman\n" +
                "  lâche le grab avant d'atterrir !\n" +
                "Atterris droit ou complètement à l'envers (fakie).\n" +
                "Trottoirs, marches et murs te font tomber - passe-les en ollie.\n" +
                (SkatePlugin.PickUpAfterBail.Value ? "Après une chute la planche s'envole : va la ramasser avec E.\n" : "") +
                "La planche est un objet : choisis son emplacement pour la tenir, clic gauche = frapper avec.\n" +
                "Pièces du magasin (Misc) : prends-en une en main + clic gauche = la monter sur ta planche.\n" +
                $"Fusée sur la planche : maintiens {KeyName(SkatePlugin.RocketKey)} pour l'allumer (les bidons la remplissent).\n" +
                "Fonce dans un monstre à pleine vitesse = bonus d'aura.\n" +
                "Un monstre te poursuit ? Fuis vite : aura et vues pour l'évasion.\n" +
                "Touche d'emote du jeu (T) sur la planche = danse en roulant.\n" +
                (SkatePlugin.BailDamage.Value > 0 ? "Les chutes font mal (encore plus en vitesse).\n" : "") +
                (SkatePlugin.WearEnabled.Value ? "Les chutes usent la planche : elle grince, ralentit, puis casse.\n" : "") +
                "Trampoline : un ollie dessus et tu t'envoles (maintiens SAUT à l'atterrissage pour rebondir).\n" +
                "Enchaîne les tricks pour un multiplicateur, le combo se transforme en AURA.\n" +
                "Les tricks filmés rapportent des vues et des commentaires.\n" +
                $"{KeyName(SkatePlugin.ToggleKey)} descendre   {KeyName(SkatePlugin.ThirdPersonKey)} caméra   {KeyName(SkatePlugin.RecordsKey)} records   {KeyName(SkatePlugin.MenuKey)} paramètres"
                : Lang.Cur == Lng.Zh ?
                "滑板操作\n" +
                "W  蹬地（按一下 = 蹬一下，按住 = 一直蹬）\n" +
                (kb ? "A / D  转向，镜头自动跟着滑板转\n" : "鼠标  转向\n") +
                "S  刹车，高速时 = powerslide（横刹）\n" +
                "按住 跳跃 - 下蹲，松开 = 豚跳 ollie（按越久跳越高）\n" +
                "蹲下（按住）  manual，  蹲下 + W  nose manual\n" +
                "低速时 蹲下 + A / D  kickturn\n" +
                "蹲下 + 点 跳跃  boneless（比豚跳更高）\n" +
                "S + 点 跳跃  hippie jump（你跳起来，滑板从你脚下继续滑）\n" +
                "落地后马上按 冲刺  revert（原地转 180）\n" +
                "豚跳上栏杆或边缘 = 滑杆 grind，跳跃 = 下来\n" +
                "斜着豚跳撞墙 = 飞墙 wallride，跳跃 = 下来\n" +
                "从上面豚跳到怪物身上 = 在它背上滑，跳跃 = 下来\n" +
                $"在怪物 / 玩家旁边按住 {KeyName(SkatePlugin.SkitchKey)} = skitch（被它拖着走）\n" +
                $"紧跟在玩家身后按住 {KeyName(SkatePlugin.TrainKey)} = 滑板小火车（双手搭在他肩上）\n" +
                "快撞墙时：按住 蹲下 = wallplant（蹬墙弹开）\n" +
                "从台子上滑下去 = drop in（蹲着能扛住更高的落差）\n" +
                $"不在滑板上：{KeyName(SkatePlugin.ThrowKey)} 把滑板往前扔，追上去就能跳上去\n" +
                "空中：\n" +
                "  A / D  旋转（180、360、540...）\n" +
                "  W + 跳跃  前空翻，  S + 跳跃  后空翻  （再按一次 = 两圈）\n" +
                $"  {KeyName(SkatePlugin.KickflipKey)} kickflip   {KeyName(SkatePlugin.HeelflipKey)} heelflip   {KeyName(SkatePlugin.ShoveItKey)} shove-it\n" +
                $"  {KeyName(SkatePlugin.TreFlipKey)} tre flip   {KeyName(SkatePlugin.ImpossibleKey)} impossible  （翻板中再按 = double）\n" +
                "  冲刺  Indy grab  （+W nosegrab，+S tailgrab，+蹲下 melon）\n" +
                "  冲刺 + 蹲下 + W  crail，  冲刺 + 蹲下 + S  stalefish\n" +
                "  抓板时：跳跃 = airwalk，  W + 跳跃 = superman\n" +
                "  落地前要松开抓板！\n" +
                "要正着落地，或者完全倒着落地（fakie）。\n" +
                "路沿、台阶和墙会把你绊倒 - 用豚跳跳过去。\n" +
                (SkatePlugin.PickUpAfterBail.Value ? "摔车后滑板会飞出去：走过去按 E 捡起来。\n" : "") +
                "滑板是个物品：选中它的格子就能拿在手上，鼠标左键 = 用它抽。\n" +
                "商店（Misc）里的配件：拿在手上 + 鼠标左键 = 装到滑板上。\n" +
                $"滑板上的火箭：按住 {KeyName(SkatePlugin.RocketKey)} 点火（燃料罐可以加燃料）。\n" +
                "高速撞上怪物 = 气场加成。\n" +
                "被怪物追？快滑走：逃脱能拿气场和播放量。\n" +
                "游戏的表情键（T）在滑板上 = 边滑边跳舞。\n" +
                (SkatePlugin.BailDamage.Value > 0 ? "摔车会受伤（速度越快越疼）。\n" : "") +
                (SkatePlugin.WearEnabled.Value ? "摔车会磨损滑板：吱吱响、变慢，最后断掉。\n" : "") +
                "蹦床：在上面豚跳就能飞起来（落地时按住跳跃会弹得更高）。\n" +
                "连续做动作 = 带倍率的连招，连招会变成气场。\n" +
                "拍到镜头里的动作能涨播放量和评论。\n" +
                $"{KeyName(SkatePlugin.ToggleKey)} 下滑板   {KeyName(SkatePlugin.ThirdPersonKey)} 视角   {KeyName(SkatePlugin.RecordsKey)} 纪录   {KeyName(SkatePlugin.MenuKey)} 设置"
                : "SKATE CONTROLS\n" +
                "W  push (one kick per press, hold to keep kicking)\n" +
                (kb ? "A / D  carve, camera follows the board\n" : "Mouse  steer\n") +
                "S  brake, at speed = powerslide\n" +
                "Hold JUMP to crouch, release = ollie (longer = higher)\n" +
                "CROUCH (hold)  manual,  CROUCH + W  nose manual\n" +
                "CROUCH + A / D when slow  kickturn\n" +
                "CROUCH + tap JUMP  boneless (higher than an ollie)\n" +
                "S + tap JUMP  hippie jump (you jump, the board rolls on under you)\n" +
                "SPRINT right after landing  revert (180 on the ground)\n" +
                "Ollie onto a rail or ledge edge = grind, JUMP to pop off\n" +
                "Ollie into a wall at an angle = wallride, JUMP to jump off\n" +
                "Ollie down onto a monster = ride on its back, JUMP to pop off\n" +
                $"Hold {KeyName(SkatePlugin.SkitchKey)} next to a running monster / player = skitch (get towed)\n" +
                $"Hold {KeyName(SkatePlugin.TrainKey)} right behind a player = skate train (hands on their shoulders)\n" +
                "Flying at a wall: hold CROUCH = wallplant (kick off it)\n" +
                "Roll off a ledge = drop in (hold CROUCH for big drops)\n" +
                $"Off the board: {KeyName(SkatePlugin.ThrowKey)} throws it ahead, run after it to hop on\n" +
                "In the air:\n" +
                "  A / D  spin (180, 360, 540...)\n" +
                "  W + JUMP  frontflip,  S + JUMP  backflip  (again mid-flip = double)\n" +
                $"  {KeyName(SkatePlugin.KickflipKey)} kickflip   {KeyName(SkatePlugin.HeelflipKey)} heelflip   {KeyName(SkatePlugin.ShoveItKey)} shove-it\n" +
                $"  {KeyName(SkatePlugin.TreFlipKey)} tre flip   {KeyName(SkatePlugin.ImpossibleKey)} impossible  (again mid-flip = double)\n" +
                "  SPRINT  Indy grab  (+W nosegrab, +S tailgrab, +CROUCH melon)\n" +
                "  SPRINT + CROUCH + W  crail,  SPRINT + CROUCH + S  stalefish\n" +
                "  while grabbing: JUMP = airwalk,  W + JUMP = superman\n" +
                "  let go of the grab before you land!\n" +
                "Land straight or fully backwards (fakie).\n" +
                "Curbs, steps, walls throw you off - ollie over them.\n" +
                (SkatePlugin.PickUpAfterBail.Value ? "After a bail the board flies off: walk over and press E to take it.\n" : "") +
                "The board is an item: select its slot to hold it, LMB = smack someone with it.\n" +
                "Board parts from the shop (Misc): hold one + LMB = put it on your board.\n" +
                $"Rocket booster on the board: hold {KeyName(SkatePlugin.RocketKey)} to fire it (fuel canisters refill it).\n" +
                "Crash into a monster at speed for bonus aura.\n" +
                "A monster chasing you? Ride away fast: ESCAPE aura and views.\n" +
                "Game emote key (T) while riding = dance on the board.\n" +
                (SkatePlugin.BailDamage.Value > 0 ? "Bails hurt (harder at speed).\n" : "") +
                (SkatePlugin.WearEnabled.Value ? "Crashes wear the board out: it squeaks, slows down, then snaps.\n" : "") +
                "Trampoline: ollie on it to fly (hold JUMP on landing to bounce).\n" +
                "Chain tricks for a multiplier, the combo cashes in as AURA.\n" +
                "Tricks caught on camera get views and comments.\n" +
                $"{KeyName(SkatePlugin.ToggleKey)} off the board   {KeyName(SkatePlugin.ThirdPersonKey)} camera   {KeyName(SkatePlugin.RecordsKey)} records   {KeyName(SkatePlugin.MenuKey)} settings";

            // The panel is 720 by 1130 scaled pixels, with its top at 3% of screen height. The
            // text inside is inset 16 pixels horizontally and 12 vertically, and word wrap breaks
            // long lines.
            Rect panel = new Rect(20 * s, H * 0.03f, 720 * s, 1130 * s);
            GUI.color = new Color(0, 0, 0, 0.6f);
            GUI.DrawTexture(panel, Texture2D.whiteTexture);
            GUI.color = Color.white;
            Text(new Rect(panel.x + 16 * s, panel.y + 12 * s, panel.width - 32 * s, panel.height - 24 * s), body, (int)(19 * s), Color.white, TextAnchor.UpperLeft);
        }

        /// <summary>
        /// One queued popup. born is the Time.time when it was pushed and life is its duration in
        /// seconds. small selects the 26-point size class instead of 44.
        /// </summary>
        private class Pop
        {
            public string text;
            public Color color;
            public float born;
            public float life;
            public bool small;
        }
        /// <summary>
        /// The static queue is shared by Popup and Draw, in push order. Draw both prunes and
        /// renders it, and its size is capped at eight by Popup.
        /// </summary>
        private static readonly System.Collections.Generic.List<Pop> pops = new System.Collections.Generic.List<Pop>();
    }
}
