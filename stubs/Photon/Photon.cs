// Stands in for the Photon client core (ExitGames.Client.Photon): peer enums, Hashtable, EventData, OperationResponse.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon
{
    public enum ConnectionProtocol { Udp }

    public enum DebugLevel { ERROR }

    public enum StatusCode { ExceptionOnConnect = 1023, Connect = 1024, Disconnect = 1025 }

    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { object v; return TryGetValue(key, out v) ? v : null; }
            set { base[key] = value; }
        }

        internal static Hashtable Copy(Hashtable h)
        {
            var c = new Hashtable();
            if (h != null) foreach (var p in h) c[p.Key] = p.Value;
            return c;
        }

        // Photon's property update: byte keys are well-known ones (handed to known), a null value deletes a custom key.
        internal void Merge(Hashtable changes, Action<byte, object> known)
        {
            if (changes == null) return;
            foreach (var p in changes)
            {
                // Any non-byte key, an int for one, is kept here as a custom property. Photon
                // merges only string keys into CustomProperties.
                if (p.Key is byte b) known(b, p.Value);
                else if (p.Value == null) Remove(p.Key);
                else base[p.Key] = p.Value;
            }
        }
    }

    public class EventData
    {
        public byte Code;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

        public object this[byte key]
        {
            get { object v; return Parameters.TryGetValue(key, out v) ? v : null; }
            set { Parameters[key] = value; }
        }
    }

    public class OperationResponse
    {
        public byte OperationCode;
        public short ReturnCode;
        public string DebugMessage;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

        public string ToStringFull()
        {
            return string.Format("OperationResponse {0}: ReturnCode: {1} ({2}). Parameters: {{{3}}}", OperationCode, ReturnCode, DebugMessage,
                string.Join(", ", Parameters.Select(p => p.Key + "=" + p.Value)));
        }
    }
}
