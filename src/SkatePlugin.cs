/*
 * Sets up the mod when the plugin loads. Awake binds every setting into numbered BepInEx config
 * sections, runs one-way migrations keyed on a stored config version, then binds the old progress
 * keys. After that it initializes skins and comments, registers items, applies Harmony patches one
 * type at a time, and creates a persistent manager object. The static fields act as shared state:
 * other code reads them once Awake has run, and all of them are null before that. Steps run in a
 * fixed order, so each entry is bound before anything here reads or migrates it.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using Photon.Pun;

namespace CWSkate
{
    /// <summary>
    /// Both attributes take the same Guid and Version constants, and Awake also uses Guid as the
    /// Harmony id, so editing a constant changes every one of these identities together.
    /// </summary>
    [ContentWarningPlugin(Guid, Version, false)]
    [BepInPlugin(Guid, "CW Skate", Version)]
    public class SkatePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// This string is the plugin id and, further down, the Harmony instance id, so patches
        /// applied by Awake are owned under it.
        /// </summary>
        public const string Guid = "com.zalvirix.cwskate";
        public const string Version = "1.0.0";

        /// <summary>
        /// Set at the top of Awake and never cleared here, so it holds the plugin component for the
        /// rest of the session and is null before Awake runs.
        /// </summary>
        internal static SkatePlugin Instance;
        /// <summary>
        /// Assigned before any logging call in Awake, so the warning and error paths during item
        /// registration and patching can use it.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log;
        internal static ConfigFile Cfg;

        /// <summary>
        /// SkitchKey and KickflipKey both default to F, and ThrowKey and HeelflipKey both default
        /// to G. Their descriptions split them by situation: near someone or in the air for F, and
        /// off the board or in the air for G.
        /// </summary>
        internal static ConfigEntry<KeyCode> ToggleKey, KickflipKey, HeelflipKey, ShoveItKey, TreFlipKey, ImpossibleKey, HelpKey, ThirdPersonKey, MenuKey, RecordsKey, ThrowKey, SkitchKey, TrainKey, RocketKey;

        internal static ConfigEntry<SteeringMode> Steering;
        internal static ConfigEntry<SkateDifficulty> Difficulty;
        internal static ConfigEntry<bool> ExplosiveFuel, RocketCanExplode, CameraFollow;
        internal static ConfigEntry<float> CameraFollowSpeed;
        internal static ConfigEntry<bool> GoofyStance;
        /// <summary>
        /// Every float entry here is bound with a range, so BepInEx clamps values loaded from the
        /// file into that range.
        /// </summary>
        internal static ConfigEntry<float> PushSpeed, PushImpulse, PushInterval, MaxSpeed, RollFriction, TurnSpeed, RideHeight, OllieMin, OllieMax, AirGravity, SpinSpeed, FlipSpeed, SaltoSpeed;
        internal static ConfigEntry<bool> GrindsEnabled, WallridesEnabled, MonsterGrinds, ShowGrindSparks, ShowWheelTrails;
        internal static ConfigEntry<float> GrindMagnet, GrindFriction, TripSpeed, WallBailSpeed, MaxLandingSpeed, BailTime, GetUpCooldown;
        internal static ConfigEntry<bool> Bails, ExternalForcesOn, PickUpAfterBail;
        internal static ConfigEntry<float> KnockOffStrength, PullOffStrength;
        /// <summary>
        /// HitDamageBail is an int entry and must be described with the int overload of D, because
        /// BepInEx rejects a range whose value type differs from the entry type.
        /// </summary>
        internal static ConfigEntry<int> HitDamageBail;
        internal static ConfigEntry<bool> TrampolineAutoBounce;
        internal static ConfigEntry<float> TrampolineBoost, ThirdPersonDistance, ThirdPersonHeight;
        internal static ConfigEntry<bool> SwingEnabled, HitPlayers, AuraGodSmack, HumbleOnDeath;
        internal static ConfigEntry<float> SwingCooldown, SwingRange, KnockForce, KnockdownTime;
        internal static ConfigEntry<int> PlayerHitDamage, MonsterHitAura;
        internal static ConfigEntry<bool> SkateContent, ContentBonuses, WearEnabled;
        internal static ConfigEntry<float> WearRate, ContentMultiplier, RideBoardScale;
        internal static ConfigEntry<bool> AuraPerSaveFile, AuraGlow, ShowHUD, ShowSpeed, ShowRanks, ShareRank, ShowChaseHUD, PerformanceMode;
        internal static ConfigEntry<string> Skin, BlockedEmotes;
        internal static ConfigEntry<MenuLanguage> Language, CommentsLanguage;
        /// <summary>
        /// All eight flags default to false, and Awake attaches a change handler only to DevTools.
        /// </summary>
        internal static ConfigEntry<bool> DevTools, DevShowDebug, DevInfiniteFuel, DevNoWear, DevSuperJump, DevDoubleSpeed, DevLowGravity, DevPerfectLandings;
        internal static ConfigEntry<float> BodySlopeLean;
        /// <summary>
        /// Stored in the Internal section alongside ConfigVersion rather than in a user-facing
        /// section.
        /// </summary>
        internal static ConfigEntry<bool> TutorialDone;
        internal static ConfigEntry<int> BailPenalty, MonsterBonkAura, EscapeAura, BailDamage;
        internal static ConfigEntry<float> AuraMultiplier, HudScale;
        internal static ConfigEntry<float> Volume, PushVolume;
        /// <summary>
        /// TalkDuck is a volume level from 0 to 1, where 1 means no ducking.
        /// </summary>
        internal static ConfigEntry<float> TalkDuck;

        // legacy keys (migrated into cwskate_progress.txt)
        private static ConfigEntry<int> ConfigVersion;
        /// <summary>
        /// These are bound after the migrations, under the Progress section. Binding creates them
        /// with defaults of 0 or false when the file lacks them. They are internal so that other
        /// code can read their loaded values.
        /// </summary>
        internal static ConfigEntry<long> OldTotalAura, OldBestCombo;
        internal static ConfigEntry<bool> OldOwnsSkateboard;

        /// <summary>
        /// With null acceptable values, BepInEx applies no clamping, so this overload suits keys,
        /// enums, bools and strings.
        /// </summary>
        private static ConfigDescription D(string text)
        {
            return new ConfigDescription(text, null);
        }
        /// <summary>
        /// AcceptableValueRange makes BepInEx clamp out-of-range values. For example, PushSpeed set
        /// to 25 in the file reads back as 20.
        /// </summary>
        private static ConfigDescription D(string text, float min, float max)
        {
            return new ConfigDescription(text, new AcceptableValueRange<float>(min, max));
        }
        /// <summary>
        /// Overload choice follows the literal types: D(text, 0, 100) picks this int version, while
        /// D(text, 0f, 1f) picks the float one. A float entry given int literals would get an int
        /// range, which BepInEx refuses with an exception at bind time.
        /// </summary>
        private static ConfigDescription D(string text, int min, int max)
        {
            return new ConfigDescription(text, new AcceptableValueRange<int>(min, max));
        }
        /// <summary>
        /// Unity calls this once on the plugin component. Everything below runs in sequence, and a
        /// throw outside the two try blocks would stop the later steps.
        /// </summary>
        private void Awake()
        {
            // These three statics are filled before any Bind call, so code that runs during this
            // method can already reach the plugin, its logger and its config file.
            Instance = this;
            Log = Logger;
            Cfg = Config;

            // 1. Keys
            ToggleKey = Config.Bind("1. Keys", "ToggleSkateboard", KeyCode.B, D("Встать на доску / слезть"));
            KickflipKey = Config.Bind("1. Keys", "Kickflip", KeyCode.F, D("Кикфлип (в воздухе). Ещё раз во время флипа = дабл/трипл"));
            HeelflipKey = Config.Bind("1. Keys", "Heelflip", KeyCode.G, D("Хилфлип (в воздухе)"));
            ShoveItKey = Config.Bind("1. Keys", "PopShoveIt", KeyCode.X, D("Поп шов-ит (в воздухе)"));
            TreFlipKey = Config.Bind("1. Keys", "TreFlip", KeyCode.C, D("Тре флип (в воздухе)"));
            ImpossibleKey = Config.Bind("1. Keys", "Impossible", KeyCode.Z, D("Импосибл (в воздухе)"));
            HelpKey = Config.Bind("1. Keys", "ToggleHelp", KeyCode.H, D("Показать / скрыть управление"));
            ThirdPersonKey = Config.Bind("1. Keys", "ThirdPerson", KeyCode.F5, D("Вид от первого / третьего лица"));
            MenuKey = Config.Bind("1. Keys", "SettingsMenu", KeyCode.F8, D("Открыть меню настроек мода"));
            RecordsKey = Config.Bind("1. Keys", "Records", KeyCode.Tab, D("Держи, чтобы посмотреть рекорды (текущее сохранение)"));
            // Defaults to the same key as KickflipKey. The description makes F skitch when someone
            // is within about 3 m and kickflip otherwise in the air.
            SkitchKey = Config.Bind("1. Keys", "Skitch", KeyCode.F, D(
                "Держи на доске рядом с монстром или игроком (до ~3 м) — цепляешься рукой, и он тебя тащит. Работает и в воздухе. Нажатие F в воздухе без никого рядом — кикфлип"));
            TrainKey = Config.Bind("1. Keys", "SkateTrain", KeyCode.Y, D(
                "Паровозик: держи на доске, когда игрок прямо перед тобой (до ~2 м) — обе руки ему на плечи, и едешь за ним. За тебя так же может зацепиться следующий"));
            RocketKey = Config.Bind("1. Keys", "Rocket", KeyCode.LeftAlt, D("Держи на доске с ракетным ускорителем — ракета жжёт топливо и разгоняет далеко за обычную скорость (но поворачивать почти нельзя)"));
            // The default is G. The version 15 and 16 migrations below move older files off T and
            // V to this key.
            ThrowKey = Config.Bind("1. Keys", "ThrowBoard", KeyCode.G, D("Не на доске: бросить доску вперёд, догнать и запрыгнуть на ходу (не ставь на T — эмоция в игре, и на V — рация)"));

            // 2. Riding
            Steering = Config.Bind("2. Riding", "Steering", SteeringMode.Keyboard, D("Keyboard = поворот на A/D, как в Skate 3. Mouse = едешь туда, куда смотришь"));
            CameraFollow = Config.Bind("2. Riding", "CameraFollowsBoard", true, D("Камера сама разворачивается по ходу доски, когда не двигаешь мышью"));
            // The range is 0.5 to 10, so a file value of 0 is read back as 0.5.
            CameraFollowSpeed = Config.Bind("2. Riding", "CameraFollowSpeed", 3.5f, D("Как быстро камера догоняет доску", 0.5f, 10f));
            GoofyStance = Config.Bind("2. Riding", "GoofyStance", false, D("Стойка: выкл = regular (левая нога впереди), вкл = goofy"));
            PushSpeed = Config.Bind("2. Riding", "PushSpeed", 8.5f, D("Скорость, до которой можно разогнаться толчками (м/с)", 3f, 20f));
            PushImpulse = Config.Bind("2. Riding", "PushStrength", 1.7f, D("Сколько скорости даёт один толчок ногой (м/с)", 0.3f, 6f));
            PushInterval = Config.Bind("2. Riding", "PushInterval", 0.55f, D("Пауза между толчками (сек)", 0.15f, 1.5f));
            MaxSpeed = Config.Bind("2. Riding", "MaxSpeed", 22f, D("Максимальная скорость, например с горки (м/с)", 5f, 50f));
            // The default of 1.2 is also the target of the version 18 migration, which replaces
            // the older 0.85 default.
            BodySlopeLean = Config.Bind("2. Riding", "BodySlopeLean", 1.2f, D("Насколько тело наклоняется вместе с доской на склонах (0 = всегда прямо, 1 = ровно как доска, больше 1 = сильнее доски)", 0f, 2f));
            RollFriction = Config.Bind("2. Riding", "RollFriction", 0.18f, D("Как быстро доска сама замедляется", 0f, 2f));
            TurnSpeed = Config.Bind("2. Riding", "TurnSpeed", 150f, D("Скорость поворота (градусов/сек)", 30f, 400f));
            RideHeight = Config.Bind("2. Riding", "RideHeight", 0.11f, D("На сколько доска поднимает игрока", 0f, 0.3f));
            WearEnabled = Config.Bind("2. Riding", "BoardWear", true, D(
                "Износ доски: падения, жёсткие приземления, гринды и удары доской её изнашивают. Изношенная скрипит, медленнее и слабее, а в конце ломается пополам"));
            // Per its description, 1 means roughly 10 to 12 hard falls before the board breaks.
            // The range 0.1 to 5 scales that.
            WearRate = Config.Bind("2. Riding", "WearRate", 1f, D("Как быстро изнашивается доска (1 = примерно 10–12 сильных падений до поломки)", 0.1f, 5f));
            // Stored as one comma-separated string of animation names. The default lists two
            // emotes.
            BlockedEmotes = Config.Bind("2. Riding", "BlockedEmotes", "Emote_PushUp, Emote_HalfBackflip", D(
                "Эмоции, которые нельзя делать на доске (имена анимаций через запятую). По умолчанию: Воркаут 2 и Сальто назад 1"));

            // 3. Air
            OllieMin = Config.Bind("3. Air", "OllieMin", 6f, D("Сила короткого олли", 2f, 15f));
            // The range reaches 20, above OllieMin's cap of 15, so a fully charged ollie can be
            // set stronger than the strongest short one.
            OllieMax = Config.Bind("3. Air", "OllieMax", 8.5f, D("Сила полностью заряженного олли (держать прыжок)", 2f, 20f));
            AirGravity = Config.Bind("3. Air", "AirGravity", 20f, D("Гравитация в прыжке", 5f, 60f));
            SpinSpeed = Config.Bind("3. Air", "SpinSpeed", 540f, D("Скорость вращения в воздухе (градусов/сек)", 90f, 1500f));
            FlipSpeed = Config.Bind("3. Air", "FlipSpeed", 1f, D("Скорость флипов (1 = обычная)", 0.4f, 3f));
            SaltoSpeed = Config.Bind("3. Air", "SaltoSpeed", 600f, D("Скорость сальто вперёд/назад (градусов/сек). Больше = легче успеть до приземления", 300f, 1200f));

            // 4. Grinds
            GrindsEnabled = Config.Bind("4. Grinds", "Grinds", true, D("Гринды по перилам и краям (запрыгни олли на край)"));
            WallridesEnabled = Config.Bind("4. Grinds", "Wallrides", true, D("Уоллрайд: запрыгни олли на стену под углом и едешь по ней (пробел — спрыгнуть)"));
            ShowGrindSparks = Config.Bind("4. Grinds", "GrindSparks", true, D("Искры из-под доски, когда едешь по перилам"));
            MonsterGrinds = Config.Bind("4. Grinds", "MonsterGrinds", true, D("Гринд по монстру: запрыгни олли сверху на монстра и едешь у него на спине (пробел — спрыгнуть)"));
            GrindMagnet = Config.Bind("4. Grinds", "GrindMagnet", 0.35f, D("Насколько далеко доска «притягивается» к перилам (м)", 0.05f, 1f));
            GrindFriction = Config.Bind("4. Grinds", "GrindFriction", 0.6f, D("Как быстро гаснет скорость на гринде", 0f, 5f));

            // 5. Bails
            Difficulty = Config.Bind("5. Bails", "Difficulty", SkateDifficulty.Normal, D(
                "Сложность. Лёгкая: доска сама перепрыгивает бугорки, бордюры и ступеньки, стены сбивают только чуть выше скорости толчков, приземления прощают ошибки (боком - только если совсем поперёк, недокрученный флип, высота). "
                + "Средняя: бугорки перепрыгивает только на обычной скорости (быстрее - бордюр сбивает), стены сбивают быстрее 5 м/с, флипы и высота чуть мягче, чем на сложной. "
                + "Сложная: как в Skate 3 - всё это сбивает с доски"));
            // Kept in the Bails section even though it concerns the rocket.
            RocketCanExplode = Config.Bind("5. Bails", "RocketCanExplode", true, D(
                "Ракета на доске может взорваться, если врезаться, пока она горит"));
            Bails = Config.Bind("5. Bails", "Bails", true, D("Падения. Выкл = можно врезаться без последствий"));
            // TripSpeed (up to 15) and WallBailSpeed cover separate kinds of impact: hits at the
            // wheels and hits with the body.
            TripSpeed = Config.Bind("5. Bails", "TripSpeed", 2.6f, D("Если врезаться в препятствие у колёс быстрее этого (м/с) — перелетишь через доску", 0.5f, 15f));
            WallBailSpeed = Config.Bind("5. Bails", "WallBailSpeed", 3.2f, D("Если врезаться телом в стену быстрее этого (м/с) — падение", 0.5f, 15f));
            MaxLandingSpeed = Config.Bind("5. Bails", "MaxLandingSpeed", 13f, D("Приземление быстрее этого (м/с вниз) — ноги не выдержат", 5f, 40f));
            BailTime = Config.Bind("5. Bails", "BailTime", 2.4f, D("Сколько секунд лежишь после падения", 0.5f, 6f));
            GetUpCooldown = Config.Bind("5. Bails", "GetUpCooldown", 1.2f, D("Сколько секунд после того, как встал, нельзя делать трюки (чтобы случайно не упасть снова)", 0f, 4f));
            PickUpAfterBail = Config.Bind("5. Bails", "PickUpAfterBail", true, D("После каждого падения доска улетает, и за ней надо сходить и подобрать (E). Выкл = доска сама возвращается под ноги"));
            ExternalForcesOn = Config.Bind("5. Bails", "ExternalForces", true, D("Чёрные дыры, выстрелы, удары и взрывы толкают тебя на доске и могут сбить с неё"));
            // Smaller values mean weaker hits knock the rider off, as the description says. The
            // range is 0.5 to 20 m/s.
            KnockOffStrength = Config.Bind("5. Bails", "KnockOffStrength", 3f, D("Удар сильнее этого (м/с) сбивает с доски. Меньше = падаешь от любого толчка", 0.5f, 20f));
            PullOffStrength = Config.Bind("5. Bails", "PullOffStrength", 10f, D("Притяжение сильнее этого (например чёрная дыра) стаскивает с доски", 1f, 60f));
            // An int range from 0 to 100. BailDamage below uses its own range of 0 to 50.
            HitDamageBail = Config.Bind("5. Bails", "HitDamageBail", 10, D("Урон при сильном ударе при падении", 0, 100));
            BailDamage = Config.Bind("5. Bails", "BailDamage", 10, D("Урон, если упал лицом", 0, 50));

            // 6. Trampoline
            TrampolineAutoBounce = Config.Bind("6. Trampoline", "AutoBounce", false, D("Батут сам подбрасывает при приземлении. Выкл = только если прыгнуть"));
            // A multiplier on the ollie. The floor of 1 means the trampoline never weakens a jump.
            TrampolineBoost = Config.Bind("6. Trampoline", "Boost", 1.8f, D("Во сколько раз батут усиливает олли", 1f, 4f));

            // 7. Camera
            ThirdPersonDistance = Config.Bind("7. Camera", "ThirdPersonDistance", 2.8f, D("Дальность камеры от третьего лица", 1f, 8f));
            // The range starts at -0.5, so the camera can sit below its reference height.
            ThirdPersonHeight = Config.Bind("7. Camera", "ThirdPersonHeight", 0.35f, D("Высота камеры от третьего лица", -0.5f, 2f));

            // 8. Aura
            AuraPerSaveFile = Config.Bind("8. Aura", "AuraPerSaveFile", true, D("Аура хранится в файле сохранения. Выкл = одна аура на всё (для клиента)"));
            AuraMultiplier = Config.Bind("8. Aura", "AuraMultiplier", 1f, D("Множитель получаемой ауры", 0.1f, 10f));
            BailPenalty = Config.Bind("8. Aura", "BailPenalty", 100, D("Штраф за падение", 0, 5000));
            MonsterBonkAura = Config.Bind("8. Aura", "MonsterBonkAura", 500, D("Награда за удар монстра доской", 0, 5000));
            EscapeAura = Config.Bind("8. Aura", "EscapeAura", 300, D("Награда за то, что успел проехать мимо монстра", 0, 5000));
            ShowWheelTrails = Config.Bind("8. Aura", "WheelTrails", true, D("Светящийся след за колёсами цвета твоего ранга ауры (у AURA GOD — радуга)"));
            AuraGlow = Config.Bind("8. Aura", "AuraGlow", true, D("Свечение вокруг тебя цвета твоего ранга, растёт с комбо (видно от третьего лица, F5)"));
            ShowRanks = Config.Bind("8. Aura", "ShowRanksAboveHeads", true, D("Показывать ранг ауры над головами других игроков с модом"));
            ShareRank = Config.Bind("8. Aura", "ShareMyRank", true, D("Другие игроки с модом видят твой ранг над твоей головой"));

            // 9. HUD & Sound
            ShowHUD = Config.Bind("9. HUD & Sound", "ShowHUD", true, D("Показывать интерфейс мода"));
            ShowSpeed = Config.Bind("9. HUD & Sound", "ShowSpeed", true, D("Показывать скорость"));
            // Off by default, unlike the other HUD flags in this section.
            ShowChaseHUD = Config.Bind("9. HUD & Sound", "ShowChaseHUD", false, D("Подсказки во время погони монстра: «IT'S CHASING YOU», таймер побега, «TOO SLOW - PUSH!»"));
            // MenuLanguage.Auto follows the game's menu language. CommentsLanguage below is a
            // separate entry with the same default.
            Language = Config.Bind("9. HUD & Sound", "Language", MenuLanguage.Auto, D(
                "Язык всего мода: это меню, надписи на экране, подсказки, рекорды, файл настроек, названия предметов, надписи над побитым монстром. Auto = как меню игры. (Названия трюков и рангов остаются английскими)"));
            CommentsLanguage = Config.Bind("9. HUD & Sound", "CommentsLanguage", MenuLanguage.Auto, D(
                "Язык комментариев зрителей под твоими видео. Auto = как меню игры. Каждый игрок видит комменты на своём выбранном языке"));
            // The default of 0.77 matches the value the version 14 migration writes over an old
            // 1.0.
            HudScale = Config.Bind("9. HUD & Sound", "HudScale", 0.77f, D("Размер интерфейса", 0.5f, 2f));
            Volume = Config.Bind("9. HUD & Sound", "Volume", 0.8f, D("Громкость звуков доски", 0f, 1f));
            PushVolume = Config.Bind("9. HUD & Sound", "PushVolume", 0.3f, D("Громкость толчка ногой (отдельно от остальных звуков)", 0f, 1f));
            PerformanceMode = Config.Bind("9. HUD & Sound", "PerformanceMode", false, D(
                "Режим для слабых ПК: без светящегося следа за колёсами и свечения ауры, без теней от доски, меньше искр и огня, без дыма ракеты, взрывы попроще. Сам скейт и трюки работают так же"));
            // Lower values duck board sounds more while the player talks, and 1 leaves them
            // unchanged.
            TalkDuck = Config.Bind("9. HUD & Sound", "TalkDuck", 0.2f, D("Пока ты говоришь, звуки доски притихают до этой громкости — чтобы голос было слышно на записи камеры. 1 = не притихать", 0f, 1f));

            // 12. Combat
            SwingEnabled = Config.Bind("12. Combat", "SwingEnabled", true, D("ЛКМ с доской в руках — удар доской"));
            SwingCooldown = Config.Bind("12. Combat", "SwingCooldown", 2f, D("Пауза между ударами (сек)", 0.3f, 4f));
            SwingRange = Config.Bind("12. Combat", "SwingRange", 2.42f, D("Дальность удара (м)", 1f, 4f));
            KnockForce = Config.Bind("12. Combat", "KnockForce", 3.42f, D("Насколько сильно отбрасывает того, кого ударил", 1f, 30f));
            KnockdownTime = Config.Bind("12. Combat", "KnockdownTime", 1.5f, D("Сколько секунд лежит тот, кого ударил", 0f, 5f));
            HitPlayers = Config.Bind("12. Combat", "HitPlayers", true, D("Можно бить других игроков. Выкл = только монстров"));
            PlayerHitDamage = Config.Bind("12. Combat", "PlayerHitDamage", 1, D("Урон игроку при ударе доской", 0, 50));
            // The range tops out at 2000, while the other aura rewards allow up to 5000.
            MonsterHitAura = Config.Bind("12. Combat", "MonsterHitAura", 1000, D("Аура за удар по монстру", 0, 2000));
            AuraGodSmack = Config.Bind("12. Combat", "AuraGodSmack", true, D("На максимальном ранге ауры (AURA GOD) удар по монстру отправляет его в полёт, а ты танцуешь"));
            ExplosiveFuel = Config.Bind("12. Combat", "ExplosiveFuel", true, D(
                "Ракетное топливо и ракетный ускоритель, лежащие на полу, взрываются, если ударить их доской или если они сильно обо что-то ударятся (а рядом лежащие взрываются цепочкой)"));
            // The description sets a three-minute window between the AURA GOD hit and the death.
            HumbleOnDeath = Config.Bind("12. Combat", "HumbleOnDeath", true, D(
                "Если монстр, которого ты ударил на AURA GOD, потом тебя убил (в течение 3 минут) — теряешь всю ауру, а в комментах пишут, что тебя опустили"));

            // 13. Video
            SkateContent = Config.Bind("13. Video", "SkateContent", true, D("Трюки, снятые на камеру, дают просмотры и комментарии зрителей про скейт"));
            ContentMultiplier = Config.Bind("13. Video", "ContentMultiplier", 1f, D("Множитель просмотров за скейт на видео", 0.1f, 5f));
            ContentBonuses = Config.Bind("13. Video", "ContentBonuses", true, D(
                "Бонусы к просмотрам: сложные трюки, высота и длительность, монстр рядом, селфи, катание компанией, мало здоровья, ранг ауры"));

            // 2. Riding (продолжение)
            RideBoardScale = Config.Bind("2. Riding", "RideBoardScale", 1.35f, D("Размер доски под ногами во время езды", 0.8f, 2f));

            // 9. HUD & Sound (допы)
            DevTools = Config.Bind("9. HUD & Sound", "DevTools", false, D("Вкладка «Разработчик» в этом меню: выдать предметы, запустить контракт спонсора, ауру, починить доску и т.п. Для проверки мода"));

            // 14. Dev
            DevShowDebug = Config.Bind("14. Dev", "ShowDebugInfo", false, D("Отладочная информация на экране: скорость, состояние, комбо, износ, топливо, контракт"));
            DevInfiniteFuel = Config.Bind("14. Dev", "InfiniteRocketFuel", false, D("Ракета не тратит топливо"));
            DevNoWear = Config.Bind("14. Dev", "UnbreakableBoard", false, D("Доска не ломается: износ не тратится"));
            DevPerfectLandings = Config.Bind("14. Dev", "PerfectLandings", false, D("Любое приземление удачное (недокрученный флип, боком, высота - не важно)"));
            DevSuperJump = Config.Bind("14. Dev", "SuperJump", false, D("Олли в 1,8 раза сильнее"));
            DevDoubleSpeed = Config.Bind("14. Dev", "DoubleSpeed", false, D("Скорость толчков и максимальная скорость x2"));
            DevLowGravity = Config.Bind("14. Dev", "LowGravity", false, D("Низкая гравитация в прыжке - долгие полёты для трюков"));
            // Runs whenever DevTools changes value while the game is running, so
            // SettingsMenu.Recollect is called without a restart.
            DevTools.SettingChanged += delegate { SettingsMenu.Recollect(); };

            // 11. Skin
            Skin = Config.Bind("11. Skin", "Skin", "default", D("Рисунок доски. Картинки лежат в папке SkateSkins рядом с модом — можно добавлять свои"));

            // Internal
            ConfigVersion = Config.Bind("Internal", "ConfigVersion", 0, D("(служебное)"));
            TutorialDone = Config.Bind("Internal", "TutorialDone", false, D("Подсказки при первом залезании на доску уже были (false = показать ещё раз)"));
            // миграции
            if (ConfigVersion.Value < 14)
            {
                // Mathf.Approximately is used because a float read from text may not equal 1.0f
                // exactly.
                if (Mathf.Approximately(HudScale.Value, 1.0f)) HudScale.Value = 0.77f;
                ConfigVersion.Value = 14;
            }
            // The 15 and 16 steps chain together. A file at version 14 with ThrowKey T becomes V
            // here and then G in the next block, all in the same Awake.
            if (ConfigVersion.Value < 15)
            {
                if (ThrowKey.Value == KeyCode.T) ThrowKey.Value = KeyCode.V; // T конфликтует с эмоциями в игре
                ConfigVersion.Value = 15;
            }
            if (ConfigVersion.Value < 16)
            {
                // Also catches a user who chose V by hand, because the check sees only the current
                // value.
                if (ThrowKey.Value == KeyCode.V) ThrowKey.Value = KeyCode.G; // V — рация в игре
                ConfigVersion.Value = 16;
            }
            if (ConfigVersion.Value < 17)
            {
                // Legendary stays in the enum so older saved values still parse before they are
                // mapped to Normal.
                if (Difficulty.Value == SkateDifficulty.Legendary) Difficulty.Value = SkateDifficulty.Normal; // сложность стала 3 уровня
                ConfigVersion.Value = 17;
            }
            if (ConfigVersion.Value < 18)
            {
                // Uses a tolerance of 0.01. For example, 0.855 is replaced with 1.2, but 0.87 is
                // kept as the user's own choice.
                if (Mathf.Abs(BodySlopeLean.Value - 0.85f) < 0.01f) BodySlopeLean.Value = 1.2f;
                ConfigVersion.Value = 18;
            }
            // legacy (читаются однажды, потом переносятся в cwskate_progress.txt)
            OldTotalAura = Config.Bind("Progress", "TotalAura", 0L, D("(устарело, перенесено в cwskate_progress.txt)"));
            OldBestCombo = Config.Bind("Progress", "BestCombo", 0L, D("(устарело, перенесено в cwskate_progress.txt)"));
            OldOwnsSkateboard = Config.Bind("Progress", "OwnsSkateboard", false, D("(устарело, перенесено в cwskate_progress.txt)"));

            // Called after all bindings and migrations, so the Skin and language entries already
            // hold their final loaded values.
            Skins.Init();
            SkateComments.Init();

            // item registration
            try
            {
                SkateItem.TryRegister();
                SkateParts.EnsureRegistered();
            }
            catch (Exception ex)
            {
                Log.LogWarning("Item not registered yet: " + ex.Message);
            }

            // The Harmony id equals the plugin Guid.
            Harmony harmony = new Harmony(Guid);
            // Types are patched one by one instead of all at once. A failure in one patch class is
            // logged with its type name, and the loop moves on to the rest.
            Type[] types = AccessTools.GetTypesFromAssembly(typeof(SkatePlugin).Assembly);
            foreach (Type type in types)
            {
                // CreateClassProcessor finds the Harmony patch attributes on each type. Types
                // without them produce no patches.
                try { harmony.CreateClassProcessor(type).Patch(); }
                catch (Exception ex) { Log.LogError("Patch " + type.Name + " failed: " + ex.Message); }
            }

            // The manager is created last, so its component starts with config, items and patches
            // already in place.
            GameObject manager = new GameObject("CWSkate_Manager");
            // HideAndDontSave keeps the object out of the hierarchy and out of scene saving.
            // DontDestroyOnLoad then keeps it alive across scene loads.
            manager.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(manager);
            manager.AddComponent<SkateManager>();

            // KeyCode values are printed by name. With the defaults, the message names B to ride
            // and F8 for settings.
            Log.LogInfo("CW Skate " + Version + " loaded. Press " + ToggleKey.Value + " to ride, " + MenuKey.Value + " for settings.");
        }
    }
}
