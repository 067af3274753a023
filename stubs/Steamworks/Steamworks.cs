// Stand-in for Steamworks.NET (namespace Steamworks) and its SteamManager behaviour. No Steam client is here:
// SteamManager.Initialized is false, calls answer false or empty, the user id is 0 (invalid), no auth ticket is
// made, and callbacks are registered but never fire.
using System;

public class SteamManager : UnityEngine.MonoBehaviour
{
    public static bool Initialized => false;
}

namespace Steamworks
{
    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;
        public static readonly CSteamID Nil = new CSteamID();
        public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;
        public override bool Equals(object obj) => obj is CSteamID o && Equals(o);
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public override string ToString() => m_SteamID.ToString();
    }

    public struct HAuthTicket
    {
        public uint m_HAuthTicket;
        public HAuthTicket(uint value) { m_HAuthTicket = value; }
        public static readonly HAuthTicket Invalid = new HAuthTicket(0);
        public override string ToString() => m_HAuthTicket.ToString();
    }

    public struct MicroTxnAuthorizationResponse_t
    {
        public byte m_bAuthorized;
    }

    public struct GetAuthSessionTicketResponse_t
    {
    }

    /// <summary>A registered callback. Without Steam it never fires.</summary>
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);
        readonly DispatchDelegate func;
        Callback(DispatchDelegate func) { this.func = func; }
        public static Callback<T> Create(DispatchDelegate func) => new Callback<T>(func);
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => CSteamID.Nil;
        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            pcbTicket = 0;
            return HAuthTicket.Invalid;
        }
    }

    public static class SteamUserStats
    {
        public static bool StoreStats() => false;
        public static bool GetAchievement(string pchName, out bool pbAchieved) { pbAchieved = false; return false; }
        public static bool SetAchievement(string pchName) => false;
        public static bool SetStat(string pchName, int nData) => false;
    }

    public static class SteamApps
    {
        public static string GetCurrentGameLanguage() => "";
    }
}
