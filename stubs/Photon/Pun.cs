// Stand-in for Photon PUN: one room inside this process (PhotonNetwork, views, RPCs), driven by the host through PhotonStandIn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    using Hashtable = ExitGames.Client.Photon.Hashtable;
    using Player = Photon.Realtime.Player;

    public enum RpcTarget
    {
        All,
        Others,
        MasterClient,
        AllBuffered,
        OthersBuffered
    }

    /// <summary>Marks a method that may be called by RPC (the stand-in calls any method of the name).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }

    public static class PhotonNetwork
    {
        internal static Room Room;
        internal static Player Local = new Player(1, "", true);

        public static bool OfflineMode { get; set; }
        public static bool InRoom => Room != null;
        public static Player LocalPlayer => Local;
        public static Room CurrentRoom => Room;
        public static LoadBalancingClient NetworkingClient { get; } = new LoadBalancingClient();

        /// <summary>Outside a room the local client is alone and master.</summary>
        public static Player MasterClient => Room == null ? Local : Room.Players.TryGetValue(PhotonStandIn.MasterActor, out var p) ? p : null;
        /// <summary>
        /// Outside a room this stub returns true, since MasterClient falls back to the local player
        /// there; in PUN, MasterClient is null outside a room and IsMasterClient is false unless
        /// OfflineMode is on.
        /// </summary>
        public static bool IsMasterClient => MasterClient == Local;
        public static Player[] PlayerListOthers => Room == null ? new Player[0] : Room.Players.Values.Where(p => p != Local).ToArray();

        /// <summary>Sends an event to the room (printed through PhotonStandIn.Traffic); false and nothing sent outside a room.</summary>
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom || OfflineMode) return false;
            var opts = raiseEventOptions ?? new RaiseEventOptions();
            string to = opts.TargetActors != null ? "actors " + string.Join(",", opts.TargetActors) : opts.Receivers.ToString();
            PhotonStandIn.Send("RaiseEvent " + eventCode + " to " + to + (sendOptions.Reliability ? "" : " (unreliable)") + ": " + PhotonStandIn.Format(eventContent));
            bool self = opts.TargetActors != null
                ? Array.IndexOf(opts.TargetActors, Local.ActorNumber) >= 0
                : opts.Receivers == ReceiverGroup.All || (opts.Receivers == ReceiverGroup.MasterClient && IsMasterClient);
            // Events meant for the sender are delivered synchronously inside this call in this
            // stub; in PUN they come back through the server and reach EventReceived only when
            // incoming messages are dispatched.
            if (self) NetworkingClient.Deliver(new EventData { Code = eventCode, CustomData = eventContent, Sender = Local.ActorNumber });
            return true;
        }
    }

    public class PhotonView : MonoBehaviour
    {
        private int viewID;
        internal int ownerActor;   // 0: the local client

        public int ViewID
        {
            get => viewID;
            set
            {
                if (viewID != 0 && PhotonStandIn.Views.TryGetValue(viewID, out var old) && ReferenceEquals(old, this)) PhotonStandIn.Views.Remove(viewID);
                viewID = value;
                if (value != 0) PhotonStandIn.Views[value] = this;
            }
        }

        public int OwnerActorNr => ownerActor == 0 ? PhotonNetwork.Local.ActorNumber : ownerActor;

        public Player Owner
        {
            get
            {
                if (ownerActor == 0 || ownerActor == PhotonNetwork.Local.ActorNumber) return PhotonNetwork.Local;
                return PhotonNetwork.Room != null && PhotonNetwork.Room.Players.TryGetValue(ownerActor, out var p) ? p : null;
            }
        }

        public bool IsMine => !PhotonNetwork.InRoom || PhotonNetwork.OfflineMode || OwnerActorNr == PhotonNetwork.Local.ActorNumber;

        public static PhotonView Find(int viewID)
        {
            return PhotonStandIn.Views.TryGetValue(viewID, out var v) && v != null ? v : null;
        }

        /// <summary>Prints the call through Traffic and runs the method here when the target includes the local client.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            parameters ??= new object[0];
            bool online = PhotonNetwork.InRoom && !PhotonNetwork.OfflineMode;
            PhotonStandIn.Send("RPC " + methodName + " to " + target + " on view " + ViewID + ": " + PhotonStandIn.Format(parameters) + (online ? "" : " (offline)"));
            bool local = target == RpcTarget.All || target == RpcTarget.AllBuffered || (target == RpcTarget.MasterClient && PhotonNetwork.IsMasterClient);
            // Any public or non-public method of this name whose parameters fit the arguments
            // runs, with or without PunRPC, and a missing method is silently skipped; PUN calls
            // only methods marked with PunRPC and logs an error when none is found.
            if (local) PhotonStandIn.Invoke(gameObject, methodName, parameters);
        }

        private void OnDestroy()
        {
            if (viewID != 0 && PhotonStandIn.Views.TryGetValue(viewID, out var v) && ReferenceEquals(v, this)) PhotonStandIn.Views.Remove(viewID);
        }
    }

    /// <summary>The host's handle on the room: join it, add peers, feed their properties and events, read the local traffic.</summary>
    public static class PhotonStandIn
    {
        /// <summary>Receives one readable line for everything the local client sends.</summary>
        public static Action<string> Traffic;

        internal static readonly Dictionary<int, PhotonView> Views = new Dictionary<int, PhotonView>();
        private static bool localIsMaster = true;

        /// <summary>The master's actor: the local client when declared so, else the lowest other actor (the local client when alone).</summary>
        internal static int MasterActor
        {
            get
            {
                var room = PhotonNetwork.Room;
                int local = PhotonNetwork.Local.ActorNumber;
                if (localIsMaster || room == null) return local;
                var others = room.Players.Keys.Where(a => a != local).ToList();
                return others.Count > 0 ? others.Min() : local;
            }
        }

        public static void JoinRoom(string roomName, int localActor, string localNick, bool localIsMaster)
        {
            var local = PhotonNetwork.Local;
            local.ActorNumber = localActor;
            local.NickName = localNick;
            var room = new Room(roomName);
            room.Players[localActor] = local;
            PhotonNetwork.Room = room;
            PhotonStandIn.localIsMaster = localIsMaster;
        }

        public static Player AddPeer(int actor, string nick)
        {
            var room = PhotonNetwork.Room ?? throw new InvalidOperationException("AddPeer: not in a room");
            if (room.Players.ContainsKey(actor)) throw new ArgumentException("AddPeer: actor " + actor + " is already in the room");
            var p = new Player(actor, nick, false);
            room.Players[actor] = p;
            return p;
        }

        /// <summary>A peer's property update arriving: merged into that player's CustomProperties.</summary>
        public static void PeerSetProperties(int actor, Hashtable props)
        {
            if (PhotonNetwork.Room == null || !PhotonNetwork.Room.Players.TryGetValue(actor, out var p))
                throw new ArgumentException("PeerSetProperties: no actor " + actor + " in the room");
            Merge(p.CustomProperties, props);
        }

        /// <summary>A room property update made by a peer.</summary>
        public static void PeerSetRoomProperties(Hashtable props)
        {
            Merge((PhotonNetwork.Room ?? throw new InvalidOperationException("PeerSetRoomProperties: not in a room")).CustomProperties, props);
        }

        /// <summary>An event raised by a peer: delivered now to the EventReceived subscribers.</summary>
        public static void PeerRaiseEvent(int actor, byte code, object content)
        {
            PhotonNetwork.NetworkingClient.Deliver(new EventData { Code = code, CustomData = content, Sender = actor });
        }

        /// <summary>Gives the view its id and owner (0 or the local actor: the local client) so Find and IsMine work.</summary>
        public static void RegisterView(PhotonView view, int viewID, int ownerActor)
        {
            view.ownerActor = ownerActor;
            view.ViewID = viewID;
        }

        internal static void Merge(Hashtable into, Hashtable from)
        {
            foreach (var kv in from)
            {
                if (!(kv.Key is string)) continue;
                if (kv.Value == null) into.Remove(kv.Key);
                else into[kv.Key] = kv.Value;
            }
        }

        internal static void Send(string line)
        {
            Traffic?.Invoke(line);
        }

        internal static void Invoke(GameObject go, string methodName, object[] args)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var c in go.GetComponents<Component>())
            {
                if (c == null) continue;
                MethodInfo found = null;
                for (var t = c.GetType(); t != null && found == null; t = t.BaseType)
                    found = t.GetMethods(flags).FirstOrDefault(m => m.Name == methodName && Fits(m.GetParameters(), args));
                if (found == null) continue;
                try { found.Invoke(c, args); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }

        private static bool Fits(ParameterInfo[] ps, object[] args)
        {
            if (ps.Length != args.Length) return false;
            for (int i = 0; i < ps.Length; i++)
            {
                var t = ps[i].ParameterType;
                if (args[i] == null ? t.IsValueType : !t.IsInstanceOfType(args[i])) return false;
            }
            return true;
        }

        /// <summary>A payload as text: arrays element by element, floats F2, vectors, tables as {key=value}.</summary>
        internal static string Format(object v)
        {
            switch (v)
            {
                case null: return "null";
                case string s: return "\"" + s + "\"";
                case bool b: return b ? "true" : "false";
                case float f: return f.ToString("F2", CultureInfo.InvariantCulture);
                case double d: return d.ToString("F2", CultureInfo.InvariantCulture);
                case byte[] bytes: return "byte[" + bytes.Length + "]";
                case Vector3 p: return "(" + Format(p.x) + ", " + Format(p.y) + ", " + Format(p.z) + ")";
                case Quaternion q: return "(" + Format(q.x) + ", " + Format(q.y) + ", " + Format(q.z) + ", " + Format(q.w) + ")";
                case IDictionary table:
                    var pairs = new List<string>();
                    foreach (DictionaryEntry kv in table) pairs.Add(kv.Key + "=" + Format(kv.Value));
                    return "{" + string.Join(", ", pairs) + "}";
                case Array arr: return "[" + string.Join(", ", arr.Cast<object>().Select(Format)) + "]";
                case IFormattable x: return x.ToString(null, CultureInfo.InvariantCulture);
                default: return v.ToString();
            }
        }
    }
}
