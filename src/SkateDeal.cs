/*
 * Adds skate sponsor contracts to the game's deal system. SkateDeal answers every NetworkDealBase
 * override from a small set of virtual texts, amounts, gifts and a Counts filter, and each
 * subclass overrides only what differs. EnsureRegistered is polled until the deal database exists,
 * then adds one instance of each type in All that is not already there. When a video is reviewed,
 * ReviewUploadContent counts the SkateContentEvent entries that the deal's Counts accepts and
 * raises ProgressInt, capped at the required amount. A Harmony prefix makes the game's localized
 * text getters return an empty string for skate deals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Zorro.Core;

namespace CWSkate
{
    // Base for every skate company contract. Each one injects itself into the
    // game's NetworkDealDataBase.deals list, declares which of the skateboarder's
    // filmed moments count, and adds progress in ReviewUploadContent().
    internal class SkateDeal : NetworkDealBase
    {
        /// <summary>
        /// Deal types that EnsureRegistered adds; SkateDeal itself is not in the list.
        /// </summary>
        private static readonly Type[] All = new Type[]
        {
            typeof(RideToHellDeal),
            typeof(GrindKingsDeal),
            typeof(MonsterWheelsDeal),
            typeof(BailInsuranceDeal),  // gives a life-insurance gift
            typeof(BoomRocketsDeal),    // gives rocket gifts
        };

        /// <summary>
        /// Set after the first pass that finds the deal list, and from then on EnsureRegistered
        /// returns at once.
        /// </summary>
        private static bool added;
        /// <summary>
        /// Unscaled time before which the next database check is skipped, so the lookup runs at
        /// most once every 2 seconds.
        /// </summary>
        private static float nextCheck;

        // Which filmed moments advance this deal.
        protected virtual bool Counts(SkateAct k) { return false; }
        /// <summary>
        /// Value returned by GetIndex. The subclasses use 200 to 204, one each.
        /// </summary>
        protected virtual byte Index { get { return 199; } }
        protected virtual string Brand { get { return "Skate"; } }
        protected virtual string Email { get { return "skate@cwskate.mod"; } }
        protected virtual string TitleRu { get { return ""; } }
        protected virtual string TitleEn { get { return ""; } }
        protected virtual string DescRu { get { return ""; } }
        protected virtual string DescEn { get { return ""; } }
        protected virtual string SuccessRu { get { return ""; } }
        protected virtual string SuccessEn { get { return ""; } }
        protected virtual string FailRu { get { return ""; } }
        protected virtual string FailEn { get { return ""; } }
        protected virtual string IconName { get { return "skateboard"; } }
        protected virtual RARITY DealRarity { get { return RARITY.Uncommon; } }
        /// <summary>
        /// Persistent ids of the items handed over with the deal, exposed through
        /// PersistentIdOfItem. A new list is built on every read, and it is empty by default.
        /// </summary>
        protected virtual List<string> Gifts { get { return new List<string>(); } }

        // Completions needed per difficulty tier.
        protected virtual int Amount(DIFFICULTY d)
        {
            // Defaults are 1 on tutorial and easy, 2 on medium, 3 on normal and 4 on any other
            // tier.
            switch (d)
            {
                case DIFFICULTY.TUTORIAL: case DIFFICULTY.EASY: return 1;
                case DIFFICULTY.MEDIUM: return 2;
                case DIFFICULTY.NORMAL: return 3;
                default: return 4;
            }
        }

        protected virtual List<DIFFICULTY> Difficulties
        {
            // A new list is built on every read; the base offers easy through hard.
            get { return new List<DIFFICULTY> { DIFFICULTY.EASY, DIFFICULTY.MEDIUM, DIFFICULTY.NORMAL, DIFFICULTY.HARD }; }
        }

        /// <summary>
        /// The base type reports false, and each registered subclass overrides it with true.
        /// </summary>
        public override bool UseInGame { get { return false; } }
        public override string DealName { get { return Brand; } }
        /// <summary>
        /// Lang.T chooses between the two texts of a pair, the same way for titles, descriptions
        /// and email bodies.
        /// </summary>
        public override string EmailTitle { get { return Lang.T(TitleRu, TitleEn); } }
        public override string EmailAddress { get { return Email; } }
        public override List<DIFFICULTY> AllowedDifficulties { get { return Difficulties; } }
        public override List<string> PersistentIdOfItem { get { return Gifts; } }
        public override RARITY Rarity { get { return DealRarity; } }
        public override string IconPath { get { return "Party-Music-Dance-Woman--Streamline-Ultimate"; } }

        public override byte GetIndex() { return Index; }
        /// <summary>
        /// Reads the difficulty field of the base class, so the count follows the tier the deal was
        /// set up with.
        /// </summary>
        public override int RequiredAmount() { return Amount(difficulty); }

        public override NetworkDealBase CreateNew()
        {
            // Builds the runtime type, not SkateDeal, so the new deal is the same subclass; every
            // subclass therefore needs a parameterless constructor.
            return (NetworkDealBase)Activator.CreateInstance(GetType());
        }

        public override string DealDescription()
        {
            // The description's {0} becomes the required amount; for RideToHellDeal on normal that
            // is 8.
            return string.Format(Lang.T(DescRu, DescEn), RequiredAmount());
        }

        public override string GetSuccessEmailBody() { return Lang.T(SuccessRu, SuccessEn); }
        public override string GetFailedEmailBody() { return Lang.T(FailRu, FailEn); }

        /// <summary>
        /// No per-frame work here: progress changes only in ReviewUploadContent.
        /// </summary>
        public override void Update() { }
        public override void OnDestroy() { }

        public override void Init(DealRewardBase reward, DIFFICULTY dif)
        {
            base.Init(reward, dif);
            // Tries the deal's own embedded icon, then the skateboard one. If neither loads, the
            // existing iconSprite is kept.
            Sprite art = SkateArt.EmbeddedIcon(IconName) ?? SkateArt.EmbeddedIcon("skateboard");
            if (art != null) iconSprite = art;
        }

        // Called when the recorded video is reviewed: every SkateContentEvent in
        // the buffer that this deal counts adds progress, capped at RequiredAmount.
        public override void ReviewUploadContent(ContentBuffer contentBuffer)
        {
            base.ReviewUploadContent(contentBuffer);
            // The base review always runs first. A missing buffer, or a deal that is already
            // completed, gets no further progress.
            if (contentBuffer == null || contentBuffer.buffer == null || State == DEAL_STATE.COMPLETED) return;
            int matched = 0;
            foreach (ContentBuffer.BufferedContent c in contentBuffer.buffer)
            {
                // Other kinds of content event are ignored, and each buffered entry this deal
                // counts adds one.
                SkateContentEvent e = c.frame.contentEvent as SkateContentEvent;
                if (e != null && Counts(e.kind)) matched++;
            }
            SkatePlugin.Log.LogInfo("Skate deal " + Brand + ": " + matched + " matching moments on the video");
            // Example: with 3 required and progress at 2, four matches give min(3, 6) = 3.
            if (matched > 0) ProgressInt = Mathf.Min(RequiredAmount(), ProgressInt + matched);
        }

        // Poll until the deal database is loaded, then add once.
        public static void EnsureRegistered()
        {
            // Cheap to call every frame: it returns at once after success, and within 2 seconds of
            // the last try.
            if (added || Time.unscaledTime < nextCheck) return;
            nextCheck = Time.unscaledTime + 2f;
            NetworkDealDataBase db;
            // If the asset lookup throws, the next try comes 2 seconds later.
            try { db = SingletonAsset<NetworkDealDataBase>.Instance; } catch { return; }
            if (db == null || db.deals == null) return;
            foreach (Type t in All)
            {
                // Matches by exact type, so a deal already in the list is not added a second time.
                if (db.deals.Exists(d => d != null && d.GetType() == t)) continue;
                db.deals.Add((NetworkDealBase)Activator.CreateInstance(t));
                SkatePlugin.Log.LogInfo("Skate deal added: " + t.Name);
            }
            // Set only after the loop finishes. A missing database or deal list returns earlier
            // and is retried later.
            added = true;
        }

        // For skate deals, report a blank localized string so the game falls
        // back to the texts this mod provides.
        [HarmonyPatch]
        private static class Patch_Localized
        {
            /// <summary>
            /// Yields each named getter that NetworkDealBase has. Names that are not found are
            /// skipped without error.
            /// </summary>
            private static IEnumerable<System.Reflection.MethodBase> TargetMethods()
            {
                foreach (string name in new[]
                {
                    "LocalizedEmailTitle", "LocalizedDealName", "LocalizedDescription",
                    "LocalizedSuccessEmailBody", "LocalizedFailedEmailBody"
                })
                {
                    System.Reflection.MethodInfo m = AccessTools.Method(typeof(NetworkDealBase), name);
                    if (m != null) yield return m;
                }
            }

            /// <summary>
            /// Other deals run the original getter. For skate deals the original is skipped and the
            /// result is an empty string.
            /// </summary>
            private static bool Prefix(NetworkDealBase __instance, ref string __result)
            {
                if (!(__instance is SkateDeal)) return true;
                __result = "";
                return false;
            }
        }
    }

    /// <summary>
    /// The broadest deal: most tricks count, it gifts the pro board, and it needs 3, 5, 8 or 12
    /// moments depending on the tier.
    /// </summary>
    internal class RideToHellDeal : SkateDeal
    {
        public override bool UseInGame { get { return true; } }
        protected override byte Index { get { return 200; } }
        protected override string Brand { get { return "Ride to Hell"; } }
        protected override string Email { get { return "deals@ridetohell.sk"; } }
        protected override string IconName { get { return "ride_to_hell_board"; } }
        /// <summary>
        /// Persistent item id of the gifted board.
        /// </summary>
        protected override List<string> Gifts { get { return new List<string> { SkateItem.ProPersistentId }; } }
        protected override string TitleRu { get { return "ХОЧЕШЬ КАТАТЬ ЗА НАС?"; } }
        protected override string TitleEn { get { return "WANNA RIDE FOR US?"; } }
        protected override string DescRu { get { return "Сними {0} скейт-трюков на нашей про-доске Ride to Hell. Покажи Старому миру, как катаются настоящие райдеры!"; } }
        protected override string DescEn { get { return "Film {0} skate tricks on our Ride to Hell pro board. Show the Old World how real riders roll!"; } }
        protected override string SuccessRu { get { return "Теперь ты официальный райдер Ride to Hell. Доску оставь себе, она твоя."; } }
        protected override string SuccessEn { get { return "You're an official Ride to Hell rider now. Keep the board, it's yours."; } }
        protected override string FailRu { get { return "Мы ждали от тебя большего. Доску можешь оставить... как напоминание."; } }
        protected override string FailEn { get { return "We expected more from you. Keep the board... as a reminder."; } }
        protected override bool Counts(SkateAct k)
        {
            // MonsterGrind and RocketRide count for other deals too, so one filmed moment can
            // advance several active deals at once.
            return k == SkateAct.Ollie || k == SkateAct.Flip || k == SkateAct.Grab || k == SkateAct.Spin
                || k == SkateAct.Grind || k == SkateAct.Manual || k == SkateAct.BigAir || k == SkateAct.Combo
                || k == SkateAct.Wallride || k == SkateAct.Wallplant || k == SkateAct.DropIn || k == SkateAct.BoardThrow
                || k == SkateAct.BoardDance || k == SkateAct.HippieJump || k == SkateAct.MonsterGrind || k == SkateAct.Skitch
                || k == SkateAct.Train || k == SkateAct.RocketRide;
        }
        protected override int Amount(DIFFICULTY d)
        {
            switch (d)
            {
                case DIFFICULTY.TUTORIAL: case DIFFICULTY.EASY: return 3;
                case DIFFICULTY.MEDIUM: return 5;
                case DIFFICULTY.NORMAL: return 8;
                default: return 12;
            }
        }
    }

    /// <summary>
    /// Keeps the base amounts, the base icon and an empty gift list; only rail, wall and monster
    /// grinds count.
    /// </summary>
    internal class GrindKingsDeal : SkateDeal
    {
        public override bool UseInGame { get { return true; } }
        protected override byte Index { get { return 201; } }
        protected override string Brand { get { return "Grind Kings"; } }
        protected override string Email { get { return "kings@grindkings.rail"; } }
        protected override string TitleRu { get { return "ПЕРИЛА ЗОВУТ"; } }
        protected override string TitleEn { get { return "THE RAILS ARE CALLING"; } }
        protected override string DescRu { get { return "Сними {0} гриндов или уоллрайдов: по перилам, по стенам, хоть по спине монстра."; } }
        protected override string DescEn { get { return "Film {0} grinds or wallrides: on rails, on walls, even on a monster's back."; } }
        protected override string SuccessRu { get { return "Металл плачет, а мы счастливы. Ты настоящий король гриндов."; } }
        protected override string SuccessEn { get { return "The metal is crying and we're happy. You're a true grind king."; } }
        protected override string FailRu { get { return "Перила остались целы. Нам это не нравится."; } }
        protected override string FailEn { get { return "The rails are still in one piece. We don't like that."; } }
        protected override bool Counts(SkateAct k)
        {
            // MonsterGrind is accepted here, in RideToHellDeal and in MonsterWheelsDeal.
            return k == SkateAct.Grind || k == SkateAct.Wallride || k == SkateAct.MonsterGrind;
        }
    }

    internal class MonsterWheelsDeal : SkateDeal
    {
        public override bool UseInGame { get { return true; } }
        protected override byte Index { get { return 202; } }
        protected override string Brand { get { return "Monster Wheels"; } }
        protected override string Email { get { return "boss@monsterwheels.gg"; } }
        protected override string TitleRu { get { return "ПОКАЖИ МОНСТРАМ НАШИ КОЛЁСА"; } }
        protected override string TitleEn { get { return "SHOW THE MONSTERS OUR WHEELS"; } }
        protected override string DescRu { get { return "Сними {0} моментов скейта с монстрами: врежься в монстра, ударь его доской, укати от погони или прокатись у него на спине."; } }
        protected override string DescEn { get { return "Film {0} skate moments with monsters: crash into one, smack one with the board, ride away from a chase or ride on its back."; } }
        protected override string SuccessRu { get { return "Монстры теперь боятся наших колёс. Спасибо за рекламу!"; } }
        protected override string SuccessEn { get { return "The monsters fear our wheels now. Thanks for the ad!"; } }
        protected override string FailRu { get { return "Монстры даже не заметили наши колёса. Обидно."; } }
        protected override string FailEn { get { return "The monsters didn't even notice our wheels. Sad."; } }
        /// <summary>
        /// Only monster moments count; MonsterBonk is shared with BailInsuranceDeal.
        /// </summary>
        protected override bool Counts(SkateAct k)
        {
            return k == SkateAct.MonsterBonk || k == SkateAct.SmackMonster || k == SkateAct.GodSmack
                || k == SkateAct.Escape || k == SkateAct.MonsterGrind;
        }
    }

    internal class BailInsuranceDeal : SkateDeal
    {
        public override bool UseInGame { get { return true; } }
        protected override byte Index { get { return 203; } }
        protected override string Brand { get { return "Bail Insurance Co."; } }
        protected override string Email { get { return "claims@bailinsurance.co"; } }
        protected override string IconName { get { return "insurance_policy"; } }
        /// <summary>
        /// Persistent item id of the gifted policy.
        /// </summary>
        protected override List<string> Gifts { get { return new List<string> { SponsorItems.PolicyId }; } }
        protected override string TitleRu { get { return "МЫ СТРАХУЕМ НЕСТРАХУЕМОЕ"; } }
        protected override string TitleEn { get { return "WE INSURE THE UNINSURABLE"; } }
        protected override string DescRu { get { return "Нам нужны падения для рекламы. Сними {0} падений со скейта. Высылаем полис: если ты умрёшь, он один раз тебя спасёт (держи его в инвентаре)."; } }
        protected override string DescEn { get { return "We need bails for our ads. Film {0} falls off your board. We're sending you a policy: if you die, it saves you once (keep it in your inventory)."; } }
        protected override string SuccessRu { get { return "Отличные падения! Наша реклама будет хитом. Выплата прилагается."; } }
        protected override string SuccessEn { get { return "Great bails! Our ad is going to be a hit. Your payout is attached."; } }
        protected override string FailRu { get { return "Ты подозрительно осторожен. Мы пересматриваем твою страховку."; } }
        protected override string FailEn { get { return "You're suspiciously careful. We're reviewing your policy."; } }
        /// <summary>
        /// A BoardSnap counts as a bail here, as do Bail and MonsterBonk.
        /// </summary>
        protected override bool Counts(SkateAct k) { return k == SkateAct.Bail || k == SkateAct.MonsterBonk || k == SkateAct.BoardSnap; }
    }

    /// <summary>
    /// Epic rarity, no easy tier, and progress only from RocketRide moments.
    /// </summary>
    internal class BoomRocketsDeal : SkateDeal
    {
        public override bool UseInGame { get { return true; } }
        protected override byte Index { get { return 204; } }
        protected override string Brand { get { return "Boom Rockets"; } }
        protected override string Email { get { return "elon@boomrockets.x"; } }
        protected override string IconName { get { return "rocket"; } }
        protected override RARITY DealRarity { get { return RARITY.Epic; } }
        protected override List<string> Gifts
        {
            get
            {
                // Collects the persistent id of every rocket and fuel part definition, rebuilt on
                // each read; the list is empty if SkateParts.Defs holds none.
                List<string> ids = new List<string>();
                foreach (PartDef d in SkateParts.Defs)
                    if (d.Kind == PartKind.Rocket || d.Kind == PartKind.Fuel) ids.Add(d.PersistentId);
                return ids;
            }
        }
        protected override List<DIFFICULTY> Difficulties
        {
            // Easy is left out of the offered tiers.
            get { return new List<DIFFICULTY> { DIFFICULTY.MEDIUM, DIFFICULTY.NORMAL, DIFFICULTY.HARD }; }
        }
        protected override string TitleRu { get { return "НА МАРС НА СКЕЙТБОРДЕ"; } }
        protected override string TitleEn { get { return "TO MARS ON A SKATEBOARD"; } }
        protected override string DescRu { get { return "Мы в Boom Rockets делаем ракеты для всего, даже для скейтов. Высылаем ускоритель и топливо. Сними {0} полётов на ракете. Следующая остановка: Марс."; } }
        protected override string DescEn { get { return "At Boom Rockets we put rockets on everything, even skateboards. We're sending you a booster and fuel. Film {0} rocket rides. Next stop: Mars."; } }
        protected override string SuccessRu { get { return "Ракетная наука работает! Акции Boom Rockets выросли на 4000%. Подпись: Илон."; } }
        protected override string SuccessEn { get { return "Rocket science works! Boom Rockets stock is up 4000%. Signed: Elon."; } }
        protected override string FailRu { get { return "Произошла быстрая незапланированная разборка. Всё равно считаем это успехом."; } }
        protected override string FailEn { get { return "We had a rapid unscheduled disassembly. We're calling it a success anyway."; } }
        protected override bool Counts(SkateAct k) { return k == SkateAct.RocketRide; }
        protected override int Amount(DIFFICULTY d)
        {
            // Needs 2 on medium and 3 on normal, hard or any other tier.
            switch (d)
            {
                case DIFFICULTY.TUTORIAL: case DIFFICULTY.EASY: return 1;
                case DIFFICULTY.MEDIUM: return 2;
                default: return 3;
            }
        }
    }
}
