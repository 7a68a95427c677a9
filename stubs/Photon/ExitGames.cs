// Stand-in for Photon's transport layer (ExitGames.Client.Photon): hashtables, send options, events.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's property table: a missing key reads as null instead of throwing.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get => TryGetValue(key, out var v) ? v : null;
            set => base[key] = value;
        }
    }

    public struct SendOptions
    {
        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };

        public bool Reliability;
    }

    public class EventData
    {
        public byte Code;
        public object CustomData;
        public int Sender;
    }
}
