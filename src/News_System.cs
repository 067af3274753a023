using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;

/* Structure
 * Core Object
 * - Local Articles
 * - Online Articles
 * - Articles from the other app
 */
public class News_Callback : MonoBehaviour
{
    // Packet Maker
    [SerializeField] PacketMaker packetMaker;

    /// <summary>
    /// Declared but never read or written in this class.
    /// </summary>
    private bool hasPendingRequest;                                          // Is there an active attempt?

    void Awake()
    {
        // The static News_System sends its requests through this instance, so the request step
        // does nothing until some News_Callback has woken.
        News_System.callback = this;                                         // Set the callback
    }

    private void Start()
    {
    }

    // Network : Send Get Request
        public void SendGetNewsRequest()
    {
        StartCoroutine(SendGetNewsRequestAsync());
    }

    /// <summary>
    /// Waits for the selected locale before building the request, because the locale code is the
    /// first field of the GetNews packet.
    /// </summary>
    IEnumerator SendGetNewsRequestAsync()
    {
        var settings = UnityEngine.Localization.Settings.LocalizationSettings.GetInstanceDontCreateDefault();
        yield return settings.GetSelectedLocaleAsync();
        // Payload is "localeCode|hash", where the hash covers the server articles held now.
        packetMaker.makePacket(PacketType.GetNews, settings.GetSelectedLocale().Identifier.Code + "|" + News_System.GetStoredNewsHash());
    }

    // Network : Net our list of articles from the server
    public void LoadArticles(System.Object o)
    {
        // Receives the server reply and hands it to the static parser.
        News_System.LoadArticles(o);
    }
}

// System used to manage all articles
public static class News_System
{
    // File to save articles to
    static string NEWS_FILE_PATH = Application.persistentDataPath + "/news.json";

    // Raw articles
    private static List<News_Article> articles;     // Where we store our saved articles
    private static List<int> systemArticles;        // Refferences to system articles

    // Refference to our callback
    public static News_Callback callback;

    // Locale Locale
    static int locale;

    // Has the locale listener been set up
    public static bool initialized = false;

    // Start loading the articles
    static void LoadArticles()
    {
        // The locale listener and the initial locale are set up once per run, however often the
        // list is rebuilt.
        if (!initialized)
        {
            initialized = true;
            // Instance Stuff
            EventManager.StartListening("switchLocale", RemoveAllArticles);         // Listen for the event
            locale = System_Scriptable_Data_Library.instance.UI_PlayerSave.GetLocale();           // Get the initial from the system
        }

        
        // The list starts from the articles kept in the news file, and the server rows are merged
        // into it.
        articles = new List<News_Article>();                                    // Create our saved articles list
        systemArticles = new List<int>();                                       // Create our system articles list
        LoadLocalArticles();
        // Returns at once; the list given back by GetArticles is filled later, when the server
        // answers.
        StartLoadOnlineArticles();
    }

    // Emopty out our articles
    public static void RemoveAllArticles()
    {
        int newLocale = System_Scriptable_Data_Library.instance.UI_PlayerSave.GetLocale();
        // Clears the list only on a real locale change, so GetArticles fetches again in the new
        // language.
        if (locale != newLocale)
        {
            locale = newLocale;
            articles = null;
        }
    }
    // Network : Network to get the hash
    public static string GetStoredNewsHash()
    {
        // With no server articles the text stays empty and the hash is that of the empty string.
        string toHash = "";
        // Asked before any list is held, the list starts from the news file.
        if (articles == null) { articles = new List<News_Article>(); LoadLocalArticles(); }
        List<News_Article> serverArticles = articles.FindAll(article => article.isFromServer);
        // Sorts by uuid parsed as an integer so the hash does not depend on list order; a
        // non-numeric uuid throws here.
        serverArticles.Sort((a, b) => int.Parse(a.uuid, new System.Globalization.CultureInfo("en-US")) < int.Parse(b.uuid, new System.Globalization.CultureInfo("en-US")) ? -1 : 1);
        foreach (News_Article article in serverArticles) // Each server article, ordered by id
        {
            // Each field is escaped so that '&' and newline inside a value cannot break the row;
            // this is the same layout LoadArticles parses.
            toHash += Uri.EscapeDataString(article.uuid)
                 + "&" + Uri.EscapeDataString(article.title)
                 + "&" + Uri.EscapeDataString(article.photoString)
                 + "&" + Uri.EscapeDataString(article.description)
                 + "&" + Uri.EscapeDataString(article.expiryDate.ToString("O"))
                 + "&" + Uri.EscapeDataString(article.displayPeriod) + "\n";
        }
        // MD5 of the UTF-8 text, in hex, so the server and every run compute the same value.
        return BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(toHash))).Replace("-", "");
    }

    // Network : Start the process of network
    private static void StartLoadOnlineArticles()
    {
        // No callback means no request, and the list stays empty.
        if (callback == null)                                                                       // Check for our instance
            return;                                                                                 // Don't run
        callback.SendGetNewsRequest();                                                              // Call the other to start the request
    }
    // Process the new articles
    public static void LoadArticles(System.Object o)
    {
        // Reply format: one article per line, fields joined by '&' as uuid, title, photo,
        // description, expiry, display period.
        string[] rows = ((string)o).Split('\n');
        foreach (string row in rows)
        {
            string[] parts = row.Split('&');
            // Rows with fewer than six fields, such as the empty text after a trailing newline,
            // are skipped.
            if (parts.Length >= 6)
            {
                // Server articles start as new and unlocked now; the expiry is parsed with the
                // current culture and throws on a bad date.
                News_Article article = new News_Article(Uri.UnescapeDataString(parts[0]), Uri.UnescapeDataString(parts[1]), Uri.UnescapeDataString(parts[2]), Uri.UnescapeDataString(parts[3]), (DateTime?)System.DateTime.Parse(Uri.UnescapeDataString(parts[4])), (DateTime?)DateTime.Now, Uri.UnescapeDataString(parts[5]), true, true);
                bool matched = false;
                for (int i = 0; i < articles.Count; i++)
                {
                    // An article whose uuid is already listed is replaced in place and is no
                    // longer marked as new.
                    if (articles[i].uuid == article.uuid)
                    {
                        article.isNew = false;
                        articles[i] = article;
                        matched = true;
                        break;
                    }
                }
                if (!matched)
                {
                    articles.Add(article);
                }
            }
        }
        // Sorting also drops expired articles, so they are not saved.
        SortArticles();
        // Writes the merged list to disk before the listeners are told.
        SaveArticles();
        EventManager.TriggerEvent("NewsArticlesLoaded");
    }

    // Sort our list of articles
    public static void SortArticles()
    {
        articles.Sort(delegate (News_Article a, News_Article b)
        {
            // Soonest expiry first; an article with no expiry gets year 9999 and ends up last.
            return a.expiryDate.CompareTo(b.expiryDate);
        });
        // For example, an article that expired an hour ago is removed here even though the server
        // just sent it.
        articles.RemoveAll(a => a.expiryDate < System.DateTime.Now);

    }

    // Load Local Articles from file
    static void LoadLocalArticles()
    {
        if (!File.Exists(NEWS_FILE_PATH))                                           // Check if the file exists
        {
            // A missing file is only logged, and articles keeps its old value.
            Debug.LogError("No news file exists!");                                 // Spawn an error
            return;                                                                 // Return
        }
        using (StreamReader stream = new StreamReader(NEWS_FILE_PATH))              // Open our file
        {
            // Only the string dates survive the JSON round trip, so the DateTime fields are
            // rebuilt just below.
            articles = new List<News_Article>(JsonUtility.FromJson<News_Storage>(stream.ReadToEnd()).articles); // Read Json into articles file
            articles.ForEach(article =>                                            // For Each article loaded
            {
                // Construct our datetimes that are accusate for how long we have til the article is obselete
                try
                {
                    article.unlockTime = DateTime.Parse(article.unlockTimeString);
                    article.expiryDate = DateTime.Parse(article.expiryDateString);
                    // The image is not kept from the file, and every article gets no photo.
                    article.photo = null;
                } catch (System.Exception e)
                {
                    article.unlockTime = System.DateTime.Today;
                    // If a date cannot be parsed, the article is unlocked today and given a fixed
                    // far expiry.
                    article.expiryDate = new DateTime(2030, 12, 31);
                    article.photo = null;
                    Debug.Log(e);
                }
                
            });
        }
    }

    // Get Articles
    public static List<News_Article> GetArticles()
    {
        // Triggers a fresh load when the list is missing, and again after a locale change.
        if (articles== null)                                                // Check if we have no articles
            LoadArticles();                                                 // Start loading articles
        return articles;                                                    // Serve us up a soup
    }

    // Get the system's articles
    public static void SystemArticle(int id)
    {

    }

    // Save Articles
    public static void SaveArticles()
    {
        News_Storage toStore = new News_Storage();                                                      // Create our wrapper
        toStore.articles = articles;                                                                    // Fill it
        // Overwrites the whole file each time.
        using (StreamWriter stream = new StreamWriter(NEWS_FILE_PATH))                                  // Open a file
        {
            stream.Write(JsonUtility.ToJson(toStore));                                                  // Write it
        }
    }

    // Send our local articles to the server
    public static void SendLocalArticles()
    {
        News_Storage toStore = new News_Storage();                                                      // Create our wrapper
        // Only articles not sent by the server are pushed.
        toStore.articles = articles.FindAll(a => !a.isFromServer);                                                              // Fill it with our non server articles
        PacketMaker.me.makePacket(PacketType.PushLocalNewsArticles, JsonUtility.ToJson(toStore));       // Send a packet to our server with our json file
    }
}

// Wrapper for the Newa Article
[System.Serializable]
public class News_Storage
{
    public List<News_Article> articles;
}

// Article has basic parameters
[System.Serializable]
public class News_Article
{
    public string title;
    public SavableTexture.SerializeTexture photo;   // Photo as PNG as byte [], parsing as json is horrid
    public string photoString;                      // Photo as URI
    public string description;
    /// <summary>
    /// DateTime is not serialized by JsonUtility, so each date is mirrored in its string field.
    /// </summary>
    public DateTime expiryDate;                     // DateTime of expiry ~ Instance
    public string expiryDateString;                 // DateTime of expiry ~ File
    public DateTime unlockTime;                     // DateTime of unlock ~ Instance
    public string unlockTimeString;                 // DateTime of unlock ~ File
    public string displayPeriod;                    // String to show in the header
    public bool isNew;                              // Status of new news
    public bool isFromServer;
    public string uuid;                             // ID for records

    // Optional Time parameters
    private News_Article(string uuid, string title, string photoString, SavableTexture.SerializeTexture photo, string description, DateTime? expiryDate, DateTime? unlockTime, string displayPeriod, bool isNew, bool isFromServer)
    {
        this.title = title;
        this.photo = photo;
        this
        .photoString = photoString;
        this.description = description;
        // A missing expiry becomes year 9999, so the article never expires.
        this.expiryDate = (expiryDate == null ? new DateTime(9999, 1, 1) : expiryDate.Value);
        // The round-trip "O" format is the one DateTime.Parse reads back on load.
        this.expiryDateString = this.expiryDate.ToString("O");
        this.unlockTime = (unlockTime == null ? DateTime.Now : unlockTime.Value);
        this.unlockTimeString = this.unlockTime.ToString("O");
        this.displayPeriod = displayPeriod;
        this.isNew = isNew;
        this.uuid = uuid;
        this.isFromServer = isFromServer;
    }

    // String wrapper : Literally for our usage for our Json file
    public News_Article(string uuid, string title, string photo, string description, DateTime? expiryDate, DateTime? unlockTime, string displayPeriod, bool isNew, bool isFromServer) : this(uuid, title, photo, null, description, expiryDate, unlockTime, displayPeriod, isNew, isFromServer)
    {
    }

    // Image wrapper : Use any image, probably from another object Script Only
    public News_Article(string uuid, string title, Sprite photo, string description, DateTime? expiryDate, DateTime? unlockTime, string displayPeriod, bool isNew, bool isFromServer) : this(uuid, title, null, SavableTexture.Serialize(photo, title), description, expiryDate, unlockTime, displayPeriod, isNew, isFromServer)
    {
    }
}

public class SavableTexture
{
    // Serialize
    [ContextMenu("serialize")]
    public static SerializeTexture Serialize(Sprite m_InSprite, string title)
    {
        // EncodeToPNG needs the sprite texture to be readable.
        Texture2D loadSprite = m_InSprite.texture;
        SerializeTexture data = new SerializeTexture()
        {
            x = loadSprite.width,
            y = loadSprite.height,
            bytes = loadSprite.EncodeToPNG()
        };

        return data;
    }

    // Deserizlise
    [ContextMenu("deserialize")]
    public static SerializeTexture DeSerialize(string title)
    {
        // Reads "<persistentDataPath>/<title>.json"; throws if that file is missing.
        string data = File.ReadAllText(Application.persistentDataPath + "/" + title + ".json");
        return (JsonUtility.FromJson<SerializeTexture>(data));
    }

    public static Sprite GetSprite(SerializeTexture texture)
    {
        // The starting size is replaced by LoadImage with the size of the PNG.
        Texture2D data = new Texture2D(texture.x, texture.y);
        data.LoadImage(texture.bytes);
        // The pivot is Vector2.one, so the sprite is anchored at its top-right corner.
        return Sprite.Create(data, new Rect(0, 0, data.width, data.height), Vector2.one);
    }

    [System.Serializable]
    public class SerializeTexture
    {
        [SerializeField]
        public int x, y;

        [SerializeField]
        public byte[] bytes;
    }
}
