using System;
using System.Collections.Generic;
using System.IO;
using Photon.Pun;
using UnityEngine;

namespace CWSkate;

/// <summary>
/// Board ownership and trick stats. Two flavours of tracking, switchable in settings:
///  - per save-file (default): data is stored under the save id the master client publishes in the
///    room's custom properties, so aura/stats/top combos are scoped to that save and reset when you
///    start a fresh one
///  - everyone: a single shared pool
///
/// The key is computed at most once per frame, since it is read several times per frame.
///
/// Stored on disk so stats and top combos survive restarts.
/// </summary>
internal static class Progress
{
    private const string GlobalKey = "global";
    private const string RoomSaveKey = "cwskate_save";

    /// <summary>
    /// One line of the progress file per key; the fields follow the column order in the header that
    /// Write puts at the top.
    /// </summary>
    private class Entry
    {
        public bool owns;
        public int pending;
        public long aura, best;
        public Dictionary<string, long> stats = new();
        public List<KeyValuePair<long, string>> top = new(); // value desc, at most TopCount
    }

    private static Dictionary<string, Entry> data;
    private static bool loaded;
    private static float loadRetryAt;
    private static string cachedKey;
    private static int cachedFrame = -1;
    private static float publishTimer;
    public const int TopCount = 5;

    private static string FilePath => Path.Combine(BepInEx.Paths.ConfigPath, "cwskate_progress.txt");

    /// <summary>
    /// Lazy and runs until the file has been read: a failed read is tried again a second later, and
    /// until then Write leaves the file alone, so the stored progress isn't overwritten.
    /// </summary>
    private static void Load()
    {
        if (loaded || (data != null && Time.unscaledTime < loadRetryAt))
            return;
        loadRetryAt = Time.unscaledTime + 1f;
        data ??= new Dictionary<string, Entry>();
        try
        {
            if (File.Exists(FilePath))
            {
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    // Skips the header line that Write always puts first.
                    if (line.StartsWith("#"))
                        continue;
                    var p = line.Split('|');
                    // Lines with fewer than five fields are dropped. The stats and top-combo
                    // columns are optional. If a key repeats, the later line wins.
                    if (p.Length >= 5)
                    {
                        data[p[0]] = new Entry
                        {
                            owns = p[1] == "1",
                            pending = int.TryParse(p[2], out var n) ? Mathf.Max(0, n) : 0,
                            aura = long.TryParse(p[3], out var a) ? a : 0,
                            best = long.TryParse(p[4], out var b) ? b : 0,
                        };
                        if (p.Length > 5)
                            ParseStats(data[p[0]], p[5]);
                        if (p.Length > 6)
                            ParseTop(data[p[0]], p[6]);
                    }
                }
                loaded = true;
            }
            else // migrate the old stored values once
            {
                // Runs only when the file doesn't exist. The Write below creates it, so the old
                // values are copied into the shared key only once.
                data[GlobalKey] = new Entry
                {
                    owns = SkatePlugin.OldOwnsSkateboard.Value,
                    aura = SkatePlugin.OldTotalAura.Value,
                    best = SkatePlugin.OldBestCombo.Value,
                };
                loaded = true;
                Write();
            }
        }
        catch (Exception e)
        {
            SkatePlugin.Log.LogError($"Failed to load progress: {e.Message}");
        }
    }

    private static void ParseStats(Entry e, string s)
    {
        foreach (var part in s.Split(','))
        {
            var i = part.IndexOf('=');
            // Needs a non-empty name before the first '='. Parts with no '=' or a non-numeric
            // value are skipped.
            if (i > 0 && long.TryParse(part[(i + 1)..], out var v))
                e.stats[part[..i]] = v;
        }
    }

    private static void ParseTop(Entry e, string s)
    {
        foreach (var part in s.Split(';'))
        {
            var i = part.IndexOf('~');
            // Entries are appended in file order without re-sorting or trimming, so the list
            // depends on Write having saved it sorted and capped.
            if (i <= 0 || !long.TryParse(part[..i], out var v))
                continue;
            e.top.Add(new KeyValuePair<long, string>(v, part[(i + 1)..]));
        }
    }

    private static string StatsToString(Entry e)
    {
        var parts = new List<string>();
        foreach (var kv in e.stats)
            parts.Add($"{kv.Key}={kv.Value}");
        return string.Join(",", parts);
    }

    private static string TopToString(Entry e)
    {
        var parts = new List<string>();
        foreach (var kv in e.top)
            parts.Add($"{kv.Key}~{kv.Value}");
        return string.Join(";", parts);
    }

    // keep saved names free of the separator characters
    private static string Clean(string s) =>
        s.Replace("|", "/").Replace(";", ",").Replace("~", "-").Replace("\n", " ").Replace("\r", "");

    public static long Stat(string key) => AuraEntry.stats.TryGetValue(key, out var v) ? v : 0;

    /// <summary>
    /// Pass save false to batch several updates, then flush once with Save.
    /// </summary>
    public static void AddStat(string key, long amount, bool save = true)
    {
        var e = AuraEntry;
        e.stats[key] = (e.stats.TryGetValue(key, out var v) ? v : 0) + amount;
        if (save)
            Write();
    }

    /// <summary>Raise a running max (biggest air, rotation, ...). Returns true on a new record.</summary>
    public static bool MaxStat(string key, long value)
    {
        var e = AuraEntry;
        // An equal value is not a new record, so nothing is written.
        if (e.stats.TryGetValue(key, out var v) && v >= value)
            return false;
        e.stats[key] = value;
        Write();
        return true;
    }

    public static List<KeyValuePair<long, string>> TopCombos => AuraEntry.top;

    /// <summary>Record a finished combo; returns its 1-based rank, or 0 if it didn't make the list.</summary>
    public static int AddCombo(long value, string text)
    {
        var top = AuraEntry.top;
        // Keeps the stored text at 140 characters at most: 137 plus "...".
        if (text.Length > 140)
            text = text[..137] + "...";
        var rank = 0;
        // Finds the first slot whose value is strictly lower, so a tie ranks below the existing
        // entry. With [900, 500] a new 500 gets rank 3. When the list is full and the value isn't
        // above the last entry, no slot is found and the rank stays 0.
        for (var i = 0; i <= top.Count && i < TopCount; i++)
        {
            if (i == top.Count || value > top[i].Key)
            {
                rank = i + 1;
                break;
            }
        }
        if (rank == 0)
            return 0;
        top.Insert(rank - 1, new KeyValuePair<long, string>(value, Clean(text)));
        while (top.Count > TopCount)
            top.RemoveAt(top.Count - 1);
        Write();
        return rank;
    }

    /// <summary>Flush to disk (pickup points save immediately, so they survive a crash).</summary>
    public static void Save() => Write();

    private static void Write()
    {
        if (!loaded)
            return;
        try
        {
            var lines = new List<string> { "# CW Skate progress: key|ownsBoard|boardsWaiting|aura|bestCombo|stats|topCombos" };
            foreach (var kv in data)
                lines.Add($"{kv.Key}|{(kv.Value.owns ? 1 : 0)}|{kv.Value.pending}|{kv.Value.aura}|{kv.Value.best}|"
                    + $"{StatsToString(kv.Value)}|{TopToString(kv.Value)}");
            // The whole file is rewritten on every change.
            File.WriteAllLines(FilePath, lines);
        }
        catch (Exception e)
        {
            SkatePlugin.Log.LogError($"Failed to save progress: {e.Message}");
        }
    }

    /// <summary>
    /// The current room's save-file id: the master client uses its own save (else the room name);
    /// other players use the id published in the room's properties, else a host id.
    /// "offline" when not in a room.
    /// </summary>
    public static string SaveKey
    {
        get
        {
            // The null check covers the first call. Within one frame, every caller sees the same
            // key even if the room state changes mid-frame.
            if (cachedFrame == Time.frameCount && cachedKey != null)
                return cachedKey;
            cachedFrame = Time.frameCount;
            // A room name or nickname may hold the file's column separator or a line break.
            cachedKey = ComputeKey().Replace("|", "/").Replace("\n", " ").Replace("\r", "");
            return cachedKey;
        }
    }

    /// <summary>True when there's an actual save file to scope progress to.</summary>
    public static bool HasSave => SaveKey != "offline";

    private static string ComputeKey()
    {
        try
        {
            if (!PhotonNetwork.InRoom)
                return "offline";
            if (PhotonNetwork.IsMasterClient)
            {
                var s = SaveSystem.CurrentSave;
                if (s != null && s.Valid)
                    return "save:" + s.GetSaveID();
                // The master has no valid save, so progress is scoped to the room name instead.
                return "room:" + PhotonNetwork.CurrentRoom.Name;
            }
            var props = PhotonNetwork.CurrentRoom.CustomProperties;
            // This is the id the master publishes in Tick, so guests share the host's save scope
            // once it arrives.
            if (props != null && props.TryGetValue(RoomSaveKey, out var v) && v is string sid && sid.Length > 0)
                return "save:" + sid;
            var host = PhotonNetwork.MasterClient;
            if (host?.CustomProperties != null && host.CustomProperties.TryGetValue("UserID", out var uid))
                return "host:" + uid;
            return "host:" + (host != null ? host.NickName : "unknown");
        }
        catch
        {
            return "offline";
        }
    }

    private static Entry Get(bool perSave)
    {
        Load();
        var key = perSave ? SaveKey : GlobalKey;
        if (!data.TryGetValue(key, out var e))
        {
            e = new Entry();
            // A new key exists only in memory until the next Write.
            data[key] = e;
        }
        return e;
    }

    private static Entry AuraEntry => Get(SkatePlugin.AuraPerSaveFile.Value);

    public static long Aura
    {
        get => AuraEntry.aura;
        set { AuraEntry.aura = value; Write(); }
    }

    public static long BestCombo
    {
        get => AuraEntry.best;
        set { AuraEntry.best = value; Write(); }
    }

    public static void ResetCurrent()
    {
        var e = AuraEntry;
        // Ownership and pending boards are kept; only the score, stats and combos are cleared.
        e.aura = e.best = 0;
        e.stats.Clear();
        e.top.Clear();
        Write();
    }

    /// <summary>
    /// The master client publishes the real save id into the room's custom properties every couple
    /// of seconds, so the other players scope their progress to the same save.
    /// </summary>
    public static void Tick()
    {
        // Unscaled time keeps publishing going while the time scale is zero. The check runs at
        // most every 2 seconds.
        publishTimer -= Time.unscaledDeltaTime;
        if (publishTimer > 0f)
            return;
        publishTimer = 2f;
        try
        {
            if (!PhotonNetwork.InRoom || !PhotonNetwork.IsMasterClient || PhotonNetwork.OfflineMode)
                return;
            var s = SaveSystem.CurrentSave;
            if (s == null || !s.Valid)
                return;
            var id = s.GetSaveID().ToString();
            var props = PhotonNetwork.CurrentRoom.CustomProperties;
            // Skips the network update when the room already carries this id.
            if (props != null && props.TryGetValue(RoomSaveKey, out var v) && v as string == id)
                return;
            PhotonNetwork.CurrentRoom.SetCustomProperties(
                new ExitGames.Client.Photon.Hashtable { { RoomSaveKey, id } });
        }
        catch
        {
            // ignore
        }
    }
}
