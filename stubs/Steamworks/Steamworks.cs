// Stand-in for Steamworks.NET (namespace Steamworks) and its SteamManager behaviour. No Steam client is here, so
// this one plays it: it is initialised, its user has a Steam id, a session ticket is made for it, and callbacks
// fire on a later frame (Engine.Ticking), as SteamAPI.RunCallbacks does. Its web side (SteamWebApi, for the game
// server's stand-in) checks the tickets it made and starts micro-transactions, which the user never authorises
// (m_bAuthorized 0) unless a test's own call says so. Stats and achievements answer false.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SteamManager : UnityEngine.MonoBehaviour
{
    public static bool Initialized => true;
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
        public uint m_unAppID;
        public ulong m_ulOrderID;
        public byte m_bAuthorized;
    }

    public struct GetAuthSessionTicketResponse_t
    {
        public HAuthTicket m_hAuthTicket;
    }

    /// <summary>A registered callback: it fires on the frame after its result is posted, while its owner lives.</summary>
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);
        readonly DispatchDelegate func;
        static readonly List<Callback<T>> registered = new List<Callback<T>>();
        Callback(DispatchDelegate func) { this.func = func; }

        static Callback() { Engine.Resetting += () => { lock (registered) registered.Clear(); }; }

        public static Callback<T> Create(DispatchDelegate func)
        {
            var callback = new Callback<T>(func);
            lock (registered) registered.Add(callback);
            return callback;
        }

        /// <summary>Hands the result to each callback whose owner is not destroyed (a destroyed owner's is dropped).</summary>
        internal static void Post(T result) => SteamCallbacks.Post(() =>
        {
            Callback<T>[] now;
            lock (registered)
            {
                registered.RemoveAll(c => c.func.Target is UnityEngine.Object o && o == null);
                now = registered.ToArray();
            }
            foreach (Callback<T> c in now) c.func(result);
        });
    }

    /// <summary>Results waiting for the next frame, as Steam queues them for SteamAPI.RunCallbacks.</summary>
    static class SteamCallbacks
    {
        static readonly Queue<Action> pending = new Queue<Action>();

        static SteamCallbacks()
        {
            Engine.Ticking += () =>
            {
                Action[] now;
                lock (pending) { now = pending.ToArray(); pending.Clear(); }
                foreach (Action a in now) a();
            };
            Engine.Resetting += () => { lock (pending) pending.Clear(); };
        }

        internal static void Post(Action dispatch) { lock (pending) pending.Enqueue(dispatch); }
    }

    public static class SteamUser
    {
        /// <summary>The signed-in Steam user: an individual account in the public universe.</summary>
        static readonly CSteamID user = new CSteamID { m_SteamID = 76561197960265728UL + 1001 };

        public static CSteamID GetSteamID() => user;

        /// <summary>Writes a new ticket for the user (their id and 8 random bytes) and posts its response.</summary>
        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            byte[] ticket = new byte[16];
            BitConverter.GetBytes(user.m_SteamID).CopyTo(ticket, 0);
            System.Security.Cryptography.RandomNumberGenerator.Fill(new Span<byte>(ticket, 8, 8));
            pcbTicket = (uint)Math.Min(ticket.Length, cbMaxTicket);
            Array.Copy(ticket, pTicket, pcbTicket);
            var handle = new HAuthTicket(SteamWebApi.Issue(BitConverter.ToString(ticket, 0, (int)pcbTicket), user.m_SteamID));
            Callback<GetAuthSessionTicketResponse_t>.Post(new GetAuthSessionTicketResponse_t { m_hAuthTicket = handle });
            return handle;
        }
    }

    /// <summary>
    /// Steam's web side, which the game's server calls (a stand-in-only API): it checks the session tickets the
    /// user's Steam made, and starts and finalises micro-transactions. The user authorises none unless a test's
    /// own call (UserAuthorises) says so.
    /// </summary>
    public static class SteamWebApi
    {
        static readonly object sync = new object();
        static readonly Dictionary<string, ulong> tickets = new Dictionary<string, ulong>();
        static readonly Dictionary<ulong, bool> orders = new Dictionary<ulong, bool>();
        static bool authorises;

        static SteamWebApi() { Engine.Resetting += () => { lock (sync) { tickets.Clear(); orders.Clear(); authorises = false; } }; }

        /// <summary>Only a test calls this: the user accepts the purchases Steam shows them from now on.</summary>
        public static void UserAuthorises() { lock (sync) authorises = true; }

        internal static uint Issue(string ticket, ulong steamId)
        {
            lock (sync) { tickets[ticket] = steamId; return (uint)tickets.Count; }
        }

        /// <summary>The Steam id of the user a ticket (hex pairs joined by '-') was made for; 0 for a ticket Steam did not make.</summary>
        public static ulong AuthenticateUserTicket(string ticket)
        {
            lock (sync) return ticket != null && tickets.TryGetValue(ticket, out ulong id) ? id : 0;
        }

        /// <summary>Starts an order for the user: Steam asks them, and their answer comes back to the game as a callback.</summary>
        public static void InitTxn(ulong steamId, ulong orderId)
        {
            bool yes;
            lock (sync) { yes = authorises && steamId == SteamUser.GetSteamID().m_SteamID; orders[orderId] = yes; }
            Callback<MicroTxnAuthorizationResponse_t>.Post(new MicroTxnAuthorizationResponse_t { m_ulOrderID = orderId, m_bAuthorized = (byte)(yes ? 1 : 0) });
        }

        /// <summary>Completes an order: true only when the user authorised it, and only once.</summary>
        public static bool FinalizeTxn(ulong orderId)
        {
            lock (sync) return orders.Remove(orderId, out bool yes) && yes;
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
