// Stand-in for the host game: video content (events, providers, the buffer), the video camera, comments and upload.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using Photon.Pun;
using UnityEngine;
using Zorro.Core.Serizalization;

public abstract class ContentEvent
{
    public abstract ushort GetID();
    public abstract string GetName();
    public abstract float GetContentValue();
    public abstract int GetUniqueID();
    public abstract string[] GetAllComments();

    public virtual Comment GenerateComment()
    {
        var all = GetAllComments();
        return all == null || all.Length == 0 ? null : new Comment(all[UnityEngine.Random.Range(0, all.Length)], "");
    }

    public abstract void Serialize(BinarySerializer serializer);
    public abstract void Deserialize(BinaryDeserializer deserializer);
}

// An event about a player: who and where.
public abstract class PlayerBaseEvent : ContentEvent
{
    public string playerName = "";
    public int actorNumber;
    public Vector3 position;

    protected PlayerBaseEvent()
    {
    }

    protected PlayerBaseEvent(string playerName, int actorNumber, Vector3 worldPosition)
    {
        this.playerName = playerName ?? "";
        this.actorNumber = actorNumber;
        position = worldPosition;
    }

    public override Comment GenerateComment()
    {
        var all = GetAllComments();
        return all == null || all.Length == 0 ? null : new Comment(all[UnityEngine.Random.Range(0, all.Length)], playerName);
    }

    public override void Serialize(BinarySerializer serializer)
    {
        serializer.WriteString(playerName ?? "", Encoding.UTF8);
        serializer.WriteInt(actorNumber);
        serializer.WriteFloat3(position);
    }

    public override void Deserialize(BinaryDeserializer deserializer)
    {
        playerName = deserializer.ReadString(Encoding.UTF8);
        actorNumber = deserializer.ReadInt();
        position = deserializer.ReadFloat3();
    }
}

// The game's own event for a filmed player who is doing an emote.
public class PlayerEmoteContentEvent : PlayerBaseEvent
{
    public const ushort ID = 1;
    public string emote = "";

    public PlayerEmoteContentEvent() { }
    public PlayerEmoteContentEvent(string playerName, int actorNumber, Vector3 worldPosition, string emote)
        : base(playerName, actorNumber, worldPosition)
    {
        this.emote = emote ?? "";
    }

    public override ushort GetID() => ID;
    public override string GetName() => emote;
    public override float GetContentValue() => 40f;
    public override int GetUniqueID() => actorNumber;
    public override string[] GetAllComments() => new[] { "Nice moves!", "why is he doing that lol", "the dance is everything" };

    public override void Serialize(BinarySerializer serializer)
    {
        base.Serialize(serializer);
        serializer.WriteString(emote, Encoding.UTF8);
    }

    public override void Deserialize(BinaryDeserializer deserializer)
    {
        base.Deserialize(deserializer);
        emote = deserializer.ReadString(Encoding.UTF8);
    }
}

// The game's own event for a filmed monster.
public class MonsterContentEvent : ContentEvent
{
    public const ushort ID = 2;
    public string monster = "";
    public int monsterID;

    public MonsterContentEvent() { }
    public MonsterContentEvent(string monster, int monsterID)
    {
        this.monster = monster ?? "";
        this.monsterID = monsterID;
    }

    public override ushort GetID() => ID;
    public override string GetName() => "Monster_" + monster;
    public override float GetContentValue() => 30f;
    public override int GetUniqueID() => monsterID;
    public override string[] GetAllComments() => new[] { "WHAT IS THAT", "run!!!", "that monster is terrifying" };

    public override void Serialize(BinarySerializer serializer)
    {
        serializer.WriteString(monster, Encoding.UTF8);
        serializer.WriteInt(monsterID);
    }

    public override void Deserialize(BinaryDeserializer deserializer)
    {
        monster = deserializer.ReadString(Encoding.UTF8);
        monsterID = deserializer.ReadInt();
    }
}

// Rebuilds an empty event from its id when a saved video is read.
public static class ContentEventIDMapper
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static ContentEvent GetContentEvent(ushort id)
    {
        switch (id)
        {
            case PlayerEmoteContentEvent.ID: return new PlayerEmoteContentEvent();
            case MonsterContentEvent.ID: return new MonsterContentEvent();
            default: return null;
        }
    }
}

public class ContentEventFrame
{
    public ContentEvent contentEvent;
    public float seenAmount;
    public float time;

    public ContentEventFrame(ContentEvent contentEvent, float seenAmount, float time)
    {
        this.contentEvent = contentEvent;
        this.seenAmount = seenAmount;
        this.time = time;
    }
}

// What a recording saw. Frames of the same event (id and unique id) less than a second apart are one moment.
public class ContentBuffer
{
    public const float MergeGap = 1f;

    public class BufferedContent
    {
        public ContentEventFrame frame;
        public float lastTime;

        public float Score => frame.contentEvent.GetContentValue() * frame.seenAmount;
    }

    public List<BufferedContent> buffer = new List<BufferedContent>();

    public void AddFrame(ContentEventFrame frame)
    {
        if (frame == null || frame.contentEvent == null) return;
        var e = frame.contentEvent;
        for (int i = buffer.Count - 1; i >= 0; i--)
        {
            var b = buffer[i];
            var be = b.frame.contentEvent;
            if (be.GetID() != e.GetID() || be.GetUniqueID() != e.GetUniqueID() || frame.time - b.lastTime > MergeGap) continue;
            b.lastTime = frame.time;
            if (frame.contentEvent.GetContentValue() * frame.seenAmount >= b.Score) b.frame = frame;
            return;
        }
        buffer.Add(new BufferedContent { frame = frame, lastTime = frame.time });
    }

    public float GetScore()
    {
        float s = 0f;
        foreach (var b in buffer) s += b.Score;
        return s;
    }
}

public abstract class ContentProvider : MonoBehaviour
{
    public abstract void GetContent(List<ContentEventFrame> contentEvents, float seenAmount, Camera camera, float time);

    // Where the camera sees it.
    public virtual Vector3 GetCenter() => transform.position;
}

// On each player: an emoting player is content.
public class PlayerContentProvider : ContentProvider
{
    public Player player;

    private void Awake()
    {
        if (player == null) player = GetComponentInParent<Player>(true);
    }

    public override Vector3 GetCenter() => player != null ? player.Center() : transform.position;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void GetContent(List<ContentEventFrame> contentEvents, float seenAmount, Camera camera, float time)
    {
        if (player == null || player.data.emoteTime <= 0f) return;
        var emotes = player.GetComponent<PlayerEmotes>();
        string emote = emotes != null && emotes.currentEmote != null ? emotes.currentEmote.name : "";
        var owner = player.refs.view != null ? player.refs.view.Owner : null;
        contentEvents.Add(new ContentEventFrame(new PlayerEmoteContentEvent(owner != null ? owner.NickName : player.name,
            owner != null ? owner.ActorNumber : 0, player.HeadPosition(), emote), seenAmount, time));
    }
}

// On each monster: a filmed monster is content.
public class MonsterContentProvider : ContentProvider
{
    private Player Owner => GetComponentInParent<Player>();

    public override Vector3 GetCenter() => Owner != null ? Owner.Center() : transform.position;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void GetContent(List<ContentEventFrame> contentEvents, float seenAmount, Camera camera, float time)
    {
        var owner = Owner;
        if (owner != null && owner.data.dead) return;
        var view = owner != null ? owner.refs.view : null;
        contentEvents.Add(new ContentEventFrame(new MonsterContentEvent(owner != null ? owner.name : name,
            view != null ? view.ViewID : GetInstanceID()), seenAmount, time));
    }
}

public class Comment
{
    public string Text;
    public string Player;

    public Comment(string text, string player)
    {
        Text = text;
        Player = player;
    }
}

// Shows viewer comments under a video.
public static class CommentUI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetLocalizedText(Comment comment)
    {
        return comment != null ? comment.Text ?? "" : "";
    }

    public static void Show(Comment comment)
    {
        GameItemsStandIn.CommentShown?.Invoke("Comment: " + GetLocalizedText(comment));
    }
}

// A video: what was seen (as read back from the save), its length and views.
public class RecordedVideo
{
    public ContentBuffer content;
    public float length;
    public int views;
    public bool uploaded;
}

// The camera item: click (or the host) starts and stops; while recording it polls the providers in view.
public class VideoCamera : ItemInstanceBehaviour
{
    public const float PollInterval = 0.2f;
    public const float Range = 20f;
    // A provider within Range is in view when it lies within about 60 degrees of the look.
    public const float ViewDot = 0.5f;

    // Whether the one holding the camera is filmed too (as when the camera is turned round).
    public static bool FilmHolder = true;

    private bool recording;
    private float recordTime;
    private float nextPoll;
    private ContentBuffer content;

    public bool IsRecording => recording;

    public override void ConfigItem(ItemInstanceData data, PhotonView playerView)
    {
    }

    private void Update()
    {
        var p = GetComponentInParent<Player>();
        if (isHeldByMe && p != null && p.IsLocal && p.input.clickWasPressed && !p.HasLockedInput() && GlobalInputHandler.CanTakeInput())
        {
            if (recording) StopRecording();
            else StartRecording();
        }
        if (!recording) return;
        if (!isHeldByMe)
        {
            StopRecording();
            return;
        }
        recordTime += Time.deltaTime;
        nextPoll -= Time.deltaTime;
        if (nextPoll > 0f) return;
        nextPoll += PollInterval;
        Poll(p);
    }

    private void OnDisable()
    {
        if (recording) StopRecording();
    }

    public void StartRecording()
    {
        if (recording) return;
        recording = true;
        recordTime = 0f;
        nextPoll = 0f;
        content = new ContentBuffer();
        GameItemsStandIn.Say("Camera: recording");
    }

    private void Poll(Player holder)
    {
        Vector3 eye = transform.position;
        Vector3 look = holder != null && holder.data.lookDirection.sqrMagnitude > 1e-6f ? holder.data.lookDirection.normalized : transform.forward;
        var frames = new List<ContentEventFrame>();
        foreach (var provider in FindObjectsOfType<ContentProvider>())
        {
            float seen = SeenAmount(provider, holder, eye, look);
            if (seen > 0f) provider.GetContent(frames, seen, Camera.main, recordTime);
        }
        foreach (var f in frames) content.AddFrame(f);
    }

    private static float SeenAmount(ContentProvider provider, Player holder, Vector3 eye, Vector3 look)
    {
        if (holder != null && provider.GetComponentInParent<Player>() == holder) return FilmHolder ? 1f : 0f;
        Vector3 to = provider.GetCenter() - eye;
        float dist = to.magnitude;
        if (dist > Range) return 0f;
        if (dist < 0.01f) return 1f;
        float dot = Vector3.Dot(to / dist, look);
        if (dot < ViewDot) return 0f;
        return Mathf.Lerp(0.5f, 1f, (dot - ViewDot) / (1f - ViewDot)) * Mathf.Lerp(1f, 0.4f, dist / Range);
    }

    public void StopRecording()
    {
        if (!recording) return;
        recording = false;
        var video = GameItemsStandIn.SaveVideo(content, recordTime);
        content = null;
        GameItemsStandIn.LastVideo = video;
    }
}

public static partial class GameItemsStandIn
{
    public static RecordedVideo LastVideo;

    // Scores what the camera saw, writes it as the game saves a video, reads it back through the id mapper,
    // and shows one viewer comment per distinct moment.
    internal static RecordedVideo SaveVideo(ContentBuffer seen, float length)
    {
        int views = Mathf.RoundToInt(seen.GetScore());
        Say("Camera: stopped, " + length.ToString("0.0", CultureInfo.InvariantCulture) + " s, " + seen.buffer.Count +
            " moments, " + views + " views");
        foreach (var b in seen.buffer)
            Say("  " + b.frame.contentEvent.GetName() + ": " + Mathf.RoundToInt(b.Score) + " views");

        var writer = new BinarySerializer();
        writer.WriteInt(seen.buffer.Count);
        foreach (var b in seen.buffer)
        {
            writer.WriteUshort(b.frame.contentEvent.GetID());
            b.frame.contentEvent.Serialize(writer);
            writer.WriteFloat(b.frame.seenAmount);
            writer.WriteFloat(b.frame.time);
            writer.WriteFloat(b.lastTime);
        }

        var loaded = new ContentBuffer();
        var reader = new BinaryDeserializer(writer.buffer);
        int count = reader.ReadInt();
        for (int i = 0; i < count; i++)
        {
            ushort id = reader.ReadUshort();
            var e = ContentEventIDMapper.GetContentEvent(id);
            if (e == null)
            {
                Say("Camera: the saved video holds an unknown content event id " + id + "; the rest is lost");
                break;
            }
            e.Deserialize(reader);
            float seenAmount = reader.ReadFloat(), time = reader.ReadFloat(), last = reader.ReadFloat();
            loaded.buffer.Add(new ContentBuffer.BufferedContent { frame = new ContentEventFrame(e, seenAmount, time), lastTime = last });
        }

        var commented = new HashSet<(ushort, int)>();
        foreach (var b in loaded.buffer)
        {
            var e = b.frame.contentEvent;
            if (!commented.Add((e.GetID(), e.GetUniqueID()))) continue;
            var c = e.GenerateComment();
            if (c != null) CommentUI.Show(c);
        }
        return new RecordedVideo { content = loaded, length = length, views = views };
    }

    // Equips the local player's camera (adding one to the inventory when there is none) and starts it.
    public static bool StartRecording()
    {
        var cam = EquipCamera();
        if (cam == null) return false;
        cam.StartRecording();
        return true;
    }

    public static bool StopRecording()
    {
        var p = Player.localPlayer;
        var cam = p != null && p.data.currentItem != null ? p.data.currentItem.GetComponent<VideoCamera>() : null;
        if (cam == null || !cam.IsRecording)
        {
            Say("Camera: not recording");
            return false;
        }
        cam.StopRecording();
        return true;
    }

    // Uploads the last video: its views, and the active deal reviews it.
    public static bool UploadVideo()
    {
        var video = LastVideo;
        if (video == null || video.uploaded)
        {
            Say("Upload: no new video");
            return false;
        }
        video.uploaded = true;
        Say("Upload: video of " + video.length.ToString("0.0", CultureInfo.InvariantCulture) + " s, " + video.views + " views");
        NetworkDealBoss.ReviewUpload(video.content);
        return true;
    }

    private static VideoCamera EquipCamera()
    {
        var p = Player.localPlayer;
        if (p == null || !p.TryGetInventory(out var inv))
        {
            Say("Camera: no local player");
            return null;
        }
        var held = p.data.currentItem != null ? p.data.currentItem.GetComponent<VideoCamera>() : null;
        if (held != null) return held;
        int slot = Array.FindIndex(inv.slots, s => s.ItemInSlot.item != null && s.ItemInSlot.item.itemObject != null &&
            s.ItemInSlot.item.itemObject.GetComponent<VideoCamera>() != null);
        if (slot < 0)
        {
            var camera = FindItem("Camera");
            if (camera == null || !inv.TryAddItem(new ItemDescriptor(camera, new ItemInstanceData(Guid.NewGuid())), out var added))
            {
                Say("Camera: no camera and no free slot for one");
                return null;
            }
            slot = added.SlotID;
        }
        p.data.selectedItemSlot = slot;
        p.UpdateHeldItem();
        return p.data.currentItem != null ? p.data.currentItem.GetComponent<VideoCamera>() : null;
    }
}
