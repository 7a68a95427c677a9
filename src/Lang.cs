/*
 * Turns pairs of Russian and English source strings into the player's chosen language (Russian,
 * English, French or Chinese), and rewrites the BepInEx config entry descriptions to match.
 * Russian and English come straight from the arguments. French and Chinese are looked up in
 * tables: UI text is keyed by the English string, descriptions by entry key and section titles by
 * section name, with English as the fallback. The language is recomputed on every read, from the
 * setting or, for Auto, from the game's locale and then the system language. Tick, run at most
 * once a second, notices a change, keeps each entry's original description once, swaps in
 * translations through reflection and saves the file.
 */
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace CWSkate
{
    // One place for all player-facing text in four languages. The menu language is its own setting:
    // LANGUAGE in the config file ("Auto" = same as the game's menu). For Auto the language is read
    // from LocalizationSettings and WATCHED: when the game language changes, the menu labels follow it.
    internal static class Lang
    {
        /// <summary>
        /// Unscaled time before which Tick does nothing. Each pass that gets through pushes it one
        /// second ahead, so the language check, the item-name call and the description rewrite run
        /// at most about once a second. Unscaled time keeps this clock running even when the game's
        /// time scale is zero.
        /// </summary>
        private static float nextCheck;

        /// <summary>
        /// Menu language, recomputed on every read instead of cached. The setting is read again
        /// and, for Auto, the game's locale is queried again. This is what lets labels follow a
        /// language switch in the game without any event. In Auto mode each read costs a Game()
        /// lookup.
        /// </summary>
        public static Lng Cur { get { return Pick(SkatePlugin.Language); } }
        /// <summary>
        /// Language for viewer comments, read from its own setting with the same Auto rules as Cur,
        /// so it can differ from the menu language. Example: menu set to French and comments on
        /// Auto with the game in Chinese gives Cur = Fr and Comments = Zh.
        /// </summary>
        public static Lng Comments { get { return Pick(SkatePlugin.CommentsLanguage); } }
        /// <summary>
        /// Shortcut for callers that only need to branch on Russian versus every other language.
        /// </summary>
        public static bool Ru { get { return Cur == Lng.Ru; } }

        /// <summary>
        /// Maps a MenuLanguage setting to a Lng. An explicit choice wins. Auto, any value not
        /// listed below, and a missing entry (e is null) all fall through to Game(), so a language
        /// is always returned.
        /// </summary>
        private static Lng Pick(ConfigEntry<MenuLanguage> e)
        {
            switch (e != null ? e.Value : MenuLanguage.Auto)
            {
                // Explicit choices map one to one and ignore the game's language entirely.
                case MenuLanguage.Russian: return Lng.Ru;
                case MenuLanguage.English: return Lng.En;
                case MenuLanguage.French:  return Lng.Fr;
                case MenuLanguage.Chinese: return Lng.Zh;
                // Auto and any MenuLanguage value not listed above land here and follow the game.
                default:                   return Game();
            }
        }

        // Where each untranslated piece was already reported (one warning per language per key)
        private static readonly HashSet<string> reported = new HashSet<string>();

        /// <summary>
        /// Picks between the two source strings for the menu language. Both are passed in because
        /// Russian has no table: for Russian the ru string is returned as is, and every other
        /// language works from en.
        /// </summary>
        public static string T(string ru, string en) { return In(Cur, ru, en); }

        /// <summary>
        /// Text for an explicit language, so a caller can use a language other than Cur, such as
        /// Comments. The flow is: Ru gives ru, En gives en, and Fr or Zh give the table entry keyed
        /// by the exact English string; a miss logs once and returns en. Example: In(Lng.Fr, x,
        /// "Close") gives "Fermer", while a Zh lookup of an unlisted "Hello" warns once and gives
        /// "Hello".
        /// </summary>
        public static string In(Lng l, string ru, string en)
        {
            // Russian needs no table, because the caller's ru argument already is the Russian
            // text.
            if (l == Lng.Ru) return ru;
            // English is the key language of the tables, so it is returned unchanged.
            if (l == Lng.En) return en;
            // Table is null for any language that has no dictionary. A null en is never looked up,
            // because Dictionary throws on a null key.
            var table = Table(l);
            string t;
            // The lookup is exact and case-sensitive, so the English key must match character for
            // character, including padding spaces and punctuation. This is why the tables hold
            // near-twins such as "Ride to Hell Board" and "Ride to Hell board", or "BAIL!" and
            // "BAIL! -".
            if (table != null && en != null && table.TryGetValue(en, out t)) return t;
            // Falling back to English keeps the text readable when a string has no translation,
            // and the one-time warning names the string to add. With a null en, Missing returns at
            // once and the method returns null.
            Missing(l, en);
            return en;
        }

        /// <summary>
        /// Translates first, then fills the {n} placeholders with args. The args are inserted as
        /// given and are not translated here. Example in French: F(ru, "{0} INSTALLED", "Speed
        /// Wheels") formats "{0} INSTALLÉ(E)S" into "Speed Wheels INSTALLÉ(E)S".
        /// </summary>
        public static string F(string ru, string en, params object[] args)
        {
            string s = T(ru, en);
            // If the chosen text does not fit the arguments (a malformed brace, or an index such
            // as {1} with only one arg), the English pattern is formatted instead. A translation
            // that simply leaves out a placeholder does not throw, so that value just disappears
            // from the text. A failure in the English pattern itself propagates to the caller.
            try { return string.Format(s, args); } catch { return string.Format(en, args); }
        }

        // One of four values, by the menu language (English for everything else)
        public static X Pick<X>(X ru, X en, X fr, X zh)
        {
            // Chooses one of four values of any type by Cur, for content that is not a plain ru/en
            // string pair. English and any other Lng value get en. This overload shares its name
            // with the private Pick above and is told apart only by its parameters.
            switch (Cur) { case Lng.Ru: return ru; case Lng.Fr: return fr; case Lng.Zh: return zh; default: return en; }
        }

        /// <summary>
        /// Only French and Chinese have keyed tables. In returns Russian and English before
        /// reaching this method, so every other language maps to null here.
        /// </summary>
        private static Dictionary<string, string> Table(Lng l)
        {
            switch (l)
            {
                case Lng.Fr: return Fr;
                case Lng.Zh: return Zh;
                default: return null;
            }
        }

        /// <summary>
        /// Reports a text with no translation at most once per language, so repeated lookups of the
        /// same text do not flood the log.
        /// </summary>
        private static void Missing(Lng l, string en)
        {
            // The set key joins the enum name and the text, e.g. "Fr|ROLLING". HashSet.Add returns
            // false for a key already present, which ends the call. Null or empty text is never
            // reported.
            if (string.IsNullOrEmpty(en) || !reported.Add(l + "|" + en)) return;
            // Log is null-checked, so with no logger the miss is simply not reported.
            SkatePlugin.Log?.LogWarning("No " + l + " text for: \"" + en + "\"");
        }

        // The game's own current language (LocalizationSettings)
        public static Lng Game()
        {
            // Resolves Auto. A code from the game wins. Without one, Unity's view of the OS
            // language decides, and all three Unity Chinese variants map to Zh.
            string code = GameCode();
            if (string.IsNullOrEmpty(code))
            {
                // No language from the game: the system language is the next best guide
                switch (Application.systemLanguage)
                {
                    // Example: the game reports no language and the OS is set to French, so Fr is
                    // returned. Any OS language not listed falls to English.
                    case SystemLanguage.Russian:  return Lng.Ru;
                    case SystemLanguage.French:   return Lng.Fr;
                    case SystemLanguage.Chinese:
                    case SystemLanguage.ChineseSimplified:
                    case SystemLanguage.ChineseTraditional: return Lng.Zh;
                    default:                      return Lng.En;
                }
            }
            // Codes are matched by lowercase prefix, so region and script suffixes do not matter.
            // "zh-Hans" becomes "zh-hans" and gives Zh, "fr-CA" gives Fr, and "ru" gives Ru.
            code = code.ToLowerInvariant();
            // The three prefixes cannot overlap, so the order of these checks does not change the
            // result.
            if (code.StartsWith("ru")) return Lng.Ru;
            if (code.StartsWith("fr")) return Lng.Fr;
            if (code.StartsWith("zh")) return Lng.Zh;
            // Any other code, such as "de" or "en-US", means English.
            return Lng.En;
        }

        // The game's language code: LocalizationSettings first, then the game's own language setting.
        private static string GameCode()
        {
            // Stays null when the game reports no language; Game() then falls back to the system
            // language.
            string code = null;
            try
            {
                // Unity Localization is asked first. HasSettings is checked so SelectedLocale is
                // not read when no settings exist, and any exception from the package is swallowed
                // so the second source still gets its turn.
                var loc = UnityEngine.Localization.Settings.LocalizationSettings.HasSettings
                    ? UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale : null;
                // A null locale, when none is selected, leaves code null.
                if (loc != null)
                    code = loc.Identifier.Code;
            }
            catch { }
            // Second source, used only when the first gave nothing: the game's own language
            // setting, which holds an index into its list of locales.
            if (string.IsNullOrEmpty(code))
            {
                try
                {
                    // Each link of the chain is null-checked. No GameHandler instance, no
                    // SettingsHandler, or no LanguageSetting all give ls null.
                    var ls = GameHandler.Instance != null ? GameHandler.Instance.SettingsHandler?.GetSetting<LanguageSetting>() : null;
                    // The stored index is bounds-checked against m_locales and its slot
                    // null-checked before use. An out-of-range value such as -1, or 7 with five
                    // locales, leaves code null instead of throwing.
                    if (ls?.m_locales != null && ls.Value >= 0 && ls.Value < ls.m_locales.Count && ls.m_locales[ls.Value] != null)
                        code = ls.m_locales[ls.Value].Identifier.Code;
                }
                catch { }
            }
            // Either source can come back null or empty, and Game() treats both the same way.
            return code;
        }

        // A settings section title in the menu language (English when there is no translation)
        public static string Section(string key, string ru)
        {
            // The key is the full config section name, number included, and that raw name is what
            // shows when no table has it. French and Chinese try their own table, then English,
            // then the raw key; English tries its table, then the raw key. Example: "9. HUD &
            // Sound" gives "Interface et son" in French and "HUD & sound" in English, while an
            // unlisted "15. Extra" shows as "15. Extra".
            switch (Cur)
            {
                // There is no Russian section table, so the caller's ru title is returned as is.
                case Lng.Ru: return ru;
                // f is reused for both lookups, and each branch reads it only after its own lookup
                // succeeded.
                case Lng.Fr: string f; return SectionsFr.TryGetValue(key, out f) ? f : SectionsEn.TryGetValue(key, out f) ? f : key;
                case Lng.Zh: string z; return SectionsZh.TryGetValue(key, out z) ? z : SectionsEn.TryGetValue(key, out z) ? z : key;
                // English and any other Lng value use the English table only.
                default:       string e; return SectionsEn.TryGetValue(key, out e) ? e : key;
            }
        }

        /// <summary>
        /// Original description of each config entry, captured by Tick the first time it sees the
        /// entry and before anything overwrites it. After Tick replaces a description, this is the
        /// only copy of the original (Russian) text. DescIn returns it for Russian and as its last
        /// fallback, and switching back to Russian restores it from here.
        /// </summary>
        private static readonly Dictionary<BepInEx.Configuration.ConfigEntryBase, string> RuDesc
            = new Dictionary<BepInEx.Configuration.ConfigEntryBase, string>();

        /// <summary>
        /// ConfigEntryBase exposes Description without a setter, so the property's backing field is
        /// located by name and written through reflection. If Harmony's AccessTools finds no field
        /// of that name it yields null, and Tick then stops before doing any work, leaving
        /// descriptions as they were created.
        /// </summary>
        private static readonly FieldInfo DescField
            = AccessTools.Field(typeof(BepInEx.Configuration.ConfigEntryBase), "<Description>k__BackingField");

        /// <summary>
        /// Int value of the language last written into the descriptions, or -1 before the first
        /// finished pass. Tick compares Cur against it to skip a language it already wrote, and
        /// uses -1 to recognise the first pass.
        /// </summary>
        private static int written = -1;

        /// <summary>
        /// Description of a config entry in the current menu language. It uses the same lookups
        /// Tick writes into the file, so the menu and the file agree.
        /// </summary>
        public static string Desc(BepInEx.Configuration.ConfigEntryBase e)
        {
            return DescIn(e, Cur);
        }

        // The description of a config entry in the given language; English when there is no translation
        private static string DescIn(BepInEx.Configuration.ConfigEntryBase e, Lng l)
        {
            // The original (Russian) text is the one the entry was created with
            string original = RuDesc.TryGetValue(e, out var c) ? c : e.Description.Description;
            // Before the first Tick pass RuDesc is empty, but the description has not been
            // overwritten yet either. So it is the original text in both cases.
            if (l == Lng.Ru) return original;
            // Translations are found by the entry's key alone, not its section, so two entries
            // with the same key in different sections would share one text.
            string key = e.Definition.Key;
            string t;
            // French and Chinese fall back to the English table, and English falls back to the
            // original text. Example: a key in DescEn but not DescFr shows its English text in
            // French, while a key in no table shows the original in every language.
            if (l == Lng.Fr && DescFr.TryGetValue(key, out t)) return t;
            if (l == Lng.Zh && DescZh.TryGetValue(key, out t)) return t;
            return DescEn.TryGetValue(key, out t) ? t : original;
        }

        // The VALUE of a list in the menu's language
        public static string Value(object v)
        {
            // Each language option shows its own native name whatever Cur is, and only the Auto
            // label goes through T, e.g. "Auto (comme le jeu)" in French. The English keys passed
            // to T here, such as "Keyboard" or "Easy", are the ones the Fr and Zh tables hold.
            if (v is MenuLanguage) { switch ((MenuLanguage)v) { case MenuLanguage.Russian: return "Русский"; case MenuLanguage.English: return "English"; case MenuLanguage.French: return "Français"; case MenuLanguage.Chinese: return "简体中文"; default: return T("Авто (как в игре)", "Auto (same as the game)"); } }
            // Any SteeringMode other than Keyboard is labelled Mouse.
            if (v is SteeringMode) { return (SteeringMode)v == SteeringMode.Keyboard ? T("Клавиатура", "Keyboard") : T("Мышь", "Mouse"); }
            // Easy and Normal are matched explicitly; every other SkateDifficulty value is
            // labelled Hard.
            if (v is SkateDifficulty) { return (SkateDifficulty)v == SkateDifficulty.Easy ? T("Лёгкая", "Easy") : (SkateDifficulty)v == SkateDifficulty.Normal ? T("Средняя", "Normal") : T("Сложная", "Hard"); }
            // Values of any other type show their plain ToString text, untranslated. v must not be
            // null, because a null fails every is check and reaches v.ToString().
            return v.ToString();
        }

        // Called from the mod's update loop: follows along to when the game language is switched
        public static void Tick()
        {
            // There are three early exits before any work: the one-second throttle, no config yet,
            // and no backing field found, in which case descriptions cannot be changed.
            if (Time.unscaledTime < nextCheck || SkatePlugin.Cfg == null || DescField == null) return;
            // The next check is scheduled before the work starts, so a pass that fails still waits
            // a second before the next attempt.
            nextCheck = Time.unscaledTime + 1f;
            // SkateItem.ApplyNames runs on every throttled pass, even when the language has not
            // changed, and before the language comparison. Its exceptions are ignored so they
            // cannot stop the description update below.
            try { SkateItem.ApplyNames(); } catch { }
            // Cur is read once, so the whole pass uses one language even if the game switches
            // partway through.
            Lng now = Cur; int nowValue = (int)now;
            // Nothing to do when the descriptions already carry this language. Example: Auto with
            // the game in French writes French once, then every later second returns here until
            // the game language changes.
            if (nowValue == written) return;
            try
            {
                // SkatePlugin.Cfg is enumerated as definition/entry pairs, and every bound entry
                // gets its description brought to the current language.
                foreach (var kv in SkatePlugin.Cfg)
                {
                    // entry is the same object that RuDesc and Desc key on. desc is taken before
                    // any change, so its acceptable values and tags can be copied into the
                    // replacement description, keeping value ranges and tags on the entry.
                    var entry = kv.Value;
                    var desc = entry.Description;
                    // The original has to be stored before DescIn runs and before the field is
                    // overwritten. On later passes the stored copy is kept, because by then
                    // Description may already hold a translation.
                    if (!RuDesc.ContainsKey(entry)) RuDesc[entry] = desc.Description; // the original text, first time
                    // Example: on a first pass in French, RuDesc takes the original text and
                    // DescIn returns the DescFr text, which replaces it. After a later switch to
                    // Russian, DescIn returns the stored original and puts it back.
                    string text = DescIn(entry, now);
                    // Only reassign when the text actually changes
                    if (desc.Description != text)
                        DescField.SetValue(entry, new BepInEx.Configuration.ConfigDescription(text, desc.AcceptableValues, desc.Tags));
                }
                // Saving writes the current descriptions into the config file, where BepInEx shows
                // them as comments. The only skipped case is the first pass in Russian, where
                // every description still equals its original. Any later pass saves, including a
                // return to Russian.
                if (written != -1 || now != Lng.Ru) SkatePlugin.Cfg.Save(); // don't touch the file at Russian start
                // Marks this language as written. The catch below records it too, so a pass that
                // fails partway is not retried every second; it runs again only after the next
                // language change, and the warning carries the exception message.
                written = nowValue;
            }
            catch (Exception err) { written = nowValue; SkatePlugin.Log.LogWarning("Config language: " + err.Message); }
        }

        /// <summary>
        /// English section titles keyed by the full config section name, number prefix included;
        /// every table drops the number. Keys must match the section names exactly, or the raw name
        /// shows. Collection initializers call Add, so a duplicate key in this table or any table
        /// below would throw while the class initialises, and every later use of Lang would fail.
        /// </summary>
        private static readonly Dictionary<string, string> SectionsEn = new Dictionary<string, string>
        {
            { "1. Keys", "Keys" },
            { "2. Riding", "Riding" },
            { "3. Air", "Air" },
            { "4. Grinds", "Grinds" },
            { "5. Bails", "Bails" },
            { "6. Trampoline", "Trampoline" },
            { "7. Camera", "Camera" },
            { "8. Aura", "Aura" },
            { "9. HUD & Sound", "HUD & sound" },
            { "10. Shop", "Shop" },
            { "11. Skin", "Skin" },
            { "12. Combat", "Board smack" },
            { "13. Video", "Video & comments" },
            { "14. Dev", "Developer" },
        };

        /// <summary>
        /// English descriptions keyed by ConfigDefinition.Key. This table is also the fallback for
        /// French and Chinese, so a setting with no entry here shows its original text in every
        /// non-Russian language. Figures in the texts, such as ~3 m, x2.5 or 1.8x, are not read by
        /// any code here and only describe behaviour, so they change only when edited by hand.
        /// </summary>
        private static readonly Dictionary<string, string> DescEn = new Dictionary<string, string>
        {
            { "ToggleSkateboard", "Get on / off the board" },
            { "Kickflip", "Kickflip (in the air). Again during the flip = double / triple" },
            { "Heelflip", "Heelflip (in the air)" },
            { "PopShoveIt", "Pop shove-it (in the air)" },
            { "TreFlip", "Tre flip (in the air)" },
            { "Impossible", "Impossible (in the air)" },
            { "ToggleHelp", "Show / hide the controls" },
            { "ThirdPerson", "First / third person view" },
            { "SettingsMenu", "Open the mod settings" },
            { "Records", "Hold to see your records (current save)" },
            { "Skitch", "Hold it on the board next to a monster or player (up to ~3 m): you grab on and get towed. Works in the air too. F in the air with nobody near = kickflip" },
            { "ThrowBoard", "Off the board: throw it ahead, run after it and hop on (don't put it on T, the game's emote key, or V, push-to-talk)" },
            { "Rocket", "Hold it on a board with the rocket booster: it burns fuel and pushes you way past the normal top speed (but you can barely turn)" },
            { "SkateTrain", "Skate train: hold it on the board with a player right in front of you (up to ~2 m) - both hands on their shoulders and you ride behind them. The next skater can hold on to you the same way" },
            { "Steering", "Keyboard = turn with A/D, like in Skate 3. Mouse = you ride where you look" },
            { "CameraFollowsBoard", "The camera turns with the board when you don't move the mouse" },
            { "CameraFollowSpeed", "How fast the camera catches up with the board" },
            { "GoofyStance", "Stance: off = regular (left foot forward), on = goofy" },
            { "PushSpeed", "Top speed you can push up to (m/s)" },
            { "PushStrength", "How much speed one push gives (m/s)" },
            { "PushInterval", "Pause between pushes (s)" },
            { "MaxSpeed", "Top speed, e.g. down a hill (m/s)" },
            { "RollFriction", "How fast the board slows down by itself" },
            { "TurnSpeed", "Turning speed (degrees/s)" },
            { "RideHeight", "How much the board lifts you up" },
            { "BoardWear", "Board wear: bails, hard landings, grinds and smacks wear the board out. A worn board squeaks, gets slower and weaker, and in the end snaps in half" },
            { "WearRate", "How fast the board wears out (1 = about 10-12 hard bails until it snaps)" },
            { "BlockedEmotes", "Emotes you can't do on the board (animation names, comma separated). Default: Workout 2 and Backflip p1" },
            { "RideBoardScale", "Size of the board under your feet while riding" },
            { "OllieMin", "Power of a short ollie" },
            { "OllieMax", "Power of a fully charged ollie (hold jump)" },
            { "AirGravity", "Gravity in the air" },
            { "SpinSpeed", "Spin speed in the air (degrees/s)" },
            { "FlipSpeed", "Flip speed (1 = normal)" },
            { "SaltoSpeed", "Frontflip / backflip speed (degrees/s). Faster = easier to come round before landing" },
            { "Grinds", "Grinds on rails and edges (ollie onto the edge)" },
            { "Wallrides", "Wallride: ollie into a wall at an angle and ride along it (jump to get off)" },
            { "MonsterGrinds", "Monster grind: ollie down onto a monster and ride on its back (jump to get off)" },
            { "GrindSparks", "Sparks from under the board when you ride along a rail" },
            { "WheelTrails", "A glowing track behind the wheels in your aura rank's colour (a rainbow for AURA GOD)" },
            { "GrindMagnet", "How far the board gets pulled onto a rail (m)" },
            { "GrindFriction", "How fast you lose speed on a grind" },
            { "Bails", "Bails. Off = crash into anything with no consequences" },
            { "TripSpeed", "Hit an obstacle at the wheels faster than this (m/s) and you fly over the board" },
            { "WallBailSpeed", "Hit a wall with your body faster than this (m/s) and you bail" },
            { "MaxLandingSpeed", "Land faster than this (m/s down) and your legs give up" },
            { "BailTime", "How many seconds you lie on the floor after a bail" },
            { "GetUpCooldown", "How many seconds after getting up you can't do tricks (so you don't bail again by accident)" },
            { "PickUpAfterBail", "After every bail the board flies off and you have to go and pick it up (E). Off = it comes back under your feet" },
            { "ExternalForces", "Black holes, shots, hits and explosions push you on the board and can knock you off it" },
            { "KnockOffStrength", "A hit harder than this (m/s) knocks you off the board. Lower = any push knocks you off" },
            { "PullOffStrength", "A pull stronger than this (e.g. a black hole) drags you off the board" },
            { "HitDamageBail", "Take this much damage at once and you fall off the board. 0 = damage doesn't knock you off" },
            { "BailDamage", "Damage when you bail at a normal speed (~8 m/s). Faster = more (up to x2.5), slow = less. 0 = no damage" },
            { "AutoBounce", "The trampoline bounces you up by itself when you land. Off = only if you jump" },
            { "Boost", "How much the trampoline boosts an ollie" },
            { "ThirdPersonDistance", "Third person camera distance" },
            { "ThirdPersonHeight", "Third person camera height" },
            { "AuraPerSaveFile", "Aura is kept in the save file. Off = one aura for everything (for clients)" },
            { "AuraMultiplier", "Aura multiplier" },
            { "BailPenalty", "How much aura you lose on a bail" },
            { "MonsterBonkAura", "Aura for crashing into a monster at speed" },
            { "EscapeAura", "Aura for a getaway: a monster chased you and you rode away from it" },
            { "AuraGlow", "A glow in your rank's colour around you, grows with the combo (seen in third person, F5)" },
            { "ShowRanksAboveHeads", "Show the aura rank above the heads of other players with the mod" },
            { "ShareMyRank", "Other players with the mod see your rank above your head" },
            { "ShowHUD", "Show the mod's HUD" },
            { "ShowSpeed", "Show the speed" },
            { "ShowChaseHUD", "Hints while a monster chases you: \"IT'S CHASING YOU\", the escape timer, \"TOO SLOW - PUSH!\"" },
            { "HudScale", "HUD size" },
            { "Volume", "Board sound volume" },
            { "PushVolume", "Push sound volume (separate from the other sounds)" },
            { "PerformanceMode", "Low-end PC mode: no glowing wheel tracks or aura glow, no board shadows, fewer sparks and less fire, no rocket smoke, simpler explosions. Riding and tricks work the same" },
            { "TalkDuck", "While you talk the board sounds go down to this volume, so your voice can be heard on the camera recording. 1 = don't go down" },
            { "Language", "Language of the whole mod: this menu, the on-screen texts, tips, records, the settings file, item names, the words above a smacked monster. Auto = same as the game's menus. (Trick and rank names stay English)" },
            { "CommentsLanguage", "Language of the viewer comments under your videos. Auto = same as the game's menus. Each player sees comments in their own choice" },
            { "ConfigVersion", "(internal)" },
            { "TutorialDone", "The first-ride tips were already shown (false = show them again)" },
            { "TotalAura", "(old, moved to cwskate_progress.txt)" },
            { "BestCombo", "(old, moved to cwskate_progress.txt)" },
            { "OwnsSkateboard", "(old, moved to cwskate_progress.txt)" },
            { "SwingEnabled", "LMB with the board in your hands = smack with it" },
            { "SwingCooldown", "Pause between smacks (s)" },
            { "SwingRange", "Smack range (m)" },
            { "KnockForce", "How hard whoever you hit gets knocked back" },
            { "KnockdownTime", "How many seconds whoever you hit stays down" },
            { "HitPlayers", "You can hit other players. Off = monsters only" },
            { "PlayerHitDamage", "Damage to a player per hit (0 = no damage, they just fall)" },
            { "MonsterHitAura", "Aura for smacking a monster (the same one at most once every 5 s)" },
            { "AuraGodSmack", "At the top aura rank (AURA GOD) a smack sends the monster flying and you dance" },
            { "DevTools", "The Developer tab in this menu: give items, start a sponsor deal, aura, repair the board and so on. For testing the mod" },
            { "ShowDebugInfo", "Debug info on screen: speed, state, combo, wear, fuel, the deal" },
            { "InfiniteRocketFuel", "The rocket never runs out of fuel" },
            { "UnbreakableBoard", "The board never breaks: no wear" },
            { "PerfectLandings", "Every landing works (unfinished flip, sideways, height - doesn't matter)" },
            { "SuperJump", "Ollies are 1.8x stronger" },
            { "DoubleSpeed", "Pushing speed and top speed x2" },
            { "LowGravity", "Low gravity in the air - long flights for tricks" },
            { "BodySlopeLean", "How much the body leans with the board on slopes (0 = always upright, 1 = exactly like the board, above 1 = more than the board)" },
            { "Difficulty", "Difficulty. Easy: the board hops over bumps, curbs and steps by itself, walls only knock you off a bit above pushing speed, landings forgive mistakes (sideways - only fully sideways fails, an unfinished flip, height). Normal: hops over bumps only up to pushing speed (faster - a curb throws you), walls knock you off above 5 m/s, flips and drops a bit more forgiving than Hard. Hard: like Skate 3 - all of that throws you off" },
            { "RocketCanExplode", "The rocket on your board can blow up if you crash while it's burning" },
            { "ExplosiveFuel", "Rocket fuel and rocket boosters lying on the floor blow up when you smack them with the board or when they hit something hard (and the ones next to them go off too)" },
            { "HumbleOnDeath", "If the monster you smacked at AURA GOD kills you later (within 3 minutes), you lose all your aura and the comments call you humbled" },
            { "SkateContent", "Tricks caught on camera give views and viewer comments about skating" },
            { "ContentMultiplier", "View multiplier for skating on video" },
            { "ContentBonuses", "View bonuses: hard tricks, height and length, monsters nearby, selfies, skating together, low health, aura rank" },
            { "Skin", "The board's graphic. The pictures are in the SkateSkins folder next to the mod, you can add your own" },
        };

        /// <summary>
        /// French UI strings keyed by the exact English text that callers pass to T, F or In,
        /// including leading and trailing spaces and {n} placeholders; the translation must keep
        /// every placeholder for F to fill it. Entries whose French matches the English, such as
        /// "Normal" or " km/h", still matter, because without them In logs a missing-text warning.
        /// Case variants are separate keys because the lookup is case-sensitive.
        /// </summary>
        private static readonly Dictionary<string, string> Fr = new Dictionary<string, string>
        {
            { "Skateboard", "Skateboard" },
            { "Ride to Hell Board", "Planche Ride to Hell" },
            { "Ride to Hell board", "Planche Ride to Hell" },
            { "Insurance Policy", "Police d'assurance" },
            { "Insurance policy", "Police d'assurance" },
            { "Speed Wheels", "Roues rapides" },
            { "Soft Wheels", "Roues souples" },
            { "Maple Deck", "Deck en érable" },
            { "Rocket Booster", "Propulseur-fusée" },
            { "Rocket Fuel", "Carburant de fusée" },
            { "Auto (same as the game)", "Auto (comme le jeu)" },
            { "Keyboard", "Clavier" },
            { "Mouse", "Souris" },
            { "Easy", "Facile" },
            { "Normal", "Normal" },
            { "Hard", "Difficile" },
            { "ON", "OUI" },
            { "OFF", "NON" },
            { "press a key...", "appuie sur une touche..." },
            { "CW SKATE — SETTINGS", "CW SKATE — PARAMÈTRES" },
            { "Reset tab", "Réinitialiser l'onglet" },
            { "Really reset everything?", "Vraiment tout réinitialiser ?" },
            { "Reset all", "Tout réinitialiser" },
            { "Close", "Fermer" },
            { "Board skin", "Skin de la planche" },
            { "Open the skins folder", "Ouvrir le dossier des skins" },
            { "Refresh", "Actualiser" },
            { "Skins found: {0}. Your own skin: copy default.png in the SkateSkins folder, rename it and draw whatever you like (top of the picture = nose of the board), then press Refresh. The top of the board is name_grip.png. More in README_EN.txt in the same folder. Players with the mod see your skin.", "Skins trouvés : {0}. Ton propre skin : copie default.png dans le dossier SkateSkins, renomme-le et dessine ce que tu veux (haut de l'image = nose de la planche), puis appuie sur Actualiser. Le dessus de la planche, c'est nom_grip.png. Plus d'infos dans README_FR.txt dans le même dossier. Les joueurs qui ont le mod voient ton skin." },
            { "Current save: ", "Sauvegarde actuelle : " },
            { "Aura: ", "Aura : " },
            { "   Best combo: ", "   Meilleur combo : " },
            { "Sure? Press again", "Sûr ? Appuie encore" },
            { "Reset aura (current save)", "Remettre l'aura à zéro (sauvegarde actuelle)" },
            { "Get into the game first.", "Lance d'abord une partie." },
            { "Give an item (appears in front of you)", "Donner un objet (il apparaît devant toi)" },
            { "Skate sponsors: start a deal", "Sponsors skate : lancer un contrat" },
            { "Difficulty:", "Difficulté :" },
            { "Complete the current deal", "Terminer le contrat en cours" },
            { "Aura", "Aura" },
            { "+10,000 aura", "+10 000 d'aura" },
            { "AURA GOD now", "AURA GOD direct" },
            { "Aura = 0", "Aura = 0" },
            { "The board in your inventory", "La planche dans ton inventaire" },
            { "Repair (100%)", "Réparer (100 %)" },
            { "Nearly broken (10%)", "Presque cassée (10 %)" },
            { "Fill the rocket", "Remplir la fusée" },
            { "Remove all parts", "Retirer toutes les pièces" },
            { "The mod", "Le mod" },
            { "Show the tips again", "Revoir les astuces" },
            { "The tips show up when you get on the board", "Les astuces apparaîtront quand tu monteras sur la planche" },
            { "That item isn't registered yet", "Cet objet n'est pas encore enregistré" },
            { "Deals only work in the house", "Les contrats ne marchent que dans la maison" },
            { "Deal started: ", "Contrat lancé : " },
            { "Failed: ", "Échec : " },
            { "No active deal", "Aucun contrat actif" },
            { "No active deal.", "Aucun contrat actif." },
            { "Deal completed", "Contrat terminé" },
            { "Now: ", "En cours : " },
            { "No board in your inventory", "Pas de planche dans ton inventaire" },
            { "AURA ", "AURA " },
            { " AURA", " D'AURA" },
            { "next rank at ", "rang suivant à " },
            { "max rank", "rang max" },
            { "   |   best combo ", "   |   meilleur combo " },
            { "AIR", "EN L'AIR" },
            { "BOARD DANCE", "DANSE SUR LA PLANCHE" },
            { "ESCAPE!", "ÉVASION !" },
            { "ROLLING", "EN ROUTE" },
            { " km/h", " km/h" },
            { "BOARD ", "PLANCHE " },
            { "ROCKET FUEL ", "CARBURANT " },
            { "] controls   [", "] commandes   [" },
            { "] settings", "] paramètres" },
            { "TIP ", "ASTUCE " },
            { "ESCAPE ", "ÉVASION " },
            { "s", "s" },
            { "  - lose it for the bonus!", "  - sème-le pour le bonus !" },
            { "TOO SLOW - PUSH!", "TROP LENT - POUSSE !" },
            { "INVULNERABLE  ", "INVULNÉRABLE  " },
            { "RECORDS", "RECORDS" },
            { "this save file", "cette sauvegarde" },
            { "all saves", "toutes les sauvegardes" },
            { "BEST COMBOS", "MEILLEURS COMBOS" },
            { "Nothing yet. Land some tricks!", "Rien pour l'instant. Plaque quelques tricks !" },
            { "STATS", "STATS" },
            { "Combos landed   ", "Combos réussis   " },
            { "Tricks done   ", "Tricks réalisés   " },
            { "Flips   ", "Flips   " },
            { "Front / backflips   ", "Saltos avant / arrière   " },
            { "Bails   ", "Chutes   " },
            { "Monster bonks   ", "Monstres percutés   " },
            { "Monsters smacked   ", "Monstres frappés   " },
            { "Monster escapes   ", "Évasions   " },
            { "Times humbled   ", "Fois humilié   " },
            { "Board dances   ", "Danses sur la planche   " },
            { "Hippie jumps   ", "Hippie jumps   " },
            { "Monster grinds   ", "Grinds sur monstre   " },
            { "Skate trains   ", "Petits trains   " },
            { "Boards broken   ", "Planches cassées   " },
            { "Longest air   ", "Plus long vol   " },
            { "Longest grind   ", "Plus long grind   " },
            { "Longest manual   ", "Plus long manual   " },
            { "Biggest spin   ", "Plus grosse rotation   " },
            { "Longest rocket ride   ", "Plus long vol en fusée   " },
            { "Distance skated   ", "Distance parcourue   " },
            { " s", " s" },
            { " km", " km" },
            { " m", " m" },
            { "BAIL!", "CHUTE !" },
            { "BAIL! -", "CHUTE ! -" },
            { "WIPEOUT", "GAMELLE" },
            { "KNOCKED OFF THE BOARD", "ÉJECTÉ DE LA PLANCHE" },
            { "SHOT OFF THE BOARD", "ABATTU SUR LA PLANCHE" },
            { "PULLED OFF THE BOARD", "ARRACHÉ DE LA PLANCHE" },
            { "PUSHED OFF THE BOARD", "POUSSÉ DE LA PLANCHE" },
            { "SLAMMED INTO A WALL", "ÉCRASÉ CONTRE UN MUR" },
            { "CRASHED", "CRASH" },
            { "HIT A WALL MID-AIR", "UN MUR EN PLEIN VOL" },
            { "MISSED THE BOARD", "RATÉ LA PLANCHE" },
            { "DIDN'T FINISH THE FRONTFLIP", "SALTO AVANT PAS FINI" },
            { "DIDN'T FINISH THE BACKFLIP", "SALTO ARRIÈRE PAS FINI" },
            { "DIDN'T FINISH THE FLIP", "FLIP PAS FINI" },
            { "LANDED SIDEWAYS", "ATTERRI DE TRAVERS" },
            { "LEGS GAVE UP", "LES JAMBES ONT LÂCHÉ" },
            { "STILL HOLDING THE BOARD", "TU TIENS ENCORE LA PLANCHE" },
            { "MONSTER BONK!", "BOUM DANS LE MONSTRE !" },
            { "THROWN OFF THE MONSTER - COMBO SAVED", "ÉJECTÉ DU MONSTRE - COMBO SAUVÉ" },
            { "YOUR BOARD SNAPPED!", "TA PLANCHE A CASSÉ !" },
            { "THE BOARD DOESN'T FLOAT", "LA PLANCHE NE FLOTTE PAS" },
            { "NOT IN BED", "PAS DANS LE LIT" },
            { "NOT WHILE SITTING", "PAS EN ÉTANT ASSIS" },
            { "NO JUMPING ON THE BED", "ON NE SAUTE PAS SUR LE LIT" },
            { "CAN'T DO THAT ON A BOARD", "IMPOSSIBLE SUR UNE PLANCHE" },
            { "NEW BEST COMBO!", "NOUVEAU MEILLEUR COMBO !" },
            { "RANK UP: ", "NOUVEAU RANG : " },
            { " IN YOUR RECORDS", " DANS TES RECORDS" },
            { "AURA GOD SMACK!!!", "FRAPPE DU DIEU DE L'AURA !!!" },
            { "MONSTER SMACKED! +", "MONSTRE FRAPPÉ ! +" },
            { "HUMBLED", "HUMILIÉ" },
            { "IT'S CHASING YOU - RIDE!", "IL TE POURSUIT - FONCE !" },
            { "ESCAPED! +", "SEMÉ ! +" },
            { "ESCAPED!", "SEMÉ !" },
            { "OVER THE MONSTER!", "AU-DESSUS DU MONSTRE !" },
            { "NOBODY RIGHT IN FRONT OF YOU", "PERSONNE JUSTE DEVANT TOI" },
            { "NOBODY CLOSE ENOUGH TO GRAB", "PERSONNE D'ASSEZ PROCHE À ATTRAPER" },
            { "LOST YOUR GRIP", "T'AS LÂCHÉ PRISE" },
            { "YOU NEED A BOARD IN YOUR INVENTORY", "IL TE FAUT UNE PLANCHE DANS L'INVENTAIRE" },
            { "PUT A ROCKET ON YOUR BOARD FIRST", "MONTE D'ABORD UNE FUSÉE SUR TA PLANCHE" },
            { "THE TANK IS ALREADY FULL", "LE RÉSERVOIR EST DÉJÀ PLEIN" },
            { "ROCKET REFUELED", "FUSÉE REMPLIE" },
            { "ALREADY ON YOUR BOARD", "DÉJÀ SUR TA PLANCHE" },
            { "{0} INSTALLED", "{0} INSTALLÉ(E)S" },
            { "the old {0} dropped at your feet", "les anciennes pièces ({0}) sont tombées à tes pieds" },
            { "OUT OF FUEL - BUY A CANISTER", "PLUS DE CARBURANT - ACHÈTE UN BIDON" },
            { "THE ROCKET BLEW UP!", "LA FUSÉE A EXPLOSÉ !" },
            { "YOUR BOARD IS CRACKING", "TA PLANCHE SE FISSURE" },
            { "THE BOARD IS ABOUT TO SNAP!", "LA PLANCHE VA CASSER !" },
            { "YOUR BOARD SNAPPED IN HALF!", "TA PLANCHE S'EST CASSÉE EN DEUX !" },
            { "buy a new one in the shop", "achètes-en une nouvelle au magasin" },
            { "INSURANCE PAID OUT!", "L'ASSURANCE A PAYÉ !" },
            { "Bail Insurance Co. covered your death - untouchable for {0} s", "Bail Insurance Co. a couvert ta mort - intouchable pendant {0} s" },
            { "Just keep the policy in your inventory: it saves you from death once", "Garde juste la police dans ton inventaire : elle te sauve de la mort une fois" },
            { "You're on the board! W - push, A / D - turn, S - brake", "T'es sur la planche ! W - pousser, A / D - tourner, S - freiner" },
            { "Hold SPACE and let go - an ollie. The longer you hold, the higher you jump", "Maintiens ESPACE puis relâche - un ollie. Plus tu maintiens, plus tu sautes haut" },
            { "In the air: {0} - flips, SHIFT - grab, A / D - spin. Land straight!", "En l'air : {0} - flips, SHIFT - grab, A / D - rotation. Atterris droit !" },
            { "Ollie onto a rail - that's a grind. CTRL on the ground - a manual (riding on the back wheels)", "Un ollie sur une rampe - c'est un grind. CTRL au sol - un manual (rouler sur les roues arrière)" },
            { "Tricks in a row make a combo. The combo turns into AURA: farm it up to AURA GOD", "Des tricks à la suite font un combo. Le combo se transforme en AURA : farme jusqu'au rang AURA GOD" },
            { "Film your tricks - they get views and viewer comments", "Filme tes tricks - ils rapportent des vues et des commentaires" },
            { "{0} - all the controls, {1} - settings, {2} - get off. Have fun!", "{0} - toutes les commandes, {1} - paramètres, {2} - descendre. Amuse-toi bien !" },
            { "the skater", "le skateur" },
            { "WANNA RIDE FOR US?", "TU VEUX RIDER POUR NOUS ?" },
            { "Film {0} skate tricks on our Ride to Hell pro board. Show the Old World how real riders roll!", "Filme {0} tricks de skate sur notre planche pro Ride to Hell. Montre au Vieux Monde comment roulent les vrais riders !" },
            { "You're an official Ride to Hell rider now. Keep the board, it's yours.", "Tu es maintenant un rider officiel Ride to Hell. Garde la planche, elle est à toi." },
            { "We expected more from you. Keep the board... as a reminder.", "On attendait plus de toi. Garde la planche... en souvenir." },
            { "THE RAILS ARE CALLING", "LES RAMPES T'APPELLENT" },
            { "Film {0} grinds or wallrides: on rails, on walls, even on a monster's back.", "Filme {0} grinds ou wallrides : sur des rampes, sur des murs, même sur le dos d'un monstre." },
            { "The metal is crying and we're happy. You're a true grind king.", "Le métal pleure et nous, on est heureux. Tu es un vrai roi du grind." },
            { "The rails are still in one piece. We don't like that.", "Les rampes sont encore intactes. On n'aime pas ça." },
            { "SHOW THE MONSTERS OUR WHEELS", "MONTRE NOS ROUES AUX MONSTRES" },
            { "Film {0} skate moments with monsters: crash into one, smack one with the board, ride away from a chase or ride on its back.", "Filme {0} moments de skate avec des monstres : fonce dans l'un d'eux, frappe-le avec la planche, sème-le pendant une poursuite ou ride sur son dos." },
            { "The monsters fear our wheels now. Thanks for the ad!", "Les monstres ont peur de nos roues maintenant. Merci pour la pub !" },
            { "The monsters didn't even notice our wheels. Sad.", "Les monstres n'ont même pas remarqué nos roues. Triste." },
            { "WE INSURE THE UNINSURABLE", "NOUS ASSURONS L'INASSURABLE" },
            { "We need bails for our ads. Film {0} falls off your board. We're sending you a policy: if you die, it saves you once (keep it in your inventory).", "Il nous faut des chutes pour nos pubs. Filme {0} chutes de ta planche. On t'envoie une police : si tu meurs, elle te sauve une fois (garde-la dans ton inventaire)." },
            { "Great bails! Our ad is going to be a hit. Your payout is attached.", "Superbes chutes ! Notre pub va cartonner. Ton paiement est en pièce jointe." },
            { "You're suspiciously careful. We're reviewing your policy.", "Tu es étrangement prudent. Nous réexaminons ton contrat." },
            { "TO MARS ON A SKATEBOARD", "VERS MARS EN SKATEBOARD" },
            { "At Boom Rockets we put rockets on everything, even skateboards. We're sending you a booster and fuel. Film {0} rocket rides. Next stop: Mars.", "Chez Boom Rockets, on met des fusées sur tout, même sur les skates. On t'envoie un propulseur et du carburant. Filme {0} vols en fusée. Prochain arrêt : Mars." },
            { "Rocket science works! Boom Rockets stock is up 4000%. Signed: Elon.", "La science des fusées, ça marche ! L'action Boom Rockets a pris 4000 %. Signé : Elon." },
            { "We had a rapid unscheduled disassembly. We're calling it a success anyway.", "Nous avons eu un désassemblage rapide imprévu. On considère quand même que c'est un succès." },
        };

        /// <summary>
        /// French section titles with the same keys as SectionsEn. A key missing here falls back to
        /// SectionsEn, then to the raw section name.
        /// </summary>
        private static readonly Dictionary<string, string> SectionsFr = new Dictionary<string, string>
        {
            { "1. Keys", "Touches" },
            { "2. Riding", "Ride" },
            { "3. Air", "Sauts" },
            { "4. Grinds", "Grinds" },
            { "5. Bails", "Chutes" },
            { "6. Trampoline", "Trampoline" },
            { "7. Camera", "Caméra" },
            { "8. Aura", "Aura" },
            { "9. HUD & Sound", "Interface et son" },
            { "10. Shop", "Magasin" },
            { "11. Skin", "Skin" },
            { "12. Combat", "Coup de planche" },
            { "13. Video", "Vidéo et commentaires" },
            { "14. Dev", "Développeur" },
        };

        /// <summary>
        /// French descriptions by config key. The key order differs from DescEn, which does not
        /// matter for lookups, and a key missing here falls back to the DescEn text.
        /// </summary>
        private static readonly Dictionary<string, string> DescFr = new Dictionary<string, string>
        {
            { "ToggleSkateboard", "Monter sur la planche / en descendre" },
            { "Kickflip", "Kickflip (en l'air). Encore une fois pendant le flip = double / triple" },
            { "Heelflip", "Heelflip (en l'air)" },
            { "PopShoveIt", "Pop shove-it (en l'air)" },
            { "TreFlip", "Tre flip (en l'air)" },
            { "Impossible", "Impossible (en l'air)" },
            { "ToggleHelp", "Afficher / masquer les commandes" },
            { "ThirdPerson", "Vue à la première / troisième personne" },
            { "SettingsMenu", "Ouvrir les paramètres du mod" },
            { "Records", "Maintiens pour voir tes records (sauvegarde actuelle)" },
            { "Skitch", "Maintiens sur la planche près d'un monstre ou d'un joueur (jusqu'à ~3 m) : tu t'accroches et il te tracte. Marche aussi en l'air. F en l'air sans personne autour = kickflip" },
            { "ThrowBoard", "Sans être sur la planche : la lancer devant toi, courir après et sauter dessus (ne la mets pas sur T, la touche d'emote du jeu, ni sur V, le talkie-walkie)" },
            { "Rocket", "Maintiens sur une planche équipée du propulseur-fusée : il brûle du carburant et te pousse bien au-delà de la vitesse max normale (mais tu ne peux presque plus tourner)" },
            { "SkateTrain", "Petit train : maintiens sur la planche avec un joueur juste devant toi (jusqu'à ~2 m) - les deux mains sur ses épaules et tu rides derrière lui. Le skateur suivant peut s'accrocher à toi de la même façon" },
            { "Steering", "Keyboard = tourner avec A/D, comme dans Skate 3. Mouse = tu vas là où tu regardes" },
            { "CameraFollowsBoard", "La caméra tourne avec la planche quand tu ne bouges pas la souris" },
            { "CameraFollowSpeed", "À quelle vitesse la caméra rattrape la planche" },
            { "GoofyStance", "Position : désactivé = regular (pied gauche devant), activé = goofy" },
            { "PushSpeed", "Vitesse max qu'on peut atteindre en poussant (m/s)" },
            { "PushStrength", "Vitesse donnée par une poussée (m/s)" },
            { "PushInterval", "Pause entre deux poussées (s)" },
            { "MaxSpeed", "Vitesse max, par exemple en descente (m/s)" },
            { "RollFriction", "À quelle vitesse la planche ralentit toute seule" },
            { "TurnSpeed", "Vitesse de rotation (degrés/s)" },
            { "RideHeight", "De combien la planche te soulève" },
            { "BoardWear", "Usure de la planche : chutes, atterrissages durs, grinds et coups de planche l'usent. Une planche usée grince, devient plus lente et plus faible, et finit par casser en deux" },
            { "WearRate", "Vitesse d'usure de la planche (1 = environ 10-12 grosses chutes avant qu'elle casse)" },
            { "BlockedEmotes", "Emotes impossibles sur la planche (noms d'animations séparés par des virgules). Par défaut : Workout 2 et Backflip p1" },
            { "RideBoardScale", "Taille de la planche sous tes pieds pendant que tu rides" },
            { "BodySlopeLean", "De combien le corps penche avec la planche dans les pentes (0 = toujours droit, 1 = exactement comme la planche, plus de 1 = plus que la planche)" },
            { "OllieMin", "Puissance d'un petit ollie" },
            { "OllieMax", "Puissance d'un ollie complètement chargé (maintiens le saut)" },
            { "AirGravity", "Gravité en l'air" },
            { "SpinSpeed", "Vitesse de rotation en l'air (degrés/s)" },
            { "FlipSpeed", "Vitesse des flips (1 = normale)" },
            { "SaltoSpeed", "Vitesse des saltos avant / arrière (degrés/s). Plus rapide = plus facile de finir avant d'atterrir" },
            { "Grinds", "Grinds sur les rampes et les rebords (saute dessus en ollie)" },
            { "Wallrides", "Wallride : saute en ollie dans un mur en biais et roule dessus (saute pour en sortir)" },
            { "MonsterGrinds", "Grind sur monstre : saute en ollie sur un monstre et ride sur son dos (saute pour descendre)" },
            { "GrindSparks", "Des étincelles sous la planche quand tu glisses sur une rampe" },
            { "WheelTrails", "Une trace lumineuse derrière les roues, de la couleur de ton rang d'aura (arc-en-ciel pour AURA GOD)" },
            { "GrindMagnet", "De quelle distance la planche est attirée sur une rampe (m)" },
            { "GrindFriction", "À quelle vitesse tu perds de la vitesse en grind" },
            { "Difficulty", "Difficulté. Facile : la planche saute toute seule les bosses, trottoirs et marches, les murs ne te font tomber qu'un peu au-dessus de la vitesse de poussée, les atterrissages pardonnent les erreurs (de travers - seulement complètement en travers, flip pas fini, hauteur). Normal : saute les bosses seulement jusqu'à la vitesse de poussée (plus vite - un trottoir te fait tomber), les murs te font tomber au-dessus de 5 m/s, flips et chutes un peu plus indulgents qu'en Difficile. Difficile : comme Skate 3 - tout ça te fait tomber" },
            { "RocketCanExplode", "La fusée sur ta planche peut exploser si tu te crashes pendant qu'elle brûle" },
            { "Bails", "Chutes. Désactivé = tu peux foncer dans n'importe quoi sans conséquence" },
            { "TripSpeed", "Tu percutes un obstacle au niveau des roues plus vite que ça (m/s) et tu passes par-dessus la planche" },
            { "WallBailSpeed", "Tu percutes un mur avec le corps plus vite que ça (m/s) et tu tombes" },
            { "MaxLandingSpeed", "Tu atterris plus vite que ça (m/s vers le bas) et tes jambes lâchent" },
            { "BailTime", "Combien de secondes tu restes au sol après une chute" },
            { "GetUpCooldown", "Combien de secondes après t'être relevé tu ne peux pas faire de tricks (pour ne pas retomber par accident)" },
            { "PickUpAfterBail", "Après chaque chute, la planche s'envole et il faut aller la ramasser (E). Désactivé = elle revient sous tes pieds" },
            { "ExternalForces", "Trous noirs, tirs, coups et explosions te poussent sur la planche et peuvent t'en faire tomber" },
            { "KnockOffStrength", "Un choc plus fort que ça (m/s) te fait tomber de la planche. Plus bas = la moindre poussée te fait tomber" },
            { "PullOffStrength", "Une attraction plus forte que ça (par exemple un trou noir) t'arrache de la planche" },
            { "HitDamageBail", "Prends autant de dégâts d'un coup et tu tombes de la planche. 0 = les dégâts ne te font pas tomber" },
            { "BailDamage", "Dégâts quand tu tombes à vitesse normale (~8 m/s). Plus vite = plus de dégâts (jusqu'à x2,5), lentement = moins. 0 = aucun dégât" },
            { "AutoBounce", "Le trampoline te fait rebondir tout seul quand tu atterris. Désactivé = seulement si tu sautes" },
            { "Boost", "De combien le trampoline renforce un ollie" },
            { "ThirdPersonDistance", "Distance de la caméra à la troisième personne" },
            { "ThirdPersonHeight", "Hauteur de la caméra à la troisième personne" },
            { "AuraPerSaveFile", "L'aura est gardée dans la sauvegarde. Désactivé = une seule aura pour tout (pour les clients)" },
            { "AuraMultiplier", "Multiplicateur d'aura" },
            { "BailPenalty", "Combien d'aura tu perds en tombant" },
            { "MonsterBonkAura", "Aura pour avoir foncé dans un monstre à pleine vitesse" },
            { "EscapeAura", "Aura pour une évasion : un monstre te poursuivait et tu l'as semé" },
            { "AuraGlow", "Une lueur de la couleur de ton rang autour de toi, qui grandit avec le combo (visible à la troisième personne, F5)" },
            { "ShowRanksAboveHeads", "Afficher le rang d'aura au-dessus de la tête des autres joueurs qui ont le mod" },
            { "ShareMyRank", "Les autres joueurs qui ont le mod voient ton rang au-dessus de ta tête" },
            { "ShowHUD", "Afficher l'interface du mod" },
            { "ShowSpeed", "Afficher la vitesse" },
            { "ShowChaseHUD", "Indications pendant qu'un monstre te poursuit : \"IL TE POURSUIT\", le chrono d'évasion, \"TROP LENT - POUSSE !\"" },
            { "HudScale", "Taille de l'interface" },
            { "Volume", "Volume des sons de la planche" },
            { "PushVolume", "Volume du son de poussée (à part des autres sons)" },
            { "PerformanceMode", "Mode PC modeste : pas de traces lumineuses derrière les roues ni de lueur d'aura, pas d'ombres de la planche, moins d'étincelles et de feu, pas de fumée de fusée, des explosions plus simples. Le ride et les tricks marchent pareil" },
            { "TalkDuck", "Quand tu parles, les sons de la planche baissent jusqu'à ce volume, pour qu'on entende ta voix sur l'enregistrement de la caméra. 1 = ne pas baisser" },
            { "Language", "Langue de tout le mod : ce menu, les textes à l'écran, les astuces, les records, le fichier de paramètres, les noms des objets, les mots au-dessus d'un monstre frappé. Auto = comme les menus du jeu. (Les noms des tricks et des rangs restent en anglais)" },
            { "CommentsLanguage", "Langue des commentaires des spectateurs sous tes vidéos. Auto = comme les menus du jeu. Chaque joueur voit les commentaires dans sa propre langue" },
            { "DevTools", "L'onglet Développeur dans ce menu : donner des objets, lancer un contrat de sponsor, de l'aura, réparer la planche, etc. Pour tester le mod" },
            { "ConfigVersion", "(interne)" },
            { "TutorialDone", "Les astuces de la première ride ont déjà été montrées (false = les remontrer)" },
            { "TotalAura", "(ancien, déplacé dans cwskate_progress.txt)" },
            { "BestCombo", "(ancien, déplacé dans cwskate_progress.txt)" },
            { "OwnsSkateboard", "(ancien, déplacé dans cwskate_progress.txt)" },
            { "SwingEnabled", "Clic gauche avec la planche en main = frapper avec" },
            { "SwingCooldown", "Pause entre deux coups (s)" },
            { "SwingRange", "Portée du coup (m)" },
            { "KnockForce", "À quel point celui que tu frappes est repoussé" },
            { "KnockdownTime", "Combien de secondes celui que tu frappes reste au sol" },
            { "HitPlayers", "Tu peux frapper les autres joueurs. Désactivé = seulement les monstres" },
            { "PlayerHitDamage", "Dégâts sur un joueur par coup (0 = aucun dégât, il tombe juste)" },
            { "MonsterHitAura", "Aura pour avoir frappé un monstre (le même au plus une fois toutes les 5 s)" },
            { "AuraGodSmack", "Au rang d'aura maximum (AURA GOD), un coup envoie le monstre voler et tu danses" },
            { "ExplosiveFuel", "Le carburant de fusée et les propulseurs posés par terre explosent si tu les frappes avec la planche ou s'ils cognent fort quelque chose (et ceux à côté explosent en chaîne)" },
            { "HumbleOnDeath", "Si le monstre que tu as frappé en AURA GOD te tue ensuite (dans les 3 minutes), tu perds toute ton aura et les commentaires disent que tu t'es fait humilier" },
            { "ShowDebugInfo", "Infos de débogage à l'écran : vitesse, état, combo, usure, carburant, contrat" },
            { "InfiniteRocketFuel", "La fusée ne consomme jamais de carburant" },
            { "UnbreakableBoard", "La planche ne casse jamais : pas d'usure" },
            { "PerfectLandings", "Tous les atterrissages réussissent (flip pas fini, de travers, hauteur - peu importe)" },
            { "SuperJump", "Les ollies sont 1,8 fois plus puissants" },
            { "DoubleSpeed", "Vitesse de poussée et vitesse max x2" },
            { "LowGravity", "Gravité faible en l'air - longs vols pour les tricks" },
            { "SkateContent", "Les tricks filmés rapportent des vues et des commentaires de spectateurs sur le skate" },
            { "ContentMultiplier", "Multiplicateur de vues pour le skate en vidéo" },
            { "ContentBonuses", "Bonus de vues : tricks difficiles, hauteur et durée, monstres à côté, selfies, skate en groupe, peu de vie, rang d'aura" },
            { "Skin", "Le graphisme de la planche. Les images sont dans le dossier SkateSkins à côté du mod, tu peux ajouter les tiennes" },
        };

        /// <summary>
        /// Chinese UI strings, keyed exactly like Fr, and the same rules on exact keys, padding
        /// spaces and placeholders apply. Some translations move {0} within the text, e.g. "{0}
        /// INSTALLED" becomes "已安装：{0}"; string.Format places arguments by index, so the position
        /// does not matter.
        /// </summary>
        private static readonly Dictionary<string, string> Zh = new Dictionary<string, string>
        {
            { "Skateboard", "滑板" },
            { "Ride to Hell Board", "Ride to Hell 滑板" },
            { "Ride to Hell board", "Ride to Hell 滑板" },
            { "Insurance Policy", "保险单" },
            { "Insurance policy", "保险单" },
            { "Speed Wheels", "竞速轮" },
            { "Soft Wheels", "软轮" },
            { "Maple Deck", "枫木板面" },
            { "Rocket Booster", "火箭推进器" },
            { "Rocket Fuel", "火箭燃料" },
            { "Auto (same as the game)", "自动（跟随游戏）" },
            { "Keyboard", "键盘" },
            { "Mouse", "鼠标" },
            { "Easy", "简单" },
            { "Normal", "普通" },
            { "Hard", "困难" },
            { "ON", "开" },
            { "OFF", "关" },
            { "press a key...", "请按一个键..." },
            { "CW SKATE — SETTINGS", "CW SKATE — 设置" },
            { "Reset tab", "重置本页" },
            { "Really reset everything?", "真的要全部重置吗？" },
            { "Reset all", "全部重置" },
            { "Close", "关闭" },
            { "Board skin", "滑板皮肤" },
            { "Open the skins folder", "打开皮肤文件夹" },
            { "Refresh", "刷新" },
            { "Skins found: {0}. Your own skin: copy default.png in the SkateSkins folder, rename it and draw whatever you like (top of the picture = nose of the board), then press Refresh. The top of the board is name_grip.png. More in README_EN.txt in the same folder. Players with the mod see your skin.", "找到的皮肤：{0}。自制皮肤：在 SkateSkins 文件夹里复制 default.png，改个名字，随便画（图片上方 = 板头），然后点“刷新”。滑板正面是 名字_grip.png。详细说明见同一文件夹里的 README_ZH.txt。装了模组的玩家都能看到你的皮肤。" },
            { "Current save: ", "当前存档：" },
            { "Aura: ", "气场：" },
            { "   Best combo: ", "   最佳连招：" },
            { "Sure? Press again", "确定吗？再按一次" },
            { "Reset aura (current save)", "清零气场（当前存档）" },
            { "Get into the game first.", "请先进入游戏。" },
            { "Give an item (appears in front of you)", "给予物品（出现在你面前）" },
            { "Skate sponsors: start a deal", "滑板赞助商：开始一份合约" },
            { "Difficulty:", "难度：" },
            { "Complete the current deal", "完成当前合约" },
            { "Aura", "气场" },
            { "+10,000 aura", "+10,000 气场" },
            { "AURA GOD now", "直接 AURA GOD" },
            { "Aura = 0", "气场 = 0" },
            { "The board in your inventory", "背包里的滑板" },
            { "Repair (100%)", "修好（100%）" },
            { "Nearly broken (10%)", "快坏了（10%）" },
            { "Fill the rocket", "加满火箭燃料" },
            { "Remove all parts", "拆掉所有配件" },
            { "The mod", "模组" },
            { "Show the tips again", "重新显示提示" },
            { "The tips show up when you get on the board", "上滑板时会显示提示" },
            { "That item isn't registered yet", "这个物品还没注册" },
            { "Deals only work in the house", "合约只能在房子里开始" },
            { "Deal started: ", "合约已开始：" },
            { "Failed: ", "失败：" },
            { "No active deal", "没有进行中的合约" },
            { "No active deal.", "没有进行中的合约。" },
            { "Deal completed", "合约已完成" },
            { "Now: ", "当前：" },
            { "No board in your inventory", "背包里没有滑板" },
            { "AURA ", "气场 " },
            { " AURA", " 气场" },
            { "next rank at ", "下一段位：" },
            { "max rank", "最高段位" },
            { "   |   best combo ", "   |   最佳连招 " },
            { "AIR", "空中" },
            { "BOARD DANCE", "滑板热舞" },
            { "ESCAPE!", "逃跑！" },
            { "ROLLING", "滑行中" },
            { " km/h", " km/h" },
            { "BOARD ", "滑板 " },
            { "ROCKET FUEL ", "火箭燃料 " },
            { "] controls   [", "] 操作   [" },
            { "] settings", "] 设置" },
            { "TIP ", "提示 " },
            { "ESCAPE ", "逃跑 " },
            { "s", "秒" },
            { "  - lose it for the bonus!", "  - 甩掉它拿奖励！" },
            { "TOO SLOW - PUSH!", "太慢了 - 快蹬！" },
            { "INVULNERABLE  ", "无敌  " },
            { "RECORDS", "纪录" },
            { "this save file", "当前存档" },
            { "all saves", "所有存档" },
            { "BEST COMBOS", "最佳连招" },
            { "Nothing yet. Land some tricks!", "还什么都没有。去做几个动作吧！" },
            { "STATS", "统计" },
            { "Combos landed   ", "完成的连招   " },
            { "Tricks done   ", "完成的动作   " },
            { "Flips   ", "翻板   " },
            { "Front / backflips   ", "前空翻 / 后空翻   " },
            { "Bails   ", "摔车   " },
            { "Monster bonks   ", "撞怪物   " },
            { "Monsters smacked   ", "抽怪物   " },
            { "Monster escapes   ", "甩掉怪物   " },
            { "Times humbled   ", "被打脸次数   " },
            { "Board dances   ", "滑板热舞   " },
            { "Hippie jumps   ", "Hippie jump   " },
            { "Monster grinds   ", "怪物背上滑杆   " },
            { "Skate trains   ", "滑板小火车   " },
            { "Boards broken   ", "滑板断了   " },
            { "Longest air   ", "最长滞空   " },
            { "Longest grind   ", "最长滑杆   " },
            { "Longest manual   ", "最长 manual   " },
            { "Biggest spin   ", "最大旋转   " },
            { "Longest rocket ride   ", "最长火箭飞行   " },
            { "Distance skated   ", "滑行距离   " },
            { " s", " 秒" },
            { " km", " 公里" },
            { " m", " 米" },
            { "BAIL!", "摔车！" },
            { "BAIL! -", "摔车！-" },
            { "WIPEOUT", "摔惨了" },
            { "KNOCKED OFF THE BOARD", "被撞下滑板" },
            { "SHOT OFF THE BOARD", "被打下滑板" },
            { "PULLED OFF THE BOARD", "被拽下滑板" },
            { "PUSHED OFF THE BOARD", "被推下滑板" },
            { "SLAMMED INTO A WALL", "一头撞墙" },
            { "CRASHED", "撞车了" },
            { "HIT A WALL MID-AIR", "空中撞墙" },
            { "MISSED THE BOARD", "没踩到滑板" },
            { "DIDN'T FINISH THE FRONTFLIP", "前空翻没转完" },
            { "DIDN'T FINISH THE BACKFLIP", "后空翻没转完" },
            { "DIDN'T FINISH THE FLIP", "翻板没转完" },
            { "LANDED SIDEWAYS", "横着落地" },
            { "LEGS GAVE UP", "腿软了" },
            { "STILL HOLDING THE BOARD", "还抓着滑板呢" },
            { "MONSTER BONK!", "撞上怪物！" },
            { "THROWN OFF THE MONSTER - COMBO SAVED", "被怪物甩下来 - 连招保住了" },
            { "YOUR BOARD SNAPPED!", "你的滑板断了！" },
            { "THE BOARD DOESN'T FLOAT", "滑板不会浮在水上" },
            { "NOT IN BED", "床上不行" },
            { "NOT WHILE SITTING", "坐着不行" },
            { "NO JUMPING ON THE BED", "不许在床上跳" },
            { "CAN'T DO THAT ON A BOARD", "在滑板上做不了这个" },
            { "NEW BEST COMBO!", "新的最佳连招！" },
            { "RANK UP: ", "段位提升：" },
            { " IN YOUR RECORDS", " 进入你的纪录" },
            { "AURA GOD SMACK!!!", "气场之神的一击！！！" },
            { "MONSTER SMACKED! +", "抽中怪物！+" },
            { "HUMBLED", "被打脸了" },
            { "IT'S CHASING YOU - RIDE!", "它在追你 - 快滑！" },
            { "ESCAPED! +", "甩掉了！+" },
            { "ESCAPED!", "甩掉了！" },
            { "OVER THE MONSTER!", "飞过怪物！" },
            { "NOBODY RIGHT IN FRONT OF YOU", "你正前方没有人" },
            { "NOBODY CLOSE ENOUGH TO GRAB", "附近没有能抓住的人" },
            { "LOST YOUR GRIP", "没抓住，脱手了" },
            { "YOU NEED A BOARD IN YOUR INVENTORY", "背包里需要有一块滑板" },
            { "PUT A ROCKET ON YOUR BOARD FIRST", "先在滑板上装一个火箭" },
            { "THE TANK IS ALREADY FULL", "燃料已经满了" },
            { "ROCKET REFUELED", "火箭加满了" },
            { "ALREADY ON YOUR BOARD", "滑板上已经装了" },
            { "{0} INSTALLED", "已安装：{0}" },
            { "the old {0} dropped at your feet", "旧的{0}掉在你脚边了" },
            { "OUT OF FUEL - BUY A CANISTER", "没燃料了 - 去买一罐" },
            { "THE ROCKET BLEW UP!", "火箭炸了！" },
            { "YOUR BOARD IS CRACKING", "你的滑板开裂了" },
            { "THE BOARD IS ABOUT TO SNAP!", "滑板快断了！" },
            { "YOUR BOARD SNAPPED IN HALF!", "你的滑板断成两半了！" },
            { "buy a new one in the shop", "去商店买块新的" },
            { "INSURANCE PAID OUT!", "保险赔付了！" },
            { "Bail Insurance Co. covered your death - untouchable for {0} s", "Bail Insurance Co. 为你的死亡买单 - {0} 秒内无敌" },
            { "Just keep the policy in your inventory: it saves you from death once", "把保险单放在背包里就行：它能救你一命" },
            { "You're on the board! W - push, A / D - turn, S - brake", "你上滑板了！W - 蹬地，A / D - 转向，S - 刹车" },
            { "Hold SPACE and let go - an ollie. The longer you hold, the higher you jump", "按住空格再松开 - 豚跳（ollie）。按得越久，跳得越高" },
            { "In the air: {0} - flips, SHIFT - grab, A / D - spin. Land straight!", "空中：{0} - 翻板，SHIFT - 抓板，A / D - 旋转。要正着落地！" },
            { "Ollie onto a rail - that's a grind. CTRL on the ground - a manual (riding on the back wheels)", "豚跳上栏杆 - 就是滑杆（grind）。地面上按 CTRL - manual（只用后轮滑）" },
            { "Tricks in a row make a combo. The combo turns into AURA: farm it up to AURA GOD", "连续做动作就是连招。连招会变成气场：一路刷到 AURA GOD" },
            { "Film your tricks - they get views and viewer comments", "把动作拍下来 - 能涨播放量和观众评论" },
            { "{0} - all the controls, {1} - settings, {2} - get off. Have fun!", "{0} - 全部操作，{1} - 设置，{2} - 下滑板。玩得开心！" },
            { "the skater", "这个滑手" },
            { "WANNA RIDE FOR US?", "想为我们代言吗？" },
            { "Film {0} skate tricks on our Ride to Hell pro board. Show the Old World how real riders roll!", "用我们的 Ride to Hell 职业滑板拍下 {0} 个滑板动作。让旧世界看看真正的滑手怎么滑！" },
            { "You're an official Ride to Hell rider now. Keep the board, it's yours.", "你现在是 Ride to Hell 的官方滑手了。滑板留着吧，归你了。" },
            { "We expected more from you. Keep the board... as a reminder.", "我们对你期望更高。滑板留着吧……当个纪念。" },
            { "THE RAILS ARE CALLING", "栏杆在召唤你" },
            { "Film {0} grinds or wallrides: on rails, on walls, even on a monster's back.", "拍下 {0} 次滑杆或飞墙：在栏杆上、墙上，甚至在怪物背上。" },
            { "The metal is crying and we're happy. You're a true grind king.", "金属在哭，我们在笑。你是真正的滑杆之王。" },
            { "The rails are still in one piece. We don't like that.", "栏杆还完好无损。我们不喜欢这样。" },
            { "SHOW THE MONSTERS OUR WHEELS", "让怪物见识我们的轮子" },
            { "Film {0} skate moments with monsters: crash into one, smack one with the board, ride away from a chase or ride on its back.", "拍下 {0} 个和怪物有关的滑板瞬间：撞上怪物、用滑板抽它、甩掉追你的怪物，或者在它背上滑。" },
            { "The monsters fear our wheels now. Thanks for the ad!", "现在怪物都怕我们的轮子了。感谢你的广告！" },
            { "The monsters didn't even notice our wheels. Sad.", "怪物连我们的轮子都没注意到。好惨。" },
            { "WE INSURE THE UNINSURABLE", "我们为不可保之人投保" },
            { "We need bails for our ads. Film {0} falls off your board. We're sending you a policy: if you die, it saves you once (keep it in your inventory).", "我们的广告需要摔车镜头。拍下 {0} 次从滑板上摔下来。我们给你寄一份保险单：如果你死了，它能救你一次（放在背包里）。" },
            { "Great bails! Our ad is going to be a hit. Your payout is attached.", "摔得漂亮！我们的广告要火了。赔付款见附件。" },
            { "You're suspiciously careful. We're reviewing your policy.", "你小心得可疑。我们正在重新审核你的保单。" },
            { "TO MARS ON A SKATEBOARD", "踩着滑板去火星" },
            { "At Boom Rockets we put rockets on everything, even skateboards. We're sending you a booster and fuel. Film {0} rocket rides. Next stop: Mars.", "Boom Rockets 什么都装火箭，滑板也不例外。我们给你寄了推进器和燃料。拍下 {0} 次火箭飞行。下一站：火星。" },
            { "Rocket science works! Boom Rockets stock is up 4000%. Signed: Elon.", "火箭科学真管用！Boom Rockets 股价涨了 4000%。署名：Elon。" },
            { "We had a rapid unscheduled disassembly. We're calling it a success anyway.", "发生了一次快速的计划外解体。不过我们还是算它成功。" },
        };

        /// <summary>
        /// Chinese section titles, with the same keys as SectionsEn and the same fallback as
        /// SectionsFr: own table, then English, then the raw name.
        /// </summary>
        private static readonly Dictionary<string, string> SectionsZh = new Dictionary<string, string>
        {
            { "1. Keys", "按键" },
            { "2. Riding", "滑行" },
            { "3. Air", "空中" },
            { "4. Grinds", "滑杆" },
            { "5. Bails", "摔车" },
            { "6. Trampoline", "蹦床" },
            { "7. Camera", "镜头" },
            { "8. Aura", "气场" },
            { "9. HUD & Sound", "界面和声音" },
            { "10. Shop", "商店" },
            { "11. Skin", "皮肤" },
            { "12. Combat", "滑板抽人" },
            { "13. Video", "视频和评论" },
            { "14. Dev", "开发者" },
        };

        /// <summary>
        /// Chinese descriptions by config key, falling back to DescEn for missing keys. Some trick
        /// names, rank names and option values such as Keyboard, Mouse and AURA GOD stay in English
        /// inside the texts.
        /// </summary>
        private static readonly Dictionary<string, string> DescZh = new Dictionary<string, string>
        {
            { "ToggleSkateboard", "上 / 下滑板" },
            { "Kickflip", "Kickflip（空中）。翻板过程中再按一次 = 两圈 / 三圈" },
            { "Heelflip", "Heelflip（空中）" },
            { "PopShoveIt", "Pop shove-it（空中）" },
            { "TreFlip", "Tre flip（空中）" },
            { "Impossible", "Impossible（空中）" },
            { "ToggleHelp", "显示 / 隐藏操作说明" },
            { "ThirdPerson", "第一 / 第三人称视角" },
            { "SettingsMenu", "打开模组设置" },
            { "Records", "按住查看你的纪录（当前存档）" },
            { "Skitch", "在滑板上靠近怪物或玩家时按住（约 3 米内）：你会抓住对方被拖着走。空中也能用。空中附近没人时按 F = kickflip" },
            { "ThrowBoard", "不在滑板上时：把滑板往前扔，追上去跳上去（别设成 T，那是游戏的表情键；也别设成 V，那是按键说话）" },
            { "Rocket", "滑板装了火箭推进器时按住：烧燃料，让你远远超过平时的最高速度（但几乎没法转弯）" },
            { "SkateTrain", "滑板小火车：在滑板上、正前方有玩家时按住（约 2 米内）- 双手搭在他肩上，跟在后面滑。下一个滑手也能这样搭在你身上" },
            { "Steering", "Keyboard = 用 A/D 转向，像 Skate 3 一样。Mouse = 看哪儿滑哪儿" },
            { "CameraFollowsBoard", "不动鼠标时，镜头会跟着滑板转" },
            { "CameraFollowSpeed", "镜头追上滑板的速度" },
            { "GoofyStance", "站姿：关 = regular（左脚在前），开 = goofy" },
            { "PushSpeed", "蹬地能达到的最高速度（米/秒）" },
            { "PushStrength", "蹬一下增加多少速度（米/秒）" },
            { "PushInterval", "两次蹬地之间的间隔（秒）" },
            { "MaxSpeed", "最高速度，比如下坡时（米/秒）" },
            { "RollFriction", "滑板自己减速有多快" },
            { "TurnSpeed", "转向速度（度/秒）" },
            { "RideHeight", "滑板把你垫高多少" },
            { "BoardWear", "滑板磨损：摔车、重落地、滑杆和抽人都会磨损滑板。磨损的滑板会吱吱响，变慢变弱，最后断成两半" },
            { "WearRate", "滑板磨损速度（1 = 大约重摔 10-12 次就断）" },
            { "BlockedEmotes", "在滑板上不能做的表情（动画名，用逗号分隔）。默认：Workout 2 和 Backflip p1" },
            { "RideBoardScale", "滑行时脚下滑板的大小" },
            { "BodySlopeLean", "在坡上身体跟着滑板倾斜多少（0 = 始终直立，1 = 和滑板完全一样，大于 1 = 比滑板还斜）" },
            { "OllieMin", "短按豚跳的力度" },
            { "OllieMax", "蓄满力的豚跳力度（按住跳跃）" },
            { "AirGravity", "空中的重力" },
            { "SpinSpeed", "空中旋转速度（度/秒）" },
            { "FlipSpeed", "翻板速度（1 = 正常）" },
            { "SaltoSpeed", "前空翻 / 后空翻速度（度/秒）。越快越容易在落地前转完" },
            { "Grinds", "在栏杆和边缘上滑杆（豚跳上去）" },
            { "Wallrides", "飞墙：斜着豚跳撞向墙，沿着墙滑（跳一下下来）" },
            { "MonsterGrinds", "怪物滑杆：从上往下豚跳到怪物身上，在它背上滑（跳一下下来）" },
            { "GrindSparks", "在栏杆上滑时，滑板底下冒火花" },
            { "WheelTrails", "轮子后面留下发光的轨迹，颜色是你的气场段位色（AURA GOD 是彩虹）" },
            { "GrindMagnet", "滑板被吸到栏杆上的距离（米）" },
            { "GrindFriction", "滑杆时掉速有多快" },
            { "Difficulty", "难度。简单：滑板会自己跳过小坎、路沿和台阶，只有比蹬地速度快一点时撞墙才会摔，落地很宽容（横着落地 - 只有完全横着才会摔，翻板没转完、高度都没关系）。普通：只在蹬地速度以内才自动跳过小坎（更快的话路沿会把你绊倒），超过 5 米/秒撞墙会摔，翻板和落差比困难稍微宽容。困难：像 Skate 3 一样 - 以上全都会让你摔" },
            { "RocketCanExplode", "火箭在燃烧时如果你撞车，滑板上的火箭可能会爆炸" },
            { "Bails", "摔车。关 = 撞什么都没事" },
            { "TripSpeed", "轮子撞到障碍物的速度超过这个值（米/秒），你就会从滑板上飞出去" },
            { "WallBailSpeed", "身体撞墙的速度超过这个值（米/秒），你就会摔" },
            { "MaxLandingSpeed", "落地速度超过这个值（米/秒，向下），你的腿就扛不住" },
            { "BailTime", "摔车后在地上躺几秒" },
            { "GetUpCooldown", "站起来后几秒内不能做动作（免得不小心又摔）" },
            { "PickUpAfterBail", "每次摔车后滑板都会飞出去，得走过去捡起来（E）。关 = 滑板回到你脚下" },
            { "ExternalForces", "黑洞、枪击、攻击和爆炸会在滑板上推你，还可能把你撞下来" },
            { "KnockOffStrength", "冲击超过这个值（米/秒）就会把你撞下滑板。越低 = 轻轻一推就下来" },
            { "PullOffStrength", "拉力超过这个值（比如黑洞）就会把你拽下滑板" },
            { "HitDamageBail", "一次受到这么多伤害就会从滑板上摔下来。0 = 受伤不会让你摔" },
            { "BailDamage", "正常速度（约 8 米/秒）摔车时的伤害。更快 = 更多（最多 x2.5），慢 = 更少。0 = 没有伤害" },
            { "AutoBounce", "落到蹦床上时自动弹起来。关 = 只有跳的时候才弹" },
            { "Boost", "蹦床给豚跳加成多少" },
            { "ThirdPersonDistance", "第三人称镜头距离" },
            { "ThirdPersonHeight", "第三人称镜头高度" },
            { "AuraPerSaveFile", "气场跟着存档保存。关 = 所有存档共用一个气场（适合客户端）" },
            { "AuraMultiplier", "气场倍率" },
            { "BailPenalty", "摔车时损失多少气场" },
            { "MonsterBonkAura", "高速撞上怪物获得的气场" },
            { "EscapeAura", "逃脱获得的气场：怪物追你，你滑走甩掉了它" },
            { "AuraGlow", "身边出现段位颜色的光芒，随连招变大（第三人称 F5 可见）" },
            { "ShowRanksAboveHeads", "在其他装了模组的玩家头顶显示气场段位" },
            { "ShareMyRank", "其他装了模组的玩家能看到你头顶的段位" },
            { "ShowHUD", "显示模组界面" },
            { "ShowSpeed", "显示速度" },
            { "ShowChaseHUD", "被怪物追时的提示：“它在追你”、逃跑计时、“太慢了 - 快蹬！”" },
            { "HudScale", "界面大小" },
            { "Volume", "滑板音量" },
            { "PushVolume", "蹬地声音量（和其他声音分开）" },
            { "PerformanceMode", "低配电脑模式：没有轮子发光轨迹和气场光芒，滑板没有影子，火花和火焰更少，火箭没有烟，爆炸更简单。滑行和动作完全一样" },
            { "TalkDuck", "你说话时滑板声音降到这个音量，这样摄像机录像里能听到你的声音。1 = 不降低" },
            { "Language", "整个模组的语言：这个菜单、屏幕文字、提示、纪录、设置文件、物品名称、被抽怪物头上的字。Auto = 跟随游戏菜单。（动作名和段位名保持英文）" },
            { "CommentsLanguage", "你视频下观众评论的语言。Auto = 跟随游戏菜单。每个玩家看到的都是自己选的语言" },
            { "DevTools", "这个菜单里的“开发者”页：给物品、开始赞助合约、气场、修滑板等等。用来测试模组" },
            { "ConfigVersion", "（内部）" },
            { "TutorialDone", "第一次滑行的提示已经显示过了（false = 再显示一次）" },
            { "TotalAura", "（旧设置，已移到 cwskate_progress.txt）" },
            { "BestCombo", "（旧设置，已移到 cwskate_progress.txt）" },
            { "OwnsSkateboard", "（旧设置，已移到 cwskate_progress.txt）" },
            { "SwingEnabled", "手里拿着滑板时按鼠标左键 = 用滑板抽" },
            { "SwingCooldown", "两次抽打之间的间隔（秒）" },
            { "SwingRange", "抽打距离（米）" },
            { "KnockForce", "被抽的人被击退多远" },
            { "KnockdownTime", "被抽的人倒地几秒" },
            { "HitPlayers", "可以抽其他玩家。关 = 只能抽怪物" },
            { "PlayerHitDamage", "每次抽玩家造成的伤害（0 = 没有伤害，只是摔倒）" },
            { "MonsterHitAura", "抽中怪物获得的气场（同一只怪物最多每 5 秒一次）" },
            { "AuraGodSmack", "达到最高气场段位（AURA GOD）时，一抽就把怪物抽飞，你还会跳舞" },
            { "ExplosiveFuel", "地上的火箭燃料和火箭推进器被滑板抽到或者重重撞到东西时会爆炸（旁边的也会连环爆炸）" },
            { "HumbleOnDeath", "如果你在 AURA GOD 时抽过的怪物之后（3 分钟内）杀了你，你会失去全部气场，评论会说你被打脸了" },
            { "ShowDebugInfo", "屏幕上的调试信息：速度、状态、连招、磨损、燃料、合约" },
            { "InfiniteRocketFuel", "火箭燃料永远用不完" },
            { "UnbreakableBoard", "滑板永远不会坏：没有磨损" },
            { "PerfectLandings", "每次落地都成功（翻板没转完、横着、高度 - 都没关系）" },
            { "SuperJump", "豚跳力度 x1.8" },
            { "DoubleSpeed", "蹬地速度和最高速度 x2" },
            { "LowGravity", "空中低重力 - 飞得久，好做动作" },
            { "SkateContent", "拍到镜头里的动作能获得播放量和关于滑板的观众评论" },
            { "ContentMultiplier", "视频里滑板内容的播放量倍率" },
            { "ContentBonuses", "播放量加成：高难度动作、高度和时长、附近有怪物、自拍、一起滑、低血量、气场段位" },
            { "Skin", "滑板图案。图片在模组旁边的 SkateSkins 文件夹里，可以加你自己的" },
        };
    }
}
