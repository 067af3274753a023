using System;
using System.IO;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MenuParts;

public class NewsTests : ServerTest
{
    WebStandIn web;
    News_Callback news;
    int loads;

    public NewsTests()
    {
        // News_System is static: each test starts as a new run, with no articles held and none in the news file.
        Set(typeof(News_System), "NEWS_FILE_PATH", Application.persistentDataPath + "/news.json");
        Set(typeof(News_System), "articles", null);
    }

    public override void Dispose() { web?.Dispose(); base.Dispose(); }

    UI_Notice OpenNotices()
    {
        SceneWiring.Prefab<UI_Notice_Article>("UI_Notice_Article", a => a.gameObject.AddComponent<Button>());
        Scene = BootScene.Load(Address);
        Assert.True(RunUntil(() => BootScene.OpenSplash() != null));
        news = SceneWiring.Build<News_Callback>("News");
        Reply(Scene, 11, news.LoadArticles);
        EventManager.StartListening("NewsArticlesLoaded", () => loads++);
        return SceneWiring.Build<UI_Notice>("Notices", n => { n.gameObject.AddComponent<Text_Resrouces>(); n.descriptionHolder.sizeDelta = new Vector2(400, 800); });
    }

    static UI_Notice_Article[] Listed(UI_Notice notices) => notices.noticeListParent.GetComponentsInChildren<UI_Notice_Article>();

    [Fact]
    public void NewsAreFetchedListedAndReadWithTheirImages()
    {
        web = new WebStandIn(Address);
        web.Files["/news/a.png"] = new Texture2D(800, 400).EncodeToPNG();
        StartServer(s =>
        {
            s.AddNews("Opening", "Welcome!IMAGE=" + web.Root + "/news/a.png/!See you", DateTime.Now.AddDays(2));
            s.AddNews("Sale", "Two days only", DateTime.Now.AddDays(1));
        });
        UI_Notice notices = OpenNotices();
        Assert.True(RunUntil(() => Listed(notices).Length == 2));
        Assert.Equal(new[] { "Sale", "Opening" }, Listed(notices).Select(a => a.article.title));

        Click(Listed(notices)[1]);
        Assert.Equal("Opening", notices.title.text);
        Assert.True(Listed(notices)[1].transform.Find("highlight").gameObject.activeSelf);
        Assert.False(Listed(notices)[0].transform.Find("highlight").gameObject.activeSelf);
        Transform body = notices.descriptionHolder;
        Assert.Equal(3, body.childCount);
        Assert.Equal("See you\n\n", body.GetChild(2).GetComponent<TMPro.TMP_Text>().text);
        Image picture = body.GetChild(1).GetComponent<Image>();
        Assert.True(RunUntil(() => picture.sprite != null));
        Assert.Equal(new Vector2(400, 200), picture.rectTransform.sizeDelta);
        Assert.Contains("1", Scene.Library.UI_PlayerSave.readArticles);
        Assert.Contains("Opening", File.ReadAllText(Application.persistentDataPath + "/news.json"));
    }

    [Fact]
    public void AnExpiredArticleIsDropped()
    {
        SceneWiring.Build<System_Scriptable_Data_Library>("Data Library");
        News_System.GetArticles();
        string Row(string uuid, string title, DateTime expiry) => string.Join("&", uuid, title, "", "text", Uri.EscapeDataString(expiry.ToString("O")), "") + "\n";
        News_System.LoadArticles(Row("1", "Gone", DateTime.Now.AddMinutes(-1)) + Row("2", "Current", DateTime.Now.AddDays(1)));
        Assert.Equal(new[] { "Current" }, News_System.GetArticles().Select(a => a.title));
        Assert.DoesNotContain("Gone", File.ReadAllText(Application.persistentDataPath + "/news.json"));
    }

    [Fact]
    public void AStoredArticleIsKeptWhenTheServerHasNothingNew()
    {
        StartServer(s => s.AddNews("Opening", "Welcome", DateTime.Now.AddDays(2)));
        UI_Notice notices = OpenNotices();
        Assert.True(RunUntil(() => loads == 1));
        // A new run: nothing held, the article only in the news file; asked for straight away.
        Set(typeof(News_System), "articles", null);
        news.SendGetNewsRequest();
        Assert.True(RunUntil(() => loads == 2));
        News_Article kept = News_System.GetArticles().Single();
        Assert.Equal("Opening", kept.title);
        Assert.True(kept.isNew);  // read from the file, not sent again (a resent article is no longer new)
        Assert.Equal(2, Server.Received.Count(p => p.Type == PacketKind.GetNews));
    }
}
