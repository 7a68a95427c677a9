// Stand-in for the host game: items, the item database, item instances and their data entries.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;
using Zorro.Core;

public enum ShopItemCategory { Invalid = 0, Items = 1, Tool = 2 }

public class Item : ScriptableObject
{
    public enum ItemType { Default, Held }

    public byte id;
    public string persistentID;
    public string displayName;
    public Sprite icon;
    public GameObject itemObject;
    public ItemType itemType;
    public bool purchasable;
    public ShopItemCategory Category;
    public int price;
    public int quantity;
    public Vector3 holdPos;
    public Vector3 holdRotation;
    public float mass = 1f;
    public int toolBudgetCost;
    public bool spawnable;
    public float groundSizeMultiplier = 1f;
    public float groundMassMultiplier = 1f;
    public EmoteInfo emoteInfo;

    // The name shown in the shop, the inventory and on pickups (this stand-in has no translation table).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetLocalizedDisplayName()
    {
        return string.IsNullOrEmpty(displayName) ? name : displayName;
    }
}

public class ItemDatabase : SingletonAsset<ItemDatabase>
{
    public List<Item> Objects = new List<Item>();

    // Adds an item made at run time under the lowest byte id no other entry uses.
    public void AddRuntimeEntry(Item item)
    {
        if (item == null || Objects.Contains(item)) return;
        var used = new HashSet<byte>();
        foreach (var o in Objects)
            if (o != null) used.Add(o.id);
        int id = 0;
        while (id < 256 && used.Contains((byte)id)) id++;
        if (id == 256) throw new InvalidOperationException("ItemDatabase: no free item id for " + item.name);
        item.id = (byte)id;
        Objects.Add(item);
    }

    public static bool TryGetItemFromID(byte id, out Item item)
    {
        foreach (var o in Instance.Objects)
            if (o != null && o.id == id) { item = o; return true; }
        item = null;
        return false;
    }

    public static bool TryGetItemFromPersistentID(string persistentID, out Item item)
    {
        foreach (var o in Instance.Objects)
            if (o != null && !string.IsNullOrEmpty(persistentID) && o.persistentID == persistentID) { item = o; return true; }
        item = null;
        return false;
    }
}

public abstract class ItemDataEntry
{
}

public class IntEntry : ItemDataEntry
{
    public int i;
}

public class IntRangeEntry : ItemDataEntry
{
    public int selectedValue;
    public int maxValue;
}

public class LifeTimeEntry : ItemDataEntry
{
    public float m_lifeTimeLeft;
    public float m_maxLifeTime;
}

// The per-instance data of an item (wear, upgrades, recorded video ...): travels with it between slots and pickups.
public class ItemInstanceData
{
    public List<ItemDataEntry> m_dataEntries = new List<ItemDataEntry>();

    public ItemInstanceData(Guid guid)
    {
    }

    public bool TryGetEntry<T>(out T entry) where T : ItemDataEntry
    {
        foreach (var e in m_dataEntries)
            if (e is T t) { entry = t; return true; }
        entry = null;
        return false;
    }

    public void AddDataEntry(ItemDataEntry entry)
    {
        if (entry != null) m_dataEntries.Add(entry);
    }
}

// What the held item's model follows; ConfigItemPosition moves its animation target.
public class ItemBody
{
    public GameObject animationTarget;
}

// An item in the world: in a hand, or the body of a pickup.
public class ItemInstance : MonoBehaviour
{
    public Item item;
    public ItemInstanceData instanceData;
    public ItemBody itemBody;

    // Gives every item behaviour its instance and data; isHeldByMe for the local holder.
    internal void Configure(Item of, ItemInstanceData data, bool heldByMe, PhotonView playerView)
    {
        item = of;
        instanceData = data;
        foreach (var b in GetComponentsInChildren<ItemInstanceBehaviour>(true))
        {
            b.isHeldByMe = heldByMe;
            b.ConfigItem(data, playerView);
        }
    }

    // Places the item's animation target at item.holdPos from the eyes, turned with the look direction.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ConfigItemPosition(Player player)
    {
        if (player == null || itemBody == null || itemBody.animationTarget == null) return;
        Vector3 look = player.data.lookDirection.sqrMagnitude > 1e-6f ? player.data.lookDirection.normalized : player.transform.forward;
        Quaternion aim = Quaternion.LookRotation(look, Vector3.up);
        Vector3 eye = player.refs.cameraPos != null ? player.refs.cameraPos.position : player.HeadPosition();
        Vector3 hold = item != null ? item.holdPos : Vector3.zero;
        Vector3 turn = item != null ? item.holdRotation : Vector3.zero;
        itemBody.animationTarget.transform.SetPositionAndRotation(eye + aim * hold, aim * Quaternion.Euler(turn));
    }

    // The model takes the pose of its animation target.
    internal void FollowBody()
    {
        if (itemBody == null || itemBody.animationTarget == null) return;
        var target = itemBody.animationTarget.transform;
        transform.SetPositionAndRotation(target.position, target.rotation);
    }
}

public abstract class ItemInstanceBehaviour : MonoBehaviour
{
    public bool isHeldByMe;

    public abstract void ConfigItem(ItemInstanceData data, PhotonView playerView);
}

// The host's handle on the items, inventory, shop, pickups, emotes, deals, video and settings.
public static partial class GameItemsStandIn
{
    // Game messages (shop, inventory, pickups, deals, video), viewer comments, sounds; each defaults to the console.
    public static Action<string> Print = Console.WriteLine;
    public static Action<string> CommentShown = Console.WriteLine;
    public static Action<string> SoundPlayed = Console.WriteLine;

    private static GameObject templates;

    internal static void Say(string line) => Print?.Invoke(line);

    // The game's side before the plug-in loads: item database, deal rewards, settings and language, and the
    // pickup handler, shop and deal boss in the scene.
    public static void SetUp()
    {
        BuildItemDatabase();
        BuildDealRewards();
        SetUpSettings();
        if (PickupHandler.Instance == null) new GameObject("PickupHandler").AddComponent<PickupHandler>();
        if (ShopHandler.Instance == null) new GameObject("ShopHandler").AddComponent<ShopHandler>();
        if (NetworkDealBoss.me == null) new GameObject("NetworkDealBoss").AddComponent<NetworkDealBoss>();
    }

    // A player's item parts: inventory (4 slots, the first emote equipped), emotes and the content provider;
    // a monster (ai) gets only its monster content provider.
    public static void SetUpPlayer(Player player)
    {
        if (player.ai)
        {
            if (player.GetComponent<MonsterContentProvider>() == null) player.gameObject.AddComponent<MonsterContentProvider>();
            return;
        }
        if (player.GetComponent<PlayerInventory>() == null)
        {
            var inv = player.gameObject.AddComponent<PlayerInventory>();
            inv.emote = ItemDatabase.Instance.Objects.Find(i => i != null && i.emoteInfo != null);
        }
        if (player.GetComponent<PlayerEmotes>() == null) player.gameObject.AddComponent<PlayerEmotes>();
        if (player.GetComponent<PlayerContentProvider>() == null) player.gameObject.AddComponent<PlayerContentProvider>().player = player;
    }

    internal static string Format(Vector3 v) =>
        "(" + v.x.ToString("0.00", CultureInfo.InvariantCulture) + ", " + v.y.ToString("0.00", CultureInfo.InvariantCulture) +
        ", " + v.z.ToString("0.00", CultureInfo.InvariantCulture) + ")";

    // The game's own items: the video camera, a flashlight and a radio, and the emotes Emote_PushUp,
    // Emote_HalfBackflip and Emote_Dance.
    public static void BuildItemDatabase()
    {
        var db = ItemDatabase.Instance;
        if (db.Objects.Exists(i => i != null && i.name == "Camera")) return;
        var camera = PlainItem("Camera", "Camera", 0, false, ShopItemCategory.Items, new Vector3(0.25f, -0.2f, 0.45f));
        camera.itemObject.AddComponent<VideoCamera>();
        PlainItem("Flashlight", "Flashlight", 60, true, ShopItemCategory.Items, new Vector3(0.3f, -0.3f, 0.5f));
        PlainItem("Radio", "Walkie Talkie", 80, true, ShopItemCategory.Tool, new Vector3(0.3f, -0.3f, 0.45f));
        EmoteItem("Emote_PushUp", "Push-ups", "PushUp", 4f);
        EmoteItem("Emote_HalfBackflip", "Half Backflip", "HalfBackflip", 1.5f);
        EmoteItem("Emote_Dance", "Dance", "Dance_Groove", 5f);
    }

    private static Item PlainItem(string name, string displayName, int price, bool purchasable, ShopItemCategory category, Vector3 holdPos)
    {
        if (templates == null)
        {
            templates = new GameObject("ItemTemplates");
            templates.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(templates);
        }
        var root = new GameObject(name + "Item");
        root.transform.SetParent(templates.transform, false);
        var model = GameObject.CreatePrimitive(PrimitiveType.Cube);
        UnityEngine.Object.DestroyImmediate(model.GetComponent<Collider>());
        model.name = "Model";
        model.transform.SetParent(root.transform, false);
        model.transform.localScale = new Vector3(0.12f, 0.12f, 0.22f);
        var box = root.AddComponent<BoxCollider>();
        box.size = new Vector3(0.14f, 0.14f, 0.24f);
        box.enabled = false;
        new GameObject("HandGizmo").AddComponent<HandGizmo>().transform.SetParent(root.transform, false);
        root.AddComponent<ItemInstance>();

        var item = ScriptableObject.CreateInstance<Item>();
        item.name = name;
        item.displayName = displayName;
        item.persistentID = "game-item-" + name.ToLowerInvariant();
        item.itemObject = root;
        item.itemType = Item.ItemType.Default;
        item.price = price;
        item.purchasable = purchasable;
        item.Category = category;
        item.holdPos = holdPos;
        item.mass = 1f;
        item.toolBudgetCost = 1;
        item.spawnable = true;
        ItemDatabase.Instance.AddRuntimeEntry(item);
        return item;
    }

    private static void EmoteItem(string name, string displayName, string animation, float duration)
    {
        var item = ScriptableObject.CreateInstance<Item>();
        item.name = name;
        item.displayName = displayName;
        item.persistentID = "game-emote-" + name.ToLowerInvariant();
        item.emoteInfo = new EmoteInfo { displayName = displayName, animationName = animation, duration = duration };
        ItemDatabase.Instance.AddRuntimeEntry(item);
    }

    // An item by name, display name (shown or stored), persistent id or numeric id; null when none matches.
    public static Item FindItem(string key)
    {
        if (string.IsNullOrEmpty(key)) return null;
        foreach (var it in ItemDatabase.Instance.Objects)
        {
            if (it == null) continue;
            if (string.Equals(it.name, key, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(it.displayName, key, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(it.GetLocalizedDisplayName(), key, StringComparison.OrdinalIgnoreCase) ||
                it.persistentID == key)
                return it;
        }
        if (byte.TryParse(key, out byte id) && ItemDatabase.TryGetItemFromID(id, out var byId)) return byId;
        return null;
    }
}
