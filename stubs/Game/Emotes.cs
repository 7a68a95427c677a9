// Stand-in for the host game: emotes (the emote key plays the equipped emote; data.emoteTime runs while it lasts).
using System.Runtime.CompilerServices;
using UnityEngine;

// What makes an item an emote.
public class EmoteInfo
{
    public string displayName;
    public string animationName;
    public float duration = 3f;
}

public class PlayerEmotes : MonoBehaviour
{
    private Player owner;
    private Item requested;

    public Item currentEmote;

    private Player player => owner != null ? owner : owner = GetComponent<Player>();

    // Starts an emote on the next Update, as a press of the emote key would.
    public void RequestEmote(Item emote)
    {
        requested = emote;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (player == null) return;
        if (player.data.emoteTime > 0f)
        {
            player.data.emoteTime -= Time.deltaTime;
            if (player.data.emoteTime <= 0f)
            {
                player.data.emoteTime = 0f;
                if (player.IsLocal && currentEmote != null) GameItemsStandIn.Say("Emote ended: " + currentEmote.name);
                currentEmote = null;
            }
            return;
        }
        Item wanted = requested;
        requested = null;
        if (wanted == null && player.IsLocal && player.input.emoteIsPressed && player.TryGetInventory(out var inventory))
            wanted = inventory.emote;
        if (wanted != null) DoEmote(wanted);
    }

    public void PlayEmote(Item emote)
    {
        DoEmote(emote);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DoEmote(Item emote)
    {
        if (emote == null || emote.emoteInfo == null || player == null || player.data.dead) return;
        currentEmote = emote;
        player.data.emoteTime = emote.emoteInfo.duration;
        GameItemsStandIn.Say((player.IsLocal ? "Emote: " : "Emote by " + player.name + ": ") + emote.name +
            " (" + emote.emoteInfo.animationName + ", " + emote.emoteInfo.duration + " s)");
    }
}

public static partial class GameItemsStandIn
{
    // The emote the local player's emote key plays (by item name or display name).
    public static bool EquipEmote(string key)
    {
        var item = FindItem(key);
        var p = Player.localPlayer;
        if (item == null || item.emoteInfo == null || p == null || !p.TryGetInventory(out var inv))
        {
            Say("Emote: no emote '" + key + "'");
            return false;
        }
        inv.emote = item;
        Say("Emote key plays " + item.name);
        return true;
    }

    // The local player starts the emote on the next frame.
    public static bool StartEmote(string key)
    {
        var item = FindItem(key);
        var p = Player.localPlayer;
        var emotes = p != null ? p.GetComponent<PlayerEmotes>() : null;
        if (item == null || item.emoteInfo == null || emotes == null)
        {
            Say("Emote: no emote '" + key + "'");
            return false;
        }
        emotes.RequestEmote(item);
        return true;
    }
}
