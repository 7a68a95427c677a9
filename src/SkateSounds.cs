/*
 * Synthesizes every skate sound effect in code rather than loading assets, one mono clip per
 * effect at 44100 Hz, built from seeded noise, one-pole filters, sine oscillators and exponential
 * envelopes. Each public property builds its clip on first access through a Make method and caches
 * it; all Make methods pass their samples to Clip, which creates the AudioClip. Fixed Random seeds
 * make each clip come out the same on every run. Looping clips (roll, grind, rocket) are rendered
 * with an extra tail that is crossfaded into their start. PlayUi plays any clip through one shared
 * non-spatial source.
 */
using System;
using UnityEngine;

namespace CWSkate;

internal static class SkateSounds
{
    private const int Rate = 44100;

    private static AudioClip roll, pop, land, chime, bail, whoosh, push, grind;
    /// <summary>
    /// The conditional relies on Unity's bool conversion of UnityEngine.Object, so a clip that has
    /// been destroyed also counts as missing and gets rebuilt on the next access.
    /// </summary>
    public static AudioClip Roll => roll ? roll : roll = MakeRoll();
    public static AudioClip Pop => pop ? pop : pop = MakePop();
    public static AudioClip Land => land ? land : land = MakeLand();
    public static AudioClip Chime => chime ? chime : chime = MakeChime();
    public static AudioClip Bail => bail ? bail : bail = MakeBail();
    public static AudioClip Whoosh => whoosh ? whoosh : whoosh = MakeWhoosh();
    /// <summary>Толчок ладонью - ниже и жёстче шипения аирджампа.</summary>
    public static AudioClip Push => push ? push : push = MakePush();
    /// <summary>Негромкий металлический шорох рельсы.</summary>
    public static AudioClip Grind => grind ? grind : grind = MakeGrind();
    /// <summary>Глухой шлепок: удар телом об асфальт.</summary>
    private static AudioClip hit, rocket, boom, squeak, creak, snap;
    public static AudioClip Hit => hit ? hit : hit = MakeHit();
    /// <summary>Шипение + глухой гул: ракета.</summary>
    public static AudioClip Rocket => rocket ? rocket : rocket = MakeRocket();
    /// <summary>Взрыв: короткий всплеск + затухающий гул.</summary>
    public static AudioClip Boom => boom ? boom : boom = MakeBoom();
    /// <summary>Пищащий комиксный свист.</summary>
    public static AudioClip Squeak => squeak ? squeak : squeak = MakeSqueak();
    /// <summary>Деревянный скрип: низкие щелчки с металлическим призвуком.</summary>
    public static AudioClip Creak => creak ? creak : creak = MakeCreak();
    /// <summary>Резкий хруст.</summary>
    public static AudioClip Snap => snap ? snap : snap = MakeSnap();

    private static AudioClip MakePush()
    {
        // 8820 samples at Rate is 0.2 s.
        const int n = 8820;
        float[] d = new float[n];
        var rnd = new System.Random(21);
        float smooth = 0, body = 0;
        for (int i = 0; i < n; i++)
        {
            float t = (float)i / n;
            // Two cascaded one-pole low-pass filters (0.08, then 0.15) leave only the dull low
            // part of the white noise.
            smooth += ((float)(rnd.NextDouble() * 2 - 1) - smooth) * 0.08f;
            body += (smooth - body) * 0.15f;
            // The exponent 0.7 skews the half-sine hump forward. The peak falls where t^0.7 = 0.5,
            // at t ≈ 0.37, so the attack is quicker than the decay.
            float env = Mathf.Sin(Mathf.PI * Mathf.Pow(t, 0.7f));
            d[i] = body * env * env * 1.2f;
        }
        return Clip("cwskate_push", d);
    }

    /// <summary>Зацикливаемый шорох рельсы: синусоиды + чуть шума, как фрикция граба.</summary>
    private static AudioClip MakeGrind()
    {
        const int n = Rate;
        // хвост n..n+Xf
        const int Xf = 3000;
        // One second of loop body plus Xf extra samples, which are later blended into the start.
        float[] raw = new float[n + Xf];
        var rnd = new System.Random(33);
        float lp = 0, ph1 = 0, ph2 = 0;
        for (int i = 0; i < raw.Length; i++)
        {
            float noise = (float)(rnd.NextDouble() * 2 - 1);
            // lp follows the noise closely, so noise - lp in the mix is a high-passed hiss.
            lp += (noise - lp) * 0.6f;
            float t = (float)i / Rate;
            // f1 wobbles between 2120 and 2480 Hz and f2 between 3190 and 3710 Hz.
            float f1 = 2300f + 180f * Mathf.Sin(t * 13f), f2 = 3450f + 260f * Mathf.Sin(t * 7f);
            // The phases are accumulated per sample instead of computed as f*t, so the changing
            // frequency never makes the waveform jump.
            ph1 += 2 * Mathf.PI * f1 / Rate;
            ph2 += 2 * Mathf.PI * f2 / Rate;
            raw[i] = (noise - lp) * 0.35f + Mathf.Sin(ph1) * 0.12f + Mathf.Sin(ph2) * 0.07f;
        }
        var data = new float[n];
        for (int i = 0; i < n; i++) data[i] = raw[i];
        // At i = 0 the sample is raw[n], which directly follows raw[n-1], the last sample kept. By
        // i = Xf the blend is entirely raw. The wrap point from end back to start is therefore
        // continuous; for example, at i = 1500 it is half raw[1500] and half raw[45600].
        for (int i = 0; i < Xf; i++)
        {
            float a = (float)i / Xf;
            data[i] = raw[i] * a + raw[n + i] * (1f - a);
        }
        return Clip("cwskate_grind", data);
    }

    private static AudioClip Clip(string name, float[] data)
    {
        // Creates a mono, non-streamed clip whose length equals the array length.
        // DontUnloadUnusedAsset keeps the cached clip alive through Resources.UnloadUnusedAssets.
        var clip = AudioClip.Create(name, data.Length, 1, Rate, false);
        clip.SetData(data, 0);
        clip.hideFlags = HideFlags.DontUnloadUnusedAsset;
        return clip;
    }

    /// <summary>Качение: зацикливаемый шум + частый перестук на швах камешка.</summary>
    private static AudioClip MakeRoll()
    {
        // Two seconds of body, long enough for four seam ticks per loop.
        const int n = Rate * 2;
        // хвост для склейки петли
        const int Xf = 4000;
        float[] raw = new float[n + Xf];
        var rnd = new System.Random(7);
        float lp1 = 0, lp2 = 0, hp = 0;
        for (int i = 0; i < raw.Length; i++)
        {
            float noise = (float)(rnd.NextDouble() * 2 - 1);
            lp1 += (noise - lp1) * 0.09f;
            lp2 += (lp1 - lp2) * 0.09f;
            hp += (noise - hp) * 0.5f;
            float t = (float)i / Rate % 0.5f;            // ~2 шва в секунду
            // Each tick lasts 0.012 s, about 529 samples, and is a noise burst that fades linearly
            // from 0.35 to 0. This call also draws from rnd, so it shifts the noise sequence used
            // for the following samples.
            float tick = t < 0.012f ? (float)(rnd.NextDouble() * 2 - 1) * (1f - t / 0.012f) * 0.35f : 0f;
            raw[i] = lp2 * 2.6f + (noise - hp) * 0.04f + tick;
        }
        var data = new float[n];
        for (int i = 0; i < n; i++) data[i] = raw[i];
        for (int i = 0; i < Xf; i++)
        {
            float a = (float)i / Xf;
            data[i] = raw[i] * a + raw[n + i] * (1f - a);
        }
        // The low-pass term is scaled by 2.6 and can exceed full scale. Clamping after the
        // crossfade, then scaling to 0.9, keeps the loop within [-0.9, 0.9].
        for (int i = 0; i < n; i++) data[i] = Mathf.Clamp(data[i], -1f, 1f) * 0.9f;
        return Clip("cwskate_roll", data);
    }

    /// <summary>Щёлчок носка. Громкость - у AudioSource.</summary>
    private static AudioClip MakePop()
    {
        // 7056 samples, 0.16 s.
        const int n = Rate * 4 / 25;
        var d = new float[n];
        var rnd = new System.Random(3);
        for (int i = 0; i < n; i++)
        {
            float t = (float)i / Rate;
            // A noise click with a 12 ms time constant sits on top of a 210 Hz tone that dies with
            // a 35 ms constant.
            float atk = (float)(rnd.NextDouble() * 2 - 1) * Mathf.Exp(-t / 0.012f);
            float tone = Mathf.Sin(2f * Mathf.PI * 210f * t) * Mathf.Exp(-t / 0.035f);
            d[i] = Mathf.Clamp(atk * 0.8f + tone * 0.6f, -1f, 1f);
        }
        return Clip("cwskate_pop", d);
    }

    /// <summary>Приземление: глухой удар.</summary>
    private static AudioClip MakeLand()
    {
        // 13230 samples, 0.3 s.
        const int n = Rate * 3 / 10;
        var d = new float[n];
        var rnd = new System.Random(5);
        float smooth = 0;
        for (int i = 0; i < n; i++)
        {
            float t = (float)i / Rate;
            smooth += ((float)(rnd.NextDouble() * 2 - 1) - smooth) * 0.2f;
            float bump = Mathf.Sin(2f * Mathf.PI * 75f * t) * Mathf.Exp(-t / 0.07f);
            float thud = smooth * Mathf.Exp(-t / 0.03f) * 2f;
            d[i] = Mathf.Clamp(bump * 0.9f + thud * 0.6f, -1f, 1f);
        }
        return Clip("cwskate_land", d);
    }

    /// <summary>Награда: восходящее арпеджио.</summary>
    private static AudioClip MakeChime()
    {
        // E5 G#5 B5 E6 - мажорное трезвучие с октавой
        float[] notes = { 659.25f, 830.6f, 987.8f, 1318.5f };
        // 39690 samples, 0.9 s.
        const int n = Rate * 9 / 10;
        var d = new float[n];
        for (int k = 0; k < notes.Length; k++)
        {
            // Integer math gives 3087 samples (70 ms) between note starts, so the fourth note
            // begins at sample 9261. Each later note adds onto the tails of the earlier ones.
            int start = Rate * 7 / 100 * k;
            for (int i = start; i < n; i++)
            {
                float t = (float)(i - start) / Rate;
                // A 5 ms linear fade-in avoids a click at each note onset; the decay constant is
                // 0.25 s.
                float env = Mathf.Exp(-t / 0.25f) * Mathf.Min(1f, t / 0.005f);
                d[i] += (Mathf.Sin(2f * Mathf.PI * notes[k] * t) + 0.3f * Mathf.Sin(4f * Mathf.PI * notes[k] * t)) * env * 0.22f;
            }
        }
        return Clip("cwskate_chime", d);
    }

    /// <summary>Падение: нисходящий тон с обертонами.</summary>
    private static AudioClip MakeBail()
    {
        // 35280 samples, 0.8 s.
        const int n = Rate * 4 / 5;
        var d = new float[n];
        float ph = 0;
        for (int i = 0; i < n; i++)
        {
            float t = (float)i / Rate;
            // t / 0.8 reaches 1 at the last sample, so the pitch slides from 330 to 110 Hz over
            // the whole clip with a 2% vibrato.
            float f = Mathf.Lerp(330f, 110f, t / 0.8f) * (1f + 0.02f * Mathf.Sin(t * 40f));
            ph += 2 * Mathf.PI * f / Rate;
            float env = Mathf.Min(1f, t / 0.02f) * Mathf.Exp(-t / 0.5f);
            d[i] = (Mathf.Sin(ph) + 0.5f * Mathf.Sin(2f * ph) + 0.25f * Mathf.Sin(3f * ph)) * env * 0.3f;
        }
        return Clip("cwskate_bail", d);
    }

    /// <summary>Свист: нарастает и стихает.</summary>
    private static AudioClip MakeWhoosh()
    {
        // 12348 samples, 0.28 s.
        const int n = Rate * 28 / 100;
        var d = new float[n];
        var rnd = new System.Random(9);
        float lp = 0, hp = 0;
        for (int i = 0; i < n; i++)
        {
            // Here t is normalized to 0..1 over the clip, so the sine envelope makes a single rise
            // and fall.
            float t = (float)i / n;
            float noise = (float)(rnd.NextDouble() * 2 - 1);
            lp += (noise - lp) * 0.35f;
            // Subtracting the second low-pass from the first gives band-passed noise.
            hp += (lp - hp) * 0.35f;
            d[i] = (lp - hp) * Mathf.Sin(Mathf.PI * t) * 1.4f;
        }
        return Clip("cwskate_whoosh", d);
    }

    /// <summary>Ракета: зацикливаемое низкое шипение с пульсацией и редким треском.</summary>
    private static AudioClip MakeRocket()
    {
        const int n = Rate * 2;
        // хвост для склейки петли
        const int Xf = 4000;
        float[] raw = new float[n + Xf];
        var rnd = new System.Random(77);
        float lp1 = 0, lp2 = 0, hp = 0;
        for (int i = 0; i < raw.Length; i++)
        {
            float noise = (float)(rnd.NextDouble() * 2 - 1);
            lp1 += (noise - lp1) * 0.05f;
            lp2 += (lp1 - lp2) * 0.08f;
            hp += (noise - hp) * 0.3f;
            float t = (float)i / Rate;
            // The product of two slow sines varies the gain between 0.75 and 1.25.
            float pulse = 1f + 0.25f * Mathf.Sin(t * 31f) * Mathf.Sin(t * 7f);
            // With a chance of 0.002 per sample, this averages about 88 crackles per second.
            float crack = rnd.NextDouble() < 0.002 ? noise * 2.5f : 0f;
            raw[i] = lp2 * 5f * pulse + (noise - hp) * 0.18f + crack;
        }
        var data = new float[n];
        for (int i = 0; i < n; i++) data[i] = raw[i];
        for (int i = 0; i < Xf; i++)
        {
            float a = (float)i / Xf;
            data[i] = raw[i] * a + raw[n + i] * (1f - a);
        }
        for (int i = 0; i < n; i++) data[i] = Mathf.Clamp(data[i], -1f, 1f) * 0.85f;
        return Clip("cwskate_rocket", data);
    }

    /// <summary>Взрыв: резкий шумовой всплеск, долгий низкий гул и редкие осколки.</summary>
    private static AudioClip MakeBoom()
    {
        // About 2.6 s; the cast truncates the float product.
        const int n = (int)(Rate * 2.6f);
        var d = new float[n];
        var rnd = new System.Random(1234);
        float lp1 = 0, lp2 = 0, fast = 0;
        for (int i = 0; i < n; i++)
        {
            float t = (float)i / Rate;
            float noise = (float)(rnd.NextDouble() * 2 - 1);
            lp1 += (noise - lp1) * 0.04f;
            lp2 += (lp1 - lp2) * 0.06f;
            fast += (noise - fast) * 0.5f;
            float blast = fast * Mathf.Exp(-t * 25f) * 1.6f;
            // The rumble ramps in over 10 ms so that it starts without a click, then decays with
            // e^(-1.6t).
            float rumble = lp2 * 9f * Mathf.Exp(-t * 1.6f) * Mathf.Min(1f, t / 0.01f);
            // The frequency term (55 - 20t) is multiplied by t, so the tone sweeps downward as the
            // explosion fades.
            float body = Mathf.Sin(2f * Mathf.PI * (55f - 20f * t) * t) * Mathf.Exp(-t * 3f) * 0.9f;
            // The per-sample chance starts at 0.03 and shrinks with time, so fragments thin out.
            float debris = (rnd.NextDouble() < 0.003 * Mathf.Exp(-t * 1.5f) * 10.0 ? noise : 0f) * Mathf.Exp(-t * 2f) * 0.8f;
            d[i] = Mathf.Clamp(blast + rumble + body + debris, -1f, 1f);
        }
        return Clip("cwskate_boom", d);
    }

    /// <summary>Удар об асфальт: короткий хлопок низкочастотной синусоиды + затухающий шум.</summary>
    private static AudioClip MakeHit()
    {
        // 14112 samples, 0.32 s.
        const int n = Rate * 32 / 100;
        var d = new float[n];
        var rnd = new System.Random(7);
        float smooth = 0f;
        for (int i = 0; i < n; i++)
        {
            float t = (float)i / Rate;
            // The thump starts near 140 Hz and bends lower, decaying with e^(-14t). The noise grit
            // dies much faster (e^(-55t)), so it only colors the attack.
            float thump = Mathf.Sin(2f * Mathf.PI * (140f - 60f * t) * t) * Mathf.Exp(-t * 14f);
            smooth += ((float)(rnd.NextDouble() * 2 - 1) - smooth) * 0.5f;
            float grit = smooth * Mathf.Exp(-t * 55f);
            d[i] = Mathf.Clamp(thump * 0.9f + grit * 0.7f, -1f, 1f);
        }
        return Clip("cwskate_hit", d);
    }

    /// <summary>Хруст: резкий шумовой щелчок + короткий низкий дребезг и редкие искры.</summary>
    private static AudioClip MakeSnap()
    {
        // 30870 samples, 0.7 s.
        const int n = Rate * 7 / 10;
        var d = new float[n];
        var rnd = new System.Random(13);
        float smooth = 0;
        for (int i = 0; i < n; i++)
        {
            float t = (float)i / Rate;
            float noise = (float)(rnd.NextDouble() * 2 - 1);
            smooth += (noise - smooth) * 0.7f;
            float grit = smooth * Mathf.Exp(-t * 30f) * 1.4f;                         // сам хлопок
            float body = Mathf.Sin(2f * Mathf.PI * (110f - 40f * t) * t) * Mathf.Exp(-t * 9f);  // короткий низкий дребезг
            // The spark chance is 0.24 per sample at t = 0 and falls with e^(-4t), so sparks are
            // dense early and rare by the end.
            float spark = (rnd.NextDouble() < 0.004 * Mathf.Exp(-t * 4f) * 60.0 ? noise : 0f) * Mathf.Exp(-t * 5f);
            d[i] = Mathf.Clamp(grit + body * 0.8f + spark * 0.6f, -1f, 1f);
        }
        return Clip("cwskate_snap", d);
    }

    /// <summary>Пищащий свист с плавающей высотой: плавно нарастает и стихает.</summary>
    private static AudioClip MakeSqueak()
    {
        // 9702 samples, 0.22 s; the envelope below divides by the same 0.22 so that it spans the
        // clip exactly.
        const int n = Rate * 22 / 100;
        var d = new float[n];
        float ph = 0f;
        for (int i = 0; i < n; i++)
        {
            float t = (float)i / Rate;
            // Two sines at different rates make the pitch wander between roughly 1600 and 3600 Hz.
            float f = 2600f + 700f * Mathf.Sin(t * 70f) + 300f * Mathf.Sin(t * 23f);
            ph += 2 * Mathf.PI * f / Rate;
            // нарастание до середины, потом спад
            float env = Mathf.Sin(Mathf.PI * Mathf.Clamp01(t / 0.22f));
            // The 2.01 ratio detunes the overtone slightly from an exact octave. Squaring env
            // softens the onset and the tail.
            d[i] = (Mathf.Sin(ph) * 0.6f + Mathf.Sin(ph * 2.01f) * 0.2f) * env * env * 0.5f;
        }
        return Clip("cwskate_squeak", d);
    }

    /// <summary>Скрип дерева: частые низкие щелчки с металлическим призвуком, нарастают и стихают.</summary>
    private static AudioClip MakeCreak()
    {
        // 24255 samples, 0.55 s.
        const int n = Rate * 55 / 100;
        var d = new float[n];
        var rnd = new System.Random(41);
        float ph = 0f;
        float noise = 0f;
        for (int i = 0; i < n; i++)
        {
            float t = (float)i / Rate;
            // Частота щелчков проходит дугу вверх-вниз по всей длине звука.
            float f = Mathf.Lerp(90f, 160f, Mathf.Sin(t / 0.55f * Mathf.PI));
            // ph counts cycles rather than radians. Each time it passes 1, a single-sample impulse
            // fires, giving 90 clicks per second at the ends and 160 at t = 0.275.
            ph += f / Rate;
            float crackle = 0f;
            if (ph >= 1f) { ph -= 1f; crackle = 1f; }          // шероховатый щелчок низкого тона
            // Сглаженный сам щелчок: ступеньки из одного сэмпла дают щелчки по краям ступенек.
            noise += (crackle * (float)(0.6 + rnd.NextDouble() * 0.8) - noise) * 0.25f;
            // The impulse is smeared by the filter above, then used both directly and as the
            // envelope of a 420 Hz ring.
            float mix = Mathf.Sin(2 * Mathf.PI * 420f * t) * noise * 3f + noise * 2f;
            float env = Mathf.Sin(Mathf.PI * Mathf.Clamp01(t / 0.55f));
            d[i] = Mathf.Clamp(mix * env * 0.55f, -1f, 1f);
        }
        return Clip("cwskate_creak", d);
    }

    /// <summary>UI-звуки идут через свой неспатиальный AudioSource.</summary>
    private static AudioSource ui;
    /// <summary>
    /// A null clip is ignored. The source is created lazily on a hidden GameObject that survives
    /// scene loads; because Unity's null check is used, a destroyed source is also recreated. The
    /// volume passed to PlayOneShot is vol multiplied by SkatePlugin.Volume.Value.
    /// </summary>
    public static void PlayUi(AudioClip clip, float vol)
    {
        if (clip == null) return;
        if (ui == null)
        {
            var go = new GameObject("CWSkate_UiAudio") { hideFlags = HideFlags.HideAndDontSave };
            UnityEngine.Object.DontDestroyOnLoad(go);
            ui = go.AddComponent<AudioSource>();
            // A spatialBlend of 0 makes playback fully 2D, so the level does not depend on the
            // listener's position.
            ui.spatialBlend = 0f;
            ui.playOnAwake = false;
        }
        ui.PlayOneShot(clip, vol * SkatePlugin.Volume.Value);
    }


}
