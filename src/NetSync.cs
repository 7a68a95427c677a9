/*
 * Shares skateboard state between players in a Photon PUN room in two ways. Slowly changing values
 * (ride state, glow, upgrade flags, aura) go out as the local player's custom properties, which
 * the getters read back for any Player through its view's owner. One-off moments such as flips,
 * bails, snaps and skins go out as raised events with codes from 177 to 195. The property setters
 * remember the last value sent and skip repeats, and glow and aura are also throttled by an
 * unscaled-time countdown. EnsureSubscribed must run before OnEvent can receive anything, and
 * OnEvent checks each payload's shape, and for view-based events that the sender owns the view,
 * before passing it on.
 */
using System;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace CWSkate;

/// Networking for Skate. What everyone else sees works off custom properties plus events:
///   cwskate = state   (a player property, set by SetState; 2 = riding, 1 = on the back)
///   code 177 : a flip  — view ID, type byte (Flip), count byte
///   code 178 : a wipeout — view ID, dropped bool
///   code 181 : a grab/grind/spin — view ID, byte kind (Grab)
/// Peers that don't have the mod just never see these; they are a no-op offline.
internal static class NetSync
{
    /// <summary>
    /// Property key that GetState reads from the owner of a player's view.
    /// </summary>
    public const string RidingKey = "cwskate";

    /// <summary>
    /// OnEvent drops any code below EvFlip or above EvPush, so these two must stay the lowest and
    /// highest codes.
    /// </summary>
    const byte EvFlip = 177, EvBail = 178, EvGrab = 181, EvSkin = 182, EvSwing = 183, EvActivity = 184, EvMock = 185, EvThrow = 186, EvSalto = 187, EvSnap = 188, EvHippie = 189, EvSkitch = 190, EvGrindFx = 191, EvRocket = 192, EvTotem = 193, EvBoom = 194, EvPush = 195;
    /// <summary>
    /// StateNone is also the fallback that GetState returns when the property is missing or cannot
    /// be read.
    /// </summary>
    public const int StateNone = 0, StateBack = 1, StateRiding = 2;

    /// <summary>
    /// Starts at -1, which no state constant equals, so the first SetState call always sends.
    /// </summary>
    static int lastSent = -1;

    static bool Online => PhotonNetwork.InRoom && !PhotonNetwork.OfflineMode;

    public static void SetState(int state, bool force = false)
    {
        // With force set, the value is sent again even when it matches the last one sent.
        if (state == lastSent && !force) return;
        try
        {
            // Only the InRoom check applies here, unlike Online, and outside a room lastSent stays
            // unchanged, so the next call retries.
            if (PhotonNetwork.InRoom && PhotonNetwork.LocalPlayer != null)
            {
                var props = new Hashtable();
                props[RidingKey] = state;
                PhotonNetwork.LocalPlayer.SetCustomProperties(props);
                lastSent = state;
            }
        }
        catch (Exception e) { SkatePlugin.Log.LogWarning("SetState failed: " + e.Message); }
    }

    /// <summary>
    /// Returns StateNone if the player has no view, the owner has no properties, or the value is
    /// neither an int nor a byte.
    /// </summary>
    public static int GetState(Player p)
    {
        try
        {
            // The state is read from the view owner's properties, so it reflects what that owner
            // last published.
            var owner = p.refs.view != null ? p.refs.view.Owner : null;
            if (owner == null || owner.CustomProperties == null) return StateNone;
            if (!owner.CustomProperties.TryGetValue(RidingKey, out var v)) return StateNone;
            // The value is accepted as an int or a byte, so a byte 2 still reads as StateRiding.
            if (v is int i) return i;
            if (v is byte b) return b;
            return StateNone;
        }
        catch { return StateNone; }
    }

    /// <summary>
    /// The receiver only accepts flip bytes up to Flip.HalfCab before it casts them back.
    /// </summary>
    public static void SendFlip(Player p, Flip flip, int count) =>
        Send(EvFlip, new object[] { p.refs.view.ViewID, (byte)flip, (byte)count });

    /// <summary>
    /// The element order here must match OnEvent's checks of d[1] to d[4] for EvSnap.
    /// </summary>
    public static void SendSnap(Player p, UnityEngine.Vector3 pos, UnityEngine.Quaternion rot, UnityEngine.Vector3 vel, float scale) =>
        Send(EvSnap, new object[] { p.refs.view.ViewID, pos, rot, vel, scale });

    /// <summary>
    /// With no player or no view, the call returns quietly and nothing is sent.
    /// </summary>
    public static void SendGrindFx(Player p, bool on, bool slide)
    {
        if (p == null || p.refs.view == null) return;
        Send(EvGrindFx, new object[] { p.refs.view.ViewID, on, slide });
    }

    /// <summary>
    /// Not tied to a view. Receivers clamp the power to between 0.3 and 3, so a 5 plays as 3.
    /// </summary>
    public static void SendBoom(UnityEngine.Vector3 at, float power) =>
        Send(EvBoom, new object[] { at, power });

    public static void SendPush(Player p, float duration)
    {
        if (p == null || p.refs.view == null) return;
        Send(EvPush, new object[] { p.refs.view.ViewID, duration });
    }

    public static void SendTotem(Player p) { if (p == null || p.refs.view == null) return; Send(EvTotem, new object[] { p.refs.view.ViewID }); }

    public static void SendRocket(Player p, bool on)
    {
        if (p == null || p.refs.view == null) return;
        Send(EvRocket, new object[] { p.refs.view.ViewID, on });
    }

    /// <summary>
    /// Receivers treat a missing or non-bool fourth element as train = false.
    /// </summary>
    public static void SendSkitch(Player p, int targetViewID, bool rightHand, bool train) =>
        Send(EvSkitch, new object[] { p.refs.view.ViewID, targetViewID, rightHand, train });

    public static void SendHippie(Player p, UnityEngine.Vector3 boardPos, float yaw, float speed) =>
        Send(EvHippie, new object[] { p.refs.view.ViewID, boardPos, yaw, speed });

    public static void SendSalto(Player p, int dir, int count, float speed) =>
        Send(EvSalto, new object[] { p.refs.view.ViewID, dir, count, speed });

    public static void SendBail(Player p, bool dropped) =>
        Send(EvBail, new object[] { p.refs.view.ViewID, dropped });

    public const string GlowKey = "cwskate_glow";
    /// <summary>
    /// lastGlowSent starts at int.MinValue, meaning nothing has been published yet.
    /// </summary>
    static float glowTimer; static int lastGlowSent = int.MinValue;

    /// What the skate spot you're on is doing to you, as a player property: -1 = nothing.
    public static void SetGlow(int value)
    {
        // The countdown only moves while SetGlow is being called. A change within 0.25 s of the
        // last send is held back: send 3 at t=0, switch to 5 at t=0.1, and 5 goes out on the first
        // call at or after t=0.25.
        glowTimer -= UnityEngine.Time.unscaledDeltaTime;
        if (value == lastGlowSent || glowTimer > 0) return;
        glowTimer = 0.25f;
        try
        {
            // Resetting the cache means the current value is sent again on the first call after
            // re-entering a room.
            if (!PhotonNetwork.InRoom || PhotonNetwork.LocalPlayer == null) { lastGlowSent = int.MinValue; return; }
            var props = new Hashtable(); props[GlowKey] = value;
            PhotonNetwork.LocalPlayer.SetCustomProperties(props);
            lastGlowSent = value;
        }
        catch { }
    }

    /// <summary>
    /// Returns -1 when the property is missing, is not an int, or reading it throws.
    /// </summary>
    public static int GetGlow(Player p)
    {
        try
        {
            var owner = p.refs.view != null ? p.refs.view.Owner : null;
            if (owner == null || owner.CustomProperties == null) return -1;
            if (owner.CustomProperties.TryGetValue(GlowKey, out var v) && v is int i) return i;
            return -1;
        }
        catch { return -1; }
    }

    public const string UpgradesKey = "cwskate_upg";
    static int lastUpgradesSent = int.MinValue;

    /// Board-upgrade flags, as a player property.
    public static void SetUpgrades(int flags)
    {
        // Deduplicated only, with no timer, so every change is sent at once.
        if (flags == lastUpgradesSent) return;
        try
        {
            // As with glow, the cache is cleared outside a room so the flags are sent again after
            // joining.
            if (!PhotonNetwork.InRoom || PhotonNetwork.LocalPlayer == null) { lastUpgradesSent = int.MinValue; return; }
            var props = new Hashtable(); props[UpgradesKey] = flags;
            PhotonNetwork.LocalPlayer.SetCustomProperties(props);
            lastUpgradesSent = flags;
        }
        catch { }
    }

    public static int GetUpgrades(Player p)
    {
        try
        {
            var owner = p.refs.view != null ? p.refs.view.Owner : null;
            if (owner == null || owner.CustomProperties == null) return 0;
            // A missing or non-int value reads as 0, meaning no flags.
            return owner.CustomProperties.TryGetValue(UpgradesKey, out var v) && v is int i ? i : 0;
        }
        catch { return 0; }
    }

    public static void SendThrow(Player p, UnityEngine.Vector3 velocity) =>
        Send(EvThrow, new object[] { p.refs.view.ViewID, velocity });

    /// <summary>
    /// Not tied to a view. Receivers act only on a payload of exactly one int.
    /// </summary>
    public static void SendMock(int monsterViewID) =>
        Send(EvMock, new object[] { monsterViewID });

    /// A trick from the local player.
    public static void SendActivity(SkateAct kind, int combo, string trick, float power) =>
        Send(EvActivity, new object[] { (byte)kind, combo, trick ?? "", power });

    /// <summary>
    /// Receivers play this on the sender's held skateboard item, not through RemoteBoard.
    /// </summary>
    public static void SendSwing(Player p) => Send(EvSwing, new object[] { p.refs.view.ViewID });

    public static void SendGrab(Player p, Grab g) =>
        Send(EvGrab, new object[] { p.refs.view.ViewID, (byte)g });

    /// Ride aura, written to a player property (1s tick): the aura value, or -1 when not shared.
    public const string AuraKey = "cwskate_aura";
    /// <summary>
    /// The aura countdown runs on unscaled time, so a pause or time-scale change does not slow it.
    /// </summary>
    static float auraTimer; static long lastAuraSent = long.MinValue;

    public static void TickAura()
    {
        // Checks at most once per second of unscaled time. An unchanged value still restarts the
        // one-second wait.
        auraTimer -= UnityEngine.Time.unscaledDeltaTime;
        if (auraTimer > 0) return;
        auraTimer = 1f;
        try
        {
            if (!PhotonNetwork.InRoom || PhotonNetwork.LocalPlayer == null) { lastAuraSent = long.MinValue; return; }
            // A negative aura is published as 0, for example -5 becomes 0, so -1 only ever means
            // the player chose not to share.
            long value = SkatePlugin.ShareRank.Value ? Math.Max(0L, Progress.Aura) : -1L;
            if (value == lastAuraSent) return;
            var props = new Hashtable(); props[AuraKey] = value;
            PhotonNetwork.LocalPlayer.SetCustomProperties(props);
            lastAuraSent = value;
        }
        catch { }
    }

    /// <summary>
    /// Returns -1 for missing, unreadable or non-numeric values, which readers cannot tell apart
    /// from not shared.
    /// </summary>
    public static long GetAura(Player p)
    {
        try
        {
            var owner = p.refs.view != null ? p.refs.view.Owner : null;
            if (owner == null || owner.CustomProperties == null) return -1;
            if (!owner.CustomProperties.TryGetValue(AuraKey, out var v)) return -1;
            // The value may arrive as a long or an int, and both are accepted.
            if (v is long l) return l;
            if (v is int i) return i;
            return -1;
        }
        catch { return -1; }
    }

    /// The local deck graphic and grip tape, to the given actors or to everyone else.
    public static void SendSkin(byte[] graphic, byte[] grip, int[] targets)
    {
        try
        {
            // Nothing is sent offline, outside a room, or when the local player is alone.
            if (!Online || PhotonNetwork.CurrentRoom.PlayerCount < 2) return;
            var opts = new RaiseEventOptions { Receivers = ReceiverGroup.Others };
            // A null or empty targets array keeps the default of all other players. Otherwise only
            // the listed actor numbers receive the event.
            if (targets != null && targets.Length > 0) opts.TargetActors = targets;
            PhotonNetwork.RaiseEvent(EvSkin, new object[] { graphic, grip }, opts, SendOptions.SendReliable);
        }
        catch (Exception e) { SkatePlugin.Log.LogWarning("Skin send failed: " + e.Message); }
    }

    /// <summary>
    /// Every event except the skin goes out here, reliably, to all other players. Failures are
    /// logged rather than thrown.
    /// </summary>
    static void Send(byte code, object[] data)
    {
        try
        {
            if (!Online || PhotonNetwork.CurrentRoom.PlayerCount < 2) return;
            PhotonNetwork.RaiseEvent(code, data, new RaiseEventOptions { Receivers = ReceiverGroup.Others },
                SendOptions.SendReliable);
        }
        catch (Exception e) { SkatePlugin.Log.LogWarning("RaiseEvent failed: " + e.Message); }
    }

    /// <summary>
    /// Holds the client whose EventReceived currently has OnEvent attached.
    /// </summary>
    static LoadBalancingClient subscribed;
    public static void EnsureSubscribed()
    {
        var client = PhotonNetwork.NetworkingClient;
        // Repeated calls with the same client do nothing, so the handler is never attached twice.
        if (ReferenceEquals(client, subscribed)) return;
        // If the networking client has been replaced, the handler is detached from the old one
        // before being attached to the new one.
        if (subscribed != null) subscribed.EventReceived -= OnEvent;
        if (client != null) client.EventReceived += OnEvent;
        subscribed = client;
    }

    static void OnEvent(EventData e)
    {
        // This cheap range check drops unrelated Photon events before their payload is touched.
        if (e.Code < EvFlip || e.Code > EvPush) return;
        try
        {
            // Each event this class handles carries a non-empty object array, so anything else is
            // ignored.
            if (e.CustomData is not object[] d || d.Length < 1) return;
            // Events not tied to a player's view.
            if (e.Code == EvMock) { if (d.Length == 1 && d[0] is int monster) Mockery.StartFromNetwork(monster); return; }
            // Kaboom, the last kind, bounds the byte before the enum cast. The fourth element (power) is optional and
            // defaults to 1.
            if (e.Code == EvActivity) { if (d.Length >= 3 && d[0] is byte ak && d[1] is int ac && d[2] is string at && ak <= (int)SkateAct.Kaboom)
                    SkateActivity.Record(e.Sender, (SkateAct)ak, ac, at, d.Length > 3 && d[3] is float ap ? ap : 1f); return; }
            // Boom effects play at a world position that needs no view lookup.
            if (e.Code == EvBoom) { if (d.Length >= 2 && d[0] is UnityEngine.Vector3 boomPos && d[1] is float boomPower) Boom.Effects(boomPos, UnityEngine.Mathf.Clamp(boomPower, 0.3f, 3f)); return; }
            // Skins are keyed by the sender's actor number, not by a view.
            if (e.Code == EvSkin) { if (d.Length >= 2 && d[0] is byte[] graphic && d[1] is byte[] grip) Skins.OnRemoteSkin(e.Sender, graphic, grip); return; }
            // All remaining codes carry the view ID in element 0.
            if (d[0] is not int viewID) return;
            var view = PhotonView.Find(viewID);
            if (view == null) return;
            // Only take an event *about* that board's own player.
            if (view.OwnerActorNr != e.Sender) return;
            // A swing needs only a Player and its current skateboard item, not a RemoteBoard.
            if (e.Code == EvSwing)
            {
                var sp = view.GetComponent<Player>();
                var sb = sp != null && sp.data.currentItem != null ? sp.data.currentItem.GetComponent<SkateboardItemBehaviour>() : null;
                if (sb != null) sb.PlaySwing();
                return;
            }
            // The totem effect is handed the view's Player component, which may be missing.
            if (e.Code == EvTotem) { SponsorItems.PlayTotemFx(view.GetComponent<Player>()); return; }
            // Every remaining event needs a RemoteBoard on the view, or it is dropped.
            var rb = view.GetComponent<RemoteBoard>();
            if (rb == null) return;
            // Each branch checks the length and element types first, and a payload that fails them
            // is silently ignored. Flip and grab bytes are range-checked before the enum cast.
            if (e.Code == EvFlip && d.Length >= 3 && d[1] is byte f && d[2] is byte c &&
                f <= (int)Flip.HalfCab) rb.OnFlip((Flip)f, c);
            else if (e.Code == EvBail && d.Length >= 2 && d[1] is bool dropped) rb.OnBail(dropped);
            else if (e.Code == EvGrab && d.Length >= 2 && d[1] is byte g && g <= (int)Grab.Method) rb.OnGrab((Grab)g);
            else if (e.Code == EvThrow && d.Length >= 2 && d[1] is UnityEngine.Vector3 v) rb.OnThrow(v);
            else if (e.Code == EvSnap && d.Length >= 5 && d[1] is UnityEngine.Vector3 snapPos && d[2] is UnityEngine.Quaternion snapRot && d[3] is UnityEngine.Vector3 snapVel && d[4] is float snapScale)
                rb.OnSnap(snapPos, snapRot, snapVel, snapScale);
            else if (e.Code == EvSkitch && d.Length >= 3 && d[1] is int targetViewID && d[2] is bool rightHand)
            {
                // The train flag is optional, so a three-element payload still triggers a skitch
                // with train off.
                bool train = d.Length > 3 && d[3] is bool trainFlag && trainFlag;
                rb.OnSkitch(targetViewID, rightHand, train);
            }
            else if (e.Code == EvGrindFx && d.Length >= 3 && d[1] is bool gOn && d[2] is bool gSlide) rb.OnGrindFx(gOn, gSlide);
            else if (e.Code == EvRocket && d.Length >= 2 && d[1] is bool rOn) rb.OnRocket(rOn);
            else if (e.Code == EvHippie && d.Length >= 4 && d[1] is UnityEngine.Vector3 hippiePos && d[2] is float hippieYaw && d[3] is float hippieSpeed)
                rb.OnHippie(hippiePos, hippieYaw, hippieSpeed);
            else if (e.Code == EvSalto && d.Length >= 4 && d[1] is int saltoDir && d[2] is int saltoCount && d[3] is float saltoSpeed) rb.OnSalto(saltoDir, saltoCount, saltoSpeed);
            else if (e.Code == EvPush && d.Length >= 2 && d[1] is float pushDuration) rb.OnPush(pushDuration);
        }
        catch (Exception ex) { SkatePlugin.Log.LogWarning("Bad skate event " + e.Code + ": " + ex.Message); }
    }
}
