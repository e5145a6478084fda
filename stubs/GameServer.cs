// Stand-in for the game's online server, which is not rebuilt: in-process, with one player online.
// Connecting succeeds (unless a test sets it offline), every username is accepted, matchmaking finds
// nobody, an invite reaches nobody, and nothing else ever arrives. Answers come after a short latency.
using System;

namespace UnityEngine.Networking
{
    public static class GameServer
    {
        public static bool online = true;
        public static float latency = 0.5f;
        public static bool connected { get; private set; }

        public static void Connect(Action<bool> done) => Engine.After(latency, () => { connected = online; done(connected); });
        public static void Disconnect() => connected = false;
        public static void RequestUsername(string name, Action<bool> accepted) => Engine.After(latency, () => accepted(connected));
        public static void StartMatchmaking() { }
        public static void CancelMatchmaking() { }
        public static void SendInvite(string name, Action<bool> reached) => Engine.After(latency, () => reached(false));
        public static void AcceptInvite() { }
        public static void Send(byte[] message) { }
    }
}
