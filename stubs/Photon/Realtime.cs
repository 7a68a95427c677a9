// Stand-in for Photon Realtime: players, the room, event options and the client that receives events.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    public class Player
    {
        public int ActorNumber { get; internal set; }
        public string NickName { get; set; }
        public Hashtable CustomProperties { get; } = new Hashtable();
        public bool IsLocal { get; }

        internal Player(int actorNumber, string nickName, bool isLocal)
        {
            ActorNumber = actorNumber;
            NickName = nickName;
            IsLocal = isLocal;
        }

        /// <summary>Merges the string keys into CustomProperties (a null value removes the key); in a room the local change is sent.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            Pun.PhotonStandIn.Merge(CustomProperties, propertiesToSet);
            if (Pun.PhotonNetwork.InRoom && !Pun.PhotonNetwork.OfflineMode)
                Pun.PhotonStandIn.Send("SetCustomProperties player " + this + ": " + Pun.PhotonStandIn.Format(propertiesToSet));
            return true;
        }

        public override string ToString() { return "#" + ActorNumber.ToString("00") + " '" + NickName + "'"; }
    }

    public class Room
    {
        internal readonly SortedDictionary<int, Player> Players = new SortedDictionary<int, Player>();

        public string Name { get; }
        public int PlayerCount => Players.Count;
        public Hashtable CustomProperties { get; } = new Hashtable();

        internal Room(string name) { Name = name; }

        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            Pun.PhotonStandIn.Merge(CustomProperties, propertiesToSet);
            if (!Pun.PhotonNetwork.OfflineMode)
                Pun.PhotonStandIn.Send("SetCustomProperties room '" + Name + "': " + Pun.PhotonStandIn.Format(propertiesToSet));
            return true;
        }
    }

    public enum ReceiverGroup : byte
    {
        Others = 0,
        All = 1,
        MasterClient = 2
    }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
        public int[] TargetActors;
    }

    public class LoadBalancingClient
    {
        public event Action<EventData> EventReceived;

        /// <summary>
        /// Subscribers run at once on the caller's stack in this stub, whereas Photon raises
        /// EventReceived only while the client dispatches incoming messages during its service
        /// calls.
        /// </summary>
        internal void Deliver(EventData data) { EventReceived?.Invoke(data); }
    }
}
