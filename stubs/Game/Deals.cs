// Stand-in for the host game: sponsor deals (deal base, deal and reward databases, the deal boss, review and rewards).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Zorro.Core;

public enum DIFFICULTY { TUTORIAL, VEASY, EASY, MEDIUM, NORMAL, HARD }

public enum RARITY { Common, Uncommon, Rare, Epic, Legendary }

public enum DEAL_STATE { NONE, ACTIVE, COMPLETED, FAILED }

// What a completed deal pays: money for the team.
public class DealRewardBase : ScriptableObject
{
    public string rewardName = "";
    public int money;

    public virtual void GiveReward()
    {
        GameItemsStandIn.Money += money;
        GameItemsStandIn.Say("Deal reward: " + rewardName + " (+$" + money + ", $" + GameItemsStandIn.Money + " now)");
    }
}

public class DealRewardDatabase : SingletonAsset<DealRewardDatabase>
{
    public List<DealRewardBase> rewards = new List<DealRewardBase>();

    public DealRewardBase GetRandom()
    {
        return rewards.Count == 0 ? null : rewards[UnityEngine.Random.Range(0, rewards.Count)];
    }
}

// The deals the game may offer (templates; an offer is a CreateNew copy).
public class NetworkDealDataBase : SingletonAsset<NetworkDealDataBase>
{
    public List<NetworkDealBase> deals = new List<NetworkDealBase>();
}

public abstract class NetworkDealBase
{
    public DIFFICULTY difficulty;
    public DealRewardBase reward;
    public Sprite iconSprite;

    public DEAL_STATE State { get; set; }
    public int ProgressInt { get; set; }

    public virtual bool UseInGame => true;
    public abstract string DealName { get; }
    public abstract string EmailTitle { get; }
    public abstract string EmailAddress { get; }
    public abstract List<DIFFICULTY> AllowedDifficulties { get; }
    // Items sent with the offer.
    public abstract List<string> PersistentIdOfItem { get; }
    public abstract RARITY Rarity { get; }
    public abstract string IconPath { get; }

    public abstract byte GetIndex();
    public abstract int RequiredAmount();
    public abstract NetworkDealBase CreateNew();
    public abstract string DealDescription();
    public abstract string GetSuccessEmailBody();
    public abstract string GetFailedEmailBody();
    public abstract void Update();
    public abstract void OnDestroy();

    public virtual void Init(DealRewardBase reward, DIFFICULTY dif)
    {
        this.reward = reward;
        difficulty = dif;
        ProgressInt = 0;
        State = DEAL_STATE.NONE;
        // The game loads the icon from its resources by IconPath; this stand-in ships none.
        iconSprite = null;
    }

    public virtual void ReviewUploadContent(ContentBuffer contentBuffer)
    {
    }

    // The game's translated texts, looked up by the deal's index; this stand-in's table has no deal entries.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string LocalizedEmailTitle() => Missing("EMAIL_TITLE");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string LocalizedDealName() => Missing("NAME");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string LocalizedDescription() => Missing("DESCRIPTION");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string LocalizedSuccessEmailBody() => Missing("SUCCESS_EMAIL");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string LocalizedFailedEmailBody() => Missing("FAILED_EMAIL");

    private string Missing(string part) => "No translation found for 'DEAL_" + GetIndex() + "_" + part + "'";

    // A blank translation falls back to the deal's own text.
    internal static string Pick(string localized, string fallback) => string.IsNullOrEmpty(localized) ? fallback : localized;
}

// Runs the active deal: offers it with its gifts, reviews uploaded videos, completes or fails it.
public class NetworkDealBoss : MonoBehaviour
{
    public static NetworkDealBoss me;
    public static NetworkDealBase activeDeal;

    private void Awake()
    {
        me = this;
    }

    private void OnDestroy()
    {
        if (me == this) me = null;
    }

    private void Update()
    {
        try { activeDeal?.Update(); }
        catch (Exception e) { Debug.LogException(e); }
    }

    public void AddDeal(NetworkDealBase deal)
    {
        if (deal == null) return;
        if (activeDeal != null && activeDeal != deal) End(activeDeal, DEAL_STATE.FAILED, "replaced by a new deal");
        activeDeal = deal;
        deal.State = DEAL_STATE.ACTIVE;
        string title = NetworkDealBase.Pick(deal.LocalizedEmailTitle(), deal.EmailTitle);
        GameItemsStandIn.Say("Deal email from " + deal.EmailAddress + ": \"" + title + "\"");
        GameItemsStandIn.Say("Deal: " + NetworkDealBase.Pick(deal.LocalizedDealName(), deal.DealName) + " (" + deal.difficulty + ", " + deal.Rarity +
            "): " + NetworkDealBase.Pick(deal.LocalizedDescription(), deal.DealDescription()) + " [0/" + deal.RequiredAmount() + "]" +
            (deal.reward != null ? " reward: " + deal.reward.rewardName : ""));
        var p = Player.localPlayer;
        foreach (var id in deal.PersistentIdOfItem ?? new List<string>())
        {
            if (!ItemDatabase.TryGetItemFromPersistentID(id, out var item))
                GameItemsStandIn.Say("Deal gift: no item " + id);
            else if (p != null)
            {
                GameItemsStandIn.Say("Deal gift: " + item.GetLocalizedDisplayName());
                GameItemsStandIn.Deliver(p, item, "deal gift");
            }
        }
    }

    // The uploaded video goes to the active deal; enough progress completes it.
    public static void ReviewUpload(ContentBuffer contentBuffer)
    {
        var deal = activeDeal;
        if (deal == null) return;
        deal.ReviewUploadContent(contentBuffer);
        GameItemsStandIn.Say("Deal " + deal.DealName + ": " + deal.ProgressInt + "/" + deal.RequiredAmount() + " (" + deal.State + ")");
        if (activeDeal == deal && deal.ProgressInt >= deal.RequiredAmount()) CompleteDealAndClaimReward();
    }

    public static void CompleteDealAndClaimReward()
    {
        var deal = activeDeal;
        if (deal == null) return;
        End(deal, DEAL_STATE.COMPLETED, NetworkDealBase.Pick(deal.LocalizedSuccessEmailBody(), deal.GetSuccessEmailBody()));
        deal.reward?.GiveReward();
    }

    // The deal's time ran out before it was done.
    public static void FailActiveDeal()
    {
        var deal = activeDeal;
        if (deal != null) End(deal, DEAL_STATE.FAILED, NetworkDealBase.Pick(deal.LocalizedFailedEmailBody(), deal.GetFailedEmailBody()));
    }

    private static void End(NetworkDealBase deal, DEAL_STATE state, string text)
    {
        deal.State = state;
        if (activeDeal == deal) activeDeal = null;
        GameItemsStandIn.Say("Deal " + deal.DealName + " " + state.ToString().ToLowerInvariant() + ": " + text);
        deal.OnDestroy();
    }
}

public static partial class GameItemsStandIn
{
    // Two money rewards for deals.
    public static void BuildDealRewards()
    {
        var db = DealRewardDatabase.Instance;
        if (db.rewards.Count > 0) return;
        foreach (var (label, money) in new[] { ("Cash bonus", 200), ("Big cash bonus", 500) })
        {
            var r = ScriptableObject.CreateInstance<DealRewardBase>();
            r.name = label;
            r.rewardName = label + " $" + money;
            r.money = money;
            db.rewards.Add(r);
        }
    }

    // Offers the deal (by deal name or class name) at the difficulty if it allows it, else its first allowed one.
    public static bool OfferDeal(string key, string difficulty = null)
    {
        if (NetworkDealBoss.me == null)
        {
            Say("Deal: no deal boss in the scene");
            return false;
        }
        NetworkDealBase template = null;
        foreach (var d in NetworkDealDataBase.Instance.deals)
            if (d != null && d.UseInGame && (string.Equals(d.DealName, key, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(d.GetType().Name, key, StringComparison.OrdinalIgnoreCase)))
                template = d;
        if (template == null)
        {
            Say("Deal: no deal '" + key + "'");
            return false;
        }
        var deal = template.CreateNew();
        var allowed = deal.AllowedDifficulties;
        DIFFICULTY dif = allowed != null && allowed.Count > 0 ? allowed[0] : DIFFICULTY.EASY;
        if (!string.IsNullOrEmpty(difficulty) && Enum.TryParse(difficulty, true, out DIFFICULTY wanted) &&
            (allowed == null || allowed.Count == 0 || allowed.Contains(wanted)))
            dif = wanted;
        deal.Init(DealRewardDatabase.Instance.GetRandom(), dif);
        NetworkDealBoss.me.AddDeal(deal);
        return true;
    }

    public static void CompleteDeal() => NetworkDealBoss.CompleteDealAndClaimReward();

    public static void FailDeal() => NetworkDealBoss.FailActiveDeal();

    // The deals the game can offer, and the active one.
    public static string DealsText()
    {
        var names = new List<string>();
        foreach (var d in NetworkDealDataBase.Instance.deals)
            if (d != null && d.UseInGame) names.Add(d.DealName);
        var a = NetworkDealBoss.activeDeal;
        string active = a != null ? "; active: " + a.DealName + " " + a.ProgressInt + "/" + a.RequiredAmount() + " (" + a.State + ")" : "; none active";
        return "Deals: " + string.Join(", ", names) + active;
    }
}
