using System;
using System.IO;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MenuParts;

// The menu's notice board: the server's articles listed, read, kept in the news file.
public class NewsTests : MenuTest
{
    WebStandIn web;

    public NewsTests()
    {
        // News_System is static: each test starts as a new run, with no articles held, its news file in this test's folder.
        Set(typeof(News_System), "NEWS_FILE_PATH", Application.persistentDataPath + "/news.json");
        Set(typeof(News_System), "articles", null);
    }

    public override void Dispose() { web?.Dispose(); base.Dispose(); }

    UI_Notice_Article[] Listed() => Menu.NoticeBoard.noticeListParent.GetComponentsInChildren<UI_Notice_Article>();

    [Fact]
    public void NewsAreFetchedListedAndReadWithTheirImages()
    {
        web = new WebStandIn(Address);
        web.Files["/news/a.png"] = new Texture2D(800, 400).EncodeToPNG();
        OpenMenu(s =>
        {
            s.AddNews("Opening", "Welcome!IMAGE=" + web.Root + "/news/a.png/!See you", DateTime.Now.AddDays(2));
            s.AddNews("Sale", "Two days only", DateTime.Now.AddDays(1));
        });
        UI_Notice notices = Menu.NoticeBoard;
        Assert.True(RunUntil(() => Listed().Length == 2));
        Assert.Equal(new[] { "Sale", "Opening" }, Listed().Select(a => a.article.title));
        Assert.Contains(", 2 news articles,", Menu.State());  // what the start prints

        Click(Listed()[1]);
        Assert.Equal("Opening", notices.title.text);
        Assert.True(Listed()[1].transform.Find("highlight").gameObject.activeSelf);
        Assert.False(Listed()[0].transform.Find("highlight").gameObject.activeSelf);
        Transform body = notices.descriptionHolder;
        Assert.Equal(3, body.childCount);
        Assert.Equal("See you\n\n", body.GetChild(2).GetComponent<TMPro.TMP_Text>().text);
        Image picture = body.GetChild(1).GetComponent<Image>();
        Assert.True(RunUntil(() => picture.sprite != null));
        Assert.Equal(new Vector2(400, 200), picture.rectTransform.sizeDelta);
        Assert.Contains("1", Save.readArticles);
        Assert.Contains("Opening", File.ReadAllText(Application.persistentDataPath + "/news.json"));
    }

    [Fact]
    public void AStoredArticleIsKeptWhenTheServerHasNothingNewAndAnExpiredOneGoes()
    {
        // An earlier run's news file: the server's article, and a local one that has since expired.
        OpenMenu(s =>
        {
            NewsArticle opening = s.AddNews("Opening", "Welcome", DateTime.Now.AddDays(2));
            var stored = new News_Storage();
            stored.articles = new System.Collections.Generic.List<News_Article>
            {
                new News_Article("1", "Opening", "", "Welcome", opening.Expiry, DateTime.Now, "", true, true),
                new News_Article("7", "Gone", "", "Old", DateTime.Now.AddMinutes(-1), DateTime.Now, "", true, false),
            };
            File.WriteAllText(Application.persistentDataPath + "/news.json", JsonUtility.ToJson(stored));
        });
        Assert.True(RunUntil(() => Server.Received.Any(p => p.Type == PacketKind.GetNews) && Listed().Length == 1 && Listed()[0].article.title == "Opening"));
        Engine.RunFor(1);
        News_Article kept = Listed().Single().article;
        Assert.True(kept.isNew);  // read from the file, not sent again (a resent article is no longer new)
        Assert.DoesNotContain("Gone", File.ReadAllText(Application.persistentDataPath + "/news.json"));
    }
}
