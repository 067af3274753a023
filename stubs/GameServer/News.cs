// Stand-in for the game's server: the news (GetNews, GetLastNewsUpdate, PushLocalNewsArticles) and the
// manual's read flags (GetManualFlags, AddManualFlag), kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace GameServer
{
    public sealed class NewsArticle
    {
        public int Uuid;
        public string Locale = "en";
        public string Title = "";
        public string Photo = "";
        public string Description = "";
        public DateTime Expiry;
        public string DisplayPeriod = "";
    }

    public sealed partial class StandInServer
    {
        public readonly List<NewsArticle> News = new List<NewsArticle>();
        /// <summary>The JSON bodies of PushLocalNewsArticles, as received.</summary>
        public readonly List<string> PushedNews = new List<string>();
        public DateTime LastNewsUpdate;
        /// <summary>Manual entries read, by the database id the client sends.</summary>
        public readonly Dictionary<string, List<string>> ManualFlags = new Dictionary<string, List<string>>();

        public NewsArticle AddNews(string title, string description, DateTime expiry, string locale = "en")
        {
            lock (this.Sync)
            {
                var a = new NewsArticle { Uuid = this.News.Count == 0 ? 1 : this.News.Max(n => n.Uuid) + 1, Title = title, Description = description, Expiry = DateTime.SpecifyKind(expiry, DateTimeKind.Unspecified), Locale = locale };
                this.News.Add(a);
                this.LastNewsUpdate = DateTime.Now;
                return a;
            }
        }

        void RegisterNews()
        {
            this.Handlers[PacketKind.GetNews] = (c, text) => c.Send(PacketKind.GetNews, this.NewsReply(text));
            this.Handlers[PacketKind.GetLastNewsUpdate] = (c, text) => c.Send(PacketKind.GetLastNewsUpdate, this.LastNewsUpdate.ToString("O"));
            this.Handlers[PacketKind.PushLocalNewsArticles] = (c, text) => { this.PushedNews.Add(text); this.LastNewsUpdate = DateTime.Now; };
            this.Handlers[PacketKind.GetManualFlags] = (c, text) => c.Send(PacketKind.GetManualFlags, string.Join("|", this.FlagsOf(text)));
            this.Handlers[PacketKind.AddManualFlag] = (c, text) =>
            {
                string[] f = text.Split('|');
                if (!this.FlagsOf(f[0]).Contains(f[1])) this.FlagsOf(f[0]).Add(f[1]);
            };
        }

        List<string> FlagsOf(string id)
        {
            if (!this.ManualFlags.TryGetValue(id, out List<string> flags)) this.ManualFlags[id] = flags = new List<string>();
            return flags;
        }

        // "locale|hash": the locale's unexpired articles, one a line (uuid&title&photo&description&expiry&period,
        // each escaped), or nothing when the hash shows the client holds them already (News_System.GetStoredNewsHash).
        string NewsReply(string text)
        {
            string[] f = text.Split('|');
            string rows = string.Concat(this.News.Where(a => a.Locale == f[0] && a.Expiry > DateTime.Now).OrderBy(a => a.Uuid)
                .Select(a => string.Join("&", new[] { a.Uuid.ToString(), a.Title, a.Photo, a.Description, a.Expiry.ToString("O"), a.DisplayPeriod }.Select(Uri.EscapeDataString)) + "\n"));
            string hash = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(rows)));
            return f.Length > 1 && f[1] == hash ? "" : rows;
        }
    }
}
