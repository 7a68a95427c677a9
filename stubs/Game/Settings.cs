// Stand-in for the host game: game settings and language, Unity's localization settings, saves and sound effects.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Zorro.Settings;

namespace Zorro.Settings
{
    public abstract class Setting
    {
    }

    // The game's settings, looked up by type.
    public class SettingsHandler
    {
        private readonly List<Setting> settings = new List<Setting>();

        public void AddSetting(Setting setting) => settings.Add(setting);

        public T GetSetting<T>() where T : Setting
        {
            foreach (var s in settings)
                if (s is T t) return t;
            return null;
        }
    }
}

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public string Code;
        public LocaleIdentifier(string code) { Code = code; }
        public override string ToString() => Code;
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier;

        public static Locale CreateLocale(string code)
        {
            var locale = CreateInstance<Locale>();
            locale.name = code;
            locale.Identifier = new LocaleIdentifier(code);
            return locale;
        }
    }
}

namespace UnityEngine.Localization.Settings
{
    // Unity's localization: whether it is set up, and the language the game shows.
    public static class LocalizationSettings
    {
        public static bool HasSettings { get; set; }
        public static Locale SelectedLocale { get; set; }
    }
}

// The game's language choice: an index into the locales it offers.
public class LanguageSetting : Setting
{
    public int Value;
    public List<Locale> m_locales = new List<Locale>();
}

public class GameHandler : MonoBehaviour
{
    public static GameHandler Instance { get; private set; }

    public SettingsHandler SettingsHandler { get; } = new SettingsHandler();

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }
}

public class SaveSlot
{
    private readonly string id;

    public SaveSlot(string id) { this.id = id; }

    public bool Valid => !string.IsNullOrEmpty(id);
    public string GetSaveID() => id;
}

public static class SaveSystem
{
    public static SaveSlot CurrentSave { get; set; }
}

// A sound effect asset; playing one prints it through GameItemsStandIn.SoundPlayed.
public class SFX_Instance : ScriptableObject
{
    public float volume = 1f;

    public void Play(Vector3 pos, bool ignoreCooldown = false, float volumeMultiplier = 1f, Transform followTransform = null)
    {
        GameItemsStandIn.SoundPlayed?.Invoke("sound " + name + " at " + GameItemsStandIn.Format(pos) +
            " volume " + (volume * volumeMultiplier).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
    }
}

public static partial class GameItemsStandIn
{
    // Makes the game handler with its language setting (English, Russian, French, Chinese) and turns on
    // Unity's localization with English selected.
    public static void SetUpSettings()
    {
        if (GameHandler.Instance == null) new GameObject("GameHandler").AddComponent<GameHandler>();
        var language = GameHandler.Instance.SettingsHandler.GetSetting<LanguageSetting>();
        if (language == null)
        {
            language = new LanguageSetting();
            foreach (var code in new[] { "en", "ru", "fr", "zh-Hans" }) language.m_locales.Add(Locale.CreateLocale(code));
            GameHandler.Instance.SettingsHandler.AddSetting(language);
        }
        LocalizationSettings.HasSettings = true;
        SetGameLanguage("en");
    }

    // The game's language by locale code (e.g. "en", "ru", "fr", "zh-Hans"): the selected locale and the setting's index.
    public static void SetGameLanguage(string code)
    {
        var language = GameHandler.Instance != null ? GameHandler.Instance.SettingsHandler.GetSetting<LanguageSetting>() : null;
        Locale locale = null;
        if (language != null)
        {
            int index = language.m_locales.FindIndex(l => l != null && l.Identifier.Code == code);
            if (index < 0)
            {
                language.m_locales.Add(Locale.CreateLocale(code));
                index = language.m_locales.Count - 1;
            }
            language.Value = index;
            locale = language.m_locales[index];
        }
        LocalizationSettings.SelectedLocale = locale ?? Locale.CreateLocale(code);
    }

    // Without localization settings only the game's language setting tells the language.

    // The current save file's id; null or empty: no valid save.
    public static void SetSave(string saveID) => SaveSystem.CurrentSave = string.IsNullOrEmpty(saveID) ? null : new SaveSlot(saveID);
}
