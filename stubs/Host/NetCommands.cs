// Stand-in for the host program: scenario commands for the Photon room (peers, their properties
// and events) and for looking at what the plug-in shows of a peer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;

namespace Host
{
    public partial class Runner
    {
        private readonly Dictionary<int, Player> peers = new Dictionary<int, Player>();

        private bool Net(string c, List<string> a)
        {
            switch (c)
            {
                // room <name> [actor=1] [nick=Me] [master=yes]
                case "room":
                    PhotonStandIn.JoinRoom(a[1], int.Parse(Opt(a, "actor", "1")), Opt(a, "nick", "Me"), Opt(a, "master", "yes") == "yes");
                    Print("joined room '" + a[1] + "' as actor " + PhotonNetwork.LocalPlayer.ActorNumber + (Opt(a, "master", "yes") == "yes" ? ", master" : ""));
                    break;
                // peer <actor> <nick> x y z [yaw]: a remote player standing there, its view owned by the peer
                case "peer":
                {
                    int actor = int.Parse(a[1]);
                    PhotonStandIn.AddPeer(actor, a[2]);
                    var p = peers[actor] = World.BuildPlayer(a[2], Vec(a, 3), a.Count > 6 ? N(a[6]) : 0f, false, actor);
                    Print("peer " + actor + " '" + a[2] + "' joined, view " + p.refs.view.ViewID);
                    break;
                }
                // peerhold <actor> <item>: the peer holds the item, as the game syncs it (into a free slot, selected)
                case "peerhold":
                {
                    var p = peers[int.Parse(a[1])];
                    p.TryGetInventory(out var inv);
                    inv.TryAddItem(new ItemDescriptor(GameItemsStandIn.FindItem(string.Join(" ", a.Skip(2))), new ItemInstanceData(Guid.NewGuid())), out var slot);
                    p.data.selectedItemSlot = slot.SlotID;
                    break;
                }
                case "peerprop": PhotonStandIn.PeerSetProperties(int.Parse(a[1]), new Hashtable { [a[2]] = Typed(a[3]) }); break;
                case "roomprop": PhotonStandIn.PeerSetRoomProperties(new Hashtable { [a[1]] = Typed(a[2]) }); break;
                // peerevent <actor> <code> <typed items>: i:int b:byte l:long f:float bool:x s:text v:x,y,z q:x,y,z,w file:path
                case "peerevent": PhotonStandIn.PeerRaiseEvent(int.Parse(a[1]), byte.Parse(a[2]), a.Skip(3).Select(Typed).ToArray()); break;
                case "save": GameItemsStandIn.SetSave(a.Count > 1 ? a[1] : null); break;
                case "remote": Print(RemoteText(peers[int.Parse(a[1])])); break;
                // objects <name prefix>: the active objects whose name starts so (a particle system's rate, a trail
                // that emits, a renderer that is hidden)
                case "objects":
                {
                    var found = UnityEngine.Object.FindObjectsOfType<Transform>()
                        .Where(t => t.gameObject.activeInHierarchy && t.name.StartsWith(a[1])).ToList();
                    Print("objects " + a[1] + ": " + found.Count + (found.Count > 0 ? " " : "") + string.Join(" ", found.Select(t => t.name + V(t.position)
                        + (t.GetComponent<ParticleSystem>() is ParticleSystem ps ? " rate " + F(ps.emission.rateOverTime.constant) : "")
                        + (t.GetComponent<TrailRenderer>() is TrailRenderer tr && tr.emitting ? " emitting" : "")
                        + (t.GetComponent<Renderer>() is Renderer r && !r.enabled ? " hidden" : ""))));
                    break;
                }
                case "emote":
                    Check(a[1] == "equip" ? GameItemsStandIn.EquipEmote(a[2]) : GameItemsStandIn.StartEmote(a[1]), c);
                    break;
                default: return false;
            }
            return true;
        }

        // A scenario value: a typed item (prefix:value), else an int when it reads as one, else text.
        private object Typed(string s)
        {
            int colon = s.IndexOf(':');
            string t = colon > 0 ? s.Substring(0, colon) : "", v = colon > 0 ? s.Substring(colon + 1) : s;
            float[] n() => v.Split(',').Select(N).ToArray();
            switch (t)
            {
                case "i": return int.Parse(v);
                case "b": return byte.Parse(v);
                case "l": return long.Parse(v);
                case "f": return N(v);
                case "bool": return bool.Parse(v);
                case "s": return v;
                case "v": { var x = n(); return new Vector3(x[0], x[1], x[2]); }
                case "q": { var x = n(); return new Quaternion(x[0], x[1], x[2], x[3]); }
                case "file": return File.ReadAllBytes(Path.Combine(runDir, v));
                default: return int.TryParse(s, out int i) ? i : s;
            }
        }

        // What the plug-in shows of a peer: its board (where, relative to the hip) and the
        // RemoteBoard's set fields.
        private string RemoteText(Player p)
        {
            var sb = new StringBuilder("remote '" + p.name + "':");
            var rb = p.GetComponent(PluginType("RemoteBoard"));
            if (rb == null) return sb + " no RemoteBoard";
            const BindingFlags inst = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            var board = rb.GetType().GetField("board", inst).GetValue(rb) as Component;
            var hip = p.refs.ragdoll.GetBodypart(BodypartType.Hip).transform.position;
            if (board == null || !board.gameObject.activeInHierarchy) sb.Append(" board none");
            else
            {
                var rel = board.transform.position - hip;
                bool flying = (bool)board.GetType().GetProperty("Flying").GetValue(board);
                sb.Append(" board " + (flying ? "flying" : rel.y < -0.5f ? "under feet" : "on back") + " at hip" + V(rel));
            }
            if (board != null)
            {
                int skin = (int)board.GetType().GetField("skinVersion", inst).GetValue(board);
                sb.Append(" skin " + (skin <= 0 ? "default" : "#" + skin));
            }
            var fx = new List<string>();
            foreach (var f in rb.GetType().GetFields(inst | BindingFlags.DeclaredOnly))
            {
                var v = f.GetValue(rb);
                if (v is Component o && o != null && f.Name != "player" && f.Name != "board")
                {
                    if (o is Transform || o is Player) sb.Append(" " + f.Name + "=" + o.gameObject.name);
                    else fx.Add(f.Name + (Lit(o) ? " on" : " off"));
                    continue;
                }
                bool set = v switch
                {
                    Enum e => System.Convert.ToInt32(e) != 0,
                    bool b => b,
                    int i => i != 0,
                    float x => x > 0f && (f.Name.EndsWith("Timer") || f.Name.EndsWith("Dur")),
                    _ => false
                };
                if (set) sb.Append(" " + f.Name + "=" + (v is float fv ? F(fv) : v.ToString()));
            }
            if (fx.Count > 0) sb.Append(" | fx: " + string.Join(", ", fx));
            return sb.ToString();
        }

        // An effect is showing: its trails or particles emitting, its sound audible, else its renderer drawn.
        private static bool Lit(Component c)
        {
            if (!c.gameObject.activeInHierarchy) return false;
            var trails = c.GetComponentsInChildren<TrailRenderer>();
            var systems = c.GetComponentsInChildren<ParticleSystem>();
            var sounds = c.GetComponentsInChildren<AudioSource>();
            if (trails.Length > 0) return trails.Any(t => t.emitting);
            if (systems.Length > 0) return systems.Any(ps => ps.isPlaying && ps.emission.rateOverTime.constantMax > 0f);
            if (sounds.Length > 0) return sounds.Any(a => a.isPlaying && a.volume > 0f);
            var r = c.GetComponent<Renderer>();
            return r != null && r.enabled;
        }
    }
}
