using System;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace CWSkate;

/// <summary>The board is your sword: a close swing hits every monster and player in a cone.</summary>
internal static class Melee
{
    /// <summary>Monsters keep handing out aura for the same beating, so the rate is throttled per monster.</summary>
    private const float MonsterAuraCooldown = 5f;

    /// <summary>How long a monster mocks you before getting bored.</summary>
    public const float MockTime = 6f;

    public static void Strike(Player me)
    {
        if (me == null || me.data.dead)
        {
            return;
        }

        // Without a camera the swing starts from the player's center.
        Transform cam = MainCamera.instance != null ? MainCamera.instance.transform : null;
        Vector3 eye = cam != null ? cam.position : me.Center();
        Vector3 look = me.data.lookDirection.normalized;
        float range = SkatePlugin.SwingRange.Value;

        // One hit per player per swing, even when several of its colliders overlap.
        struck.Clear();
        // The radius is padded 0.5 past range because InReach accepts colliders within 0.5 of a
        // probe up to range away. Only the first 128 colliders are examined; the rest are dropped.
        int count = Physics.OverlapSphereNonAlloc(eye, range + 0.5f, hits, ~(1 << 29), QueryTriggerInteraction.Ignore);
        bool hitSomething = false;
        Vector3 impact = eye + look * range * 0.6f;

        // Anything solid between the eye and a hit point stops a swing from connecting, so a board
        // doesn't land a hit through a wall.
        int solid = HelperFunctions.GetMask(HelperFunctions.LayerType.TerrainDetailed);

        for (int i = 0; i < count; i++)
        {
            Collider col = hits[i];
            if (col == null)
            {
                continue;
            }

            Player target = col.GetComponentInParent<Player>();
            if (target == null)
            {
                // Plenty of objects are plain pickups - swing into one and it goes off.
                Pickup pickup = col.GetComponentInParent<Pickup>();
                // A pickup must be roughly ahead (dot above 0.2, about 78 degrees). Pickups alone
                // never set hitSomething, so such a swing gets no sound, shake or wear.
                if (pickup != null && Vector3.Dot((col.bounds.center - eye).normalized, look) > 0.2f)
                {
                    if (Boom.TryExplodePickup(pickup))
                    {
                        impact = Nearest(col, eye);
                    }
                }
                continue;
            }

            if (target == me || target.data.dead || struck.Contains(target) ||
                !InReach(col, eye, look, range, out Vector3 at))
            {
                continue;
            }

            // The line stops 0.05 short of the hit point, so the target's own surface isn't taken
            // for a wall. Points within 0.1 of the eye skip the test. A blocking collider that
            // belongs to the target itself doesn't count.
            if ((at - eye).magnitude > 0.1f
                && Physics.Linecast(eye, at - (at - eye).normalized * 0.05f, out RaycastHit wall, solid,
                    QueryTriggerInteraction.Ignore)
                && wall.collider.GetComponentInParent<Player>() != target)
            {
                continue;
            }

            if (!target.ai && !SkatePlugin.HitPlayers.Value)
            {
                continue;
            }

            struck.Add(target);
            Hit(me, target, look);
            impact = at;
            hitSomething = true;
        }

        if (!hitSomething)
        {
            return;
        }

        AudioSource.PlayClipAtPoint(SkateSounds.Hit, impact, SkatePlugin.Volume.Value);
        try
        {
            // A failed shake is swallowed so the board still takes wear below.
            GamefeelHandler.instance.perlin.AddShake(4f, 0.25f, 15f);
        }
        catch
        {
        }

        // Wear is once per swing, however many targets were struck.
        BoardWear.Damage(2.5f);
        if (BoardWear.LocalBroken)
        {
            Bodypart hand = me.refs.ragdoll.GetBodypart(BodypartType.Hand_R);
            Vector3 at = hand != null ? hand.transform.position : eye + look * 0.6f;
            BoardWear.Snap(me, at, Quaternion.LookRotation(look, Vector3.up), look * 3f, 1f);
        }
    }

    // ---------------------------------------------------------------- geometry

    /// <summary>
    /// Is the collider along the swing? Checked at steps along the look ray first, then as a cone
    /// from the eye against the nearest point.
    /// </summary>
    private static bool InReach(Collider c, Vector3 eye, Vector3 look, float range, out Vector3 at)
    {
        // Probes every 0.25 out to range, with +0.01 so float drift doesn't skip the last one. A
        // hit needs the collider within 0.5 of a probe; range 2 gives 8 probes.
        for (float d = 0.25f; d <= range + 0.01f; d += 0.25f)
        {
            Vector3 probe = eye + look * d;
            at = Nearest(c, probe);
            if ((at - probe).sqrMagnitude < 0.25f)
            {
                return true;
            }
        }

        at = Nearest(c, eye);
        Vector3 offset = at - eye;
        float dist = offset.magnitude;
        // An eye touching or inside the collider always counts. This also avoids dividing by a
        // near-zero distance.
        if (dist < 0.05f)
        {
            return true;
        }

        // A dot of at least 0.35 is a cone of roughly 69.5 degrees either side of the look
        // direction.
        return dist <= range && Vector3.Dot(offset / dist, look) >= 0.35f;
    }

    /// <summary>
    /// ClosestPoint demands a convex collider; a concave one gets its bounds' surface instead -
    /// close enough for hit-detection distances.
    /// </summary>
    private static Vector3 Nearest(Collider c, Vector3 from) =>
        c is MeshCollider mesh && !mesh.convex ? c.ClosestPointOnBounds(from) : c.ClosestPoint(from);

    // ---------------------------------------------------------------- results

    /// <summary>Knocks the target down, lightly damages players, and feeds aura if it was a monster.</summary>
    private static void Hit(Player me, Player target, Vector3 look)
    {
        // The flattened look stops a downward swing from driving the target into the ground.
        // Looking straight up or down flattens to zero, so the push is then straight up.
        Vector3 flatLook = Vector3.ProjectOnPlane(look, Vector3.up).normalized;
        Vector3 force = (flatLook + Vector3.up * 0.35f).normalized * SkatePlugin.KnockForce.Value;
        float knock = SkatePlugin.KnockdownTime.Value;

        string label;
        if (target.ai)
        {
            if (SkatePlugin.AuraGodSmack.Value && Aura.IsMaxRank(Progress.Aura))
            {
                float mult = Mathf.Max(1f, SkatePlugin.KnockForce.Value);
                // KnockForce below 1 counts as 1. KnockForce 2 gives 28 flat and 14 up because the
                // floors win; KnockForce 5 gives 40 and 20.
                Vector3 launch = flatLook * Mathf.Max(28f, mult * 8f) + Vector3.up * Mathf.Max(14f, mult * 4f);
                // Knockdown lasts at least 6 seconds, whatever KnockdownTime says.
                target.CallTakeDamageAndAddForceAndFall(0f, launch, Mathf.Max(knock, 6f));
                Mockery.Start(target);
                if (target.refs.view != null)
                {
                    // Other clients start the same mockery through StartFromNetwork; without a
                    // view, only this client sees it.
                    NetSync.SendMock(target.refs.view.ViewID);
                }

                // A maxed aura launches the monster and queues the victory dance.
                danceTarget = target;
                godVictim = target;
                godVictimAt = Time.time;
                SkateActivity.Local(SkateAct.GodSmack);
                SkateHUD.Popup(Lang.T("УДАР БОГА АУРЫ!!!", "AURA GOD SMACK!!!"),
                    Color.HSVToRGB(Time.time * 0.6f % 1f, 0.6f, 1f), 3f);
                try
                {
                    GamefeelHandler.instance.perlin.AddShake(10f, 0.4f, 15f);
                }
                catch
                {
                }

                danceAt = Time.time + 0.45f;
            }
            else
            {
                target.CallTakeDamageAndAddForceAndFall(0f, force * 1.4f, knock);
                SkateActivity.Local(SkateAct.SmackMonster);
            }

            Progress.AddStat("smacks", 1);

            // Aura per monster is throttled by its view id.
            int gain = Mathf.RoundToInt(SkatePlugin.MonsterHitAura.Value * SkatePlugin.AuraMultiplier.Value);
            // Falls back to the instance id when there is no view.
            int key = target.refs.view != null ? target.refs.view.ViewID : target.GetInstanceID();
            if (gain > 0 && (!auraCooldown.TryGetValue(key, out float cooldownUntil) || Time.time >= cooldownUntil))
            {
                auraCooldown[key] = Time.time + MonsterAuraCooldown;
                Progress.Aura += gain;
                SkateHUD.Popup(Lang.T("МОНСТР ПОЛУЧИЛ! +", "MONSTER SMACKED! +") + gain
                    + Lang.T(" АУРЫ", " AURA"), new Color(1f, 0.55f, 0.9f), 2f, true);
            }
            label = "monster";
        }
        else
        {
            target.CallTakeDamageAndAddForceAndFall(SkatePlugin.PlayerHitDamage.Value, force, knock);
            SkateActivity.Local(SkateAct.SmackPlayer);
            label = "player";
        }

        SkatePlugin.Log.LogInfo($"Board hit: {label} {target.name}");
    }

    // ---------------------------------------------------------------- humbled

    /// <summary>Notices the local player dying near the last god-smacked monster, which takes all aura.</summary>
    private static void TickHumbled()
    {
        Player me = Player.localPlayer;
        if (me == null || me.data == null)
        {
            // With no local player the death edge is reset, so a later spawn starts as alive.
            wasDead = false;
            return;
        }

        bool dead = me.data.dead;
        // Acts only on the alive-to-dead transition, not on every frame spent dead.
        if (dead == wasDead)
        {
            return;
        }

        wasDead = dead;
        if (!dead)
        {
            return;
        }

        Player killer = godVictim;
        // Cleared on any death, so one god smack can humble at most once.
        godVictim = null;
        // Nothing is lost when the option is off or the monster is already dead.
        if (!SkatePlugin.HumbleOnDeath.Value || killer == null || killer.data == null || killer.data.dead)
        {
            return;
        }

        // Only a recent god smack counts.
        if (Time.time - godVictimAt > HumbleWindow)
        {
            return;
        }

        Vector3 my = me.Center();
        Bot bot = Monsters.BotOf(killer);
        float dist = Vector3.Distance(bot != null ? bot.Center() : killer.Center(), my);
        bool targeting = bot != null && bot.targetPlayer == me;
        // Within 7 m, or within 14 m when that monster's bot is targeting the local player.
        if (dist > KillerRange && !(targeting && dist < KillerRange * 2f))
        {
            return;
        }

        long lost = Progress.Aura;
        if (lost <= 0L)
        {
            return;
        }

        Progress.Aura = 0L;
        Progress.AddStat("humbled", 1);
        SkateHUD.Popup(Lang.T("ОПУЩЕН", "HUMBLED"), new Color(0.75f, 0.75f, 0.8f), 4f);
        SkateHUD.Popup("-" + lost.ToString("N0") + Lang.T(" АУРЫ", " AURA"),
            new Color(1f, 0.4f, 0.35f), 4f, true);

        // For example, losing 1000 aura gives 1.5 + 3.0 × 0.2 ≈ 2.1. Large losses clamp at 3.
        SkateActivity.Local(SkateAct.Humbled, 0, "", Mathf.Clamp(1.5f + Mathf.Log10(lost + 1f) * 0.2f, 1.5f, 3f));
        SkatePlugin.Log.LogInfo($"Humbled by {killer.name}: lost {lost} aura");
    }

    private const float HumbleWindow = 180f;
    private const float KillerRange = 7f;

    private static readonly Collider[] hits = new Collider[128];
    private static readonly HashSet<Player> struck = new HashSet<Player>();

    /// <summary>View id to earliest time the next monster-smack aura is granted.</summary>
    private static readonly Dictionary<int, float> auraCooldown = new Dictionary<int, float>();

    // Runs the victory dance a moment after the god smack, so the local victim gets to see it.
    private static float danceAt = -1f;
    private static Player danceTarget;

    // The dance emote is looked up in the item catalog once.
    private static Item danceEmote;
    private static bool danceSearched;

    // The last monster god-smacked, and when.
    private static Player godVictim;
    private static float godVictimAt;
    private static bool wasDead;

    /// <summary>Plays the victory dance once, on the enemy we just smacked - the best aura is the one you show off.</summary>
    public static void Tick()
    {
        TickHumbled();

        if (danceAt < 0f || Time.time < danceAt)
        {
            return;
        }
        // Cleared before the attempt, so a failed or skipped dance is never retried.
        danceAt = -1f;

        try
        {
            Player me = Player.localPlayer;
            // A dead or ragdolled player gets no dance at all; it isn't deferred.
            if (me == null || me.data.dead || me.Ragdoll())
            {
                return;
            }

            // Turn to face the victim too, so it looks deliberate and not like a random emote.
            if (danceTarget != null)
            {
                Vector3 d = danceTarget.Center() - me.Center();
                d.y = 0f;
                if (d.sqrMagnitude > 0.01f)
                {
                    // Only the yaw changes; pitch stays as it was.
                    me.data.playerLookValues.x = HelperFunctions.DirectionToLook(d.normalized).x;
                }
            }
            danceTarget = null;

            Item dance = FindDance();
            PlayerEmotes emotes = me.GetComponent<PlayerEmotes>();
            if (dance == null || emotes == null)
            {
                return;
            }

            emotes.PlayEmote(dance);
        }
        catch (Exception e)
        {
            SkatePlugin.Log.LogWarning($"Victory dance failed: {e.Message}");
        }
    }

    /// <summary>
    /// The first emote with 'dance' in its names or animation is used, else the first emote;
    /// the catalog's emotes are logged.
    /// </summary>
    private static Item FindDance()
    {
        if (danceSearched)
        {
            return danceEmote;
        }

        // Set first, so the catalog is scanned once even when nothing is found or the scan throws.
        danceSearched = true;
        List<Item> emotes = new List<Item>();
        foreach (Item item in ItemDatabase.Instance.Objects)
        {
            if (item != null && item.emoteInfo != null && !string.IsNullOrEmpty(item.emoteInfo.animationName))
            {
                emotes.Add(item);
            }
        }

        List<string> names = new List<string>();
        foreach (Item e in emotes)
        {
            names.Add($"{e.name} ({e.emoteInfo.animationName})");
        }

        SkatePlugin.Log.LogInfo("Emotes in the game: " + string.Join(", ", names));

        foreach (Item e in emotes)
        {
            string haystack = (e.name + " " + e.displayName + " " + e.emoteInfo.displayName + " "
                + e.emoteInfo.animationName).ToLowerInvariant();
            if (haystack.Contains("dance"))
            {
                danceEmote = e;
                break;
            }
        }

        if (danceEmote == null && emotes.Count > 0)
        {
            danceEmote = emotes[0];
        }

        SkatePlugin.Log.LogInfo("Victory dance: " + (danceEmote != null ? danceEmote.name : "none found"));
        return danceEmote;
    }
}

/// <summary>God-smacked monsters mock you with a trombone and popping taunts above their heads.</summary>
internal static class Mockery
{
    private static readonly string[] Ru =
    {
        "Моггнут", "Приготовлен", "лох", "-1 000 000 ауры", "Cringe Lord", "скилл ишью", "иди поплачь",
        "ратио", "минус монстр", "уволен из ада", "даже не больно было", "NPC", "позор семьи",
        "ну ты и пельмень",
    };

    private static readonly string[] En =
    {
        "Mogged", "Cooked", "-1,000,000 aura", "Cringe Lord", "skill issue", "go cry", "ratio",
        "fired from hell", "didn't even hurt", "NPC", "family disappointment", "get rekt",
    };

    private static readonly string[] Fr =
    {
        "Moggé", "Cuit", "-1 000 000 d'aura", "Cringe Lord", "skill issue", "va pleurer", "ratio",
        "viré de l'enfer", "même pas mal", "PNJ", "la honte de la famille", "t'es rekt", "le seum",
    };

    private static readonly string[] Zh =
    {
        "被碾压了", "熟透了", "气场 -1,000,000", "Cringe Lord", "菜就多练", "回家哭去吧", "ratio",
        "被地狱开除了", "一点都不疼", "NPC", "家族之耻", "寄了", "就这？",
    };

    private class Mock
    {
        public Player monster;
        public float start;
        public bool trombone;
    }

    private static readonly List<Mock> mocks = new List<Mock>();

    public static void Start(Player monster)
    {
        if (monster == null)
        {
            return;
        }

        // Restarting on the same monster resets its timer and lets the trombone play again.
        mocks.RemoveAll(m => m.monster == monster);
        mocks.Add(new Mock { monster = monster, start = Time.time });
    }

    public static void StartFromNetwork(int viewID)
    {
        PhotonView view = PhotonView.Find(viewID);
        Player monster = view != null ? view.GetComponent<Player>() : null;
        // Only AI players get mocked from the network.
        if (monster != null && monster.ai)
        {
            Start(monster);
        }
    }

    /// <summary>Draws every active taunt above its monster and plays the one-time trombone.</summary>
    public static void Draw()
    {
        if (mocks.Count == 0)
        {
            return;
        }

        // Walks backwards so RemoveAt doesn't skip entries.
        for (int i = mocks.Count - 1; i >= 0; i--)
        {
            Mock m = mocks[i];
            if (m.monster == null || Time.time - m.start > Melee.MockTime)
            {
                mocks.RemoveAt(i);
            }
        }

        if (mocks.Count == 0)
        {
            return;
        }

        MainCamera cam = MainCamera.instance;
        if (cam == null || cam.Cam == null)
        {
            return;
        }

        Camera c = cam.Cam;
        Vector3 eye = c.transform.position;
        int solid = HelperFunctions.GetMask(HelperFunctions.LayerType.TerrainDetailed);
        float scale = Screen.height / 1080f;
        string[] phrases = Lang.Pick(Ru, En, Fr, Zh);

        foreach (Mock m in mocks)
        {
            float age = Time.time - m.start;
            Vector3 anchor;
            try
            {
                anchor = m.monster.HeadPosition() + Vector3.up * 0.8f;
            }
            catch
            {
                continue;
            }

            // The trombone plays once, on a repaint pass only.
            if (!m.trombone && age > 1.2f && Event.current.type == EventType.Repaint)
            {
                m.trombone = true;
                AudioSource.PlayClipAtPoint(SkateSounds.Bail, anchor, SkatePlugin.Volume.Value);
            }

            if (Event.current.type != EventType.Repaint)
            {
                continue;
            }

            float distance = Vector3.Distance(eye, anchor);
            // Matches the 90 used below, so size runs from 1.2 up close to 0.45 at the cutoff.
            if (distance > 90f)
            {
                continue;
            }

            Vector3 screen = c.WorldToScreenPoint(anchor);
            // A negative or zero z is behind the camera.
            if (screen.z <= 0f)
            {
                continue;
            }

            // No taunting through a wall, and not if it's behind your own head.
            if (Physics.Linecast(eye, anchor, out RaycastHit blocked, solid, QueryTriggerInteraction.Ignore)
                && blocked.collider.GetComponentInParent<Player>() != m.monster)
            {
                continue;
            }

            // Bigger text up close, shrinking with distance.
            float size = Mathf.Lerp(1.2f, 0.45f, distance / 90f);

            // The pop: scales up and settles over the first quarter second.
            float pop = Mathf.Lerp(1.8f, 1f, Mathf.Clamp01(age / 0.25f));
            float wobble = Mathf.Sin(age * 9f) * 4f;

            // Fades out over the last 0.6 seconds instead of vanishing.
            float life = Mathf.Clamp01((Melee.MockTime - age) / 0.6f);

            // GUI coordinates grow downward, screen coordinates upward.
            float y = Screen.height - screen.y;
            // At 1080p, up close and settled, this gives a 132 px L and 36 px taunt text. At 90 m
            // it gives 49 and 13.
            int fontBig = Mathf.Max(18, (int)(110f * scale * size * pop));
            int fontSmall = Mathf.Max(11, (int)(30f * scale * size));

            // A huge red L above the taunt.
            SkateHUD.Text(new Rect(screen.x - 300f + wobble, y - fontBig * 1.25f, 600f, fontBig * 1.3f),
                "L", fontBig, new Color(1f, 0.15f, 0.15f), TextAnchor.LowerCenter, life);

            // The first two beats show the first two phrases, then a different one each time - which one depends on
            // when it happened, so identical god smacks still get different mockery.
            int beat = (int)(age / 0.8f);
            bool first = beat < 2;
            // The first two beats (0.8 s each) show the first two phrases in a larger gold font.
            // After that the cast covers the whole sum and only indexes 2 onward are used, so each
            // list needs at least three phrases. With start 10 s, beat 2 and the 12 English
            // phrases: (int)(2 + 70) = 72, 72 % 10 = 2, giving phrases[4].
            string taunt = first ? phrases[beat] : phrases[2 + (int)(beat + m.start * 7f) % (phrases.Length - 2)];
            int fontTaunt = first ? (int)(fontSmall * 1.5f) : fontSmall;
            SkateHUD.Text(new Rect(screen.x - 300f, y + 4f, 600f, fontTaunt * 1.5f),
                taunt, fontTaunt, first ? new Color(1f, 0.85f, 0.3f) : Color.white, TextAnchor.UpperCenter, life);
        }
    }
}
