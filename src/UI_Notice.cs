/*
 * Shows the news article list and the chosen article's full notice. Start fills the list from
 * News_System and rebuilds it whenever NewsArticlesLoaded fires. Each entry's action calls
 * ChangeNotice, which lays out the description, fades in the header photo, marks the article read
 * and highlights its entry. Descriptions are split into text and image blocks, and each image is
 * downloaded in a coroutine and sized to the description width.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;

public class UI_Notice : MonoBehaviour
{
    // World News Text Prefabs
    public TextMeshProUGUI description, title, period, pageTitle, commmunityTitle;
    public Transform noticeListParent;
    public Image image;
    public RectTransform descriptionHolder;
    [SerializeField] TextMeshProUGUI descriptionPrefab;
    [SerializeField] Image imagePrefab;

    // Images
    List<Image> images;

    // Load image as wel as possible
    IEnumerator LoadImage(string url, Image image)
    {
        using (UnityWebRequest webRequest = UnityWebRequestTexture.GetTexture(url))
        {
            yield return webRequest.SendWebRequest();

            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError(webRequest.error);
            }
            else if (image != null)
            {
                // The LayoutElement is turned off so the size set from the texture below is used
                // instead of its layout values.
                LayoutElement layoutGroup;
                image.TryGetComponent<LayoutElement>(out layoutGroup);
                if (layoutGroup != null)
                    layoutGroup.enabled = false;
                image.color = Color.white;

                Texture2D content = DownloadHandlerTexture.GetContent(webRequest);
                image.sprite = Sprite.Create(content, new Rect(0, 0, content.width, content.height), new Vector2(0.5f, 0.5f), 100.0f);
                image.rectTransform.sizeDelta = ResizeImage(content, descriptionHolder.rect);                            // Update based of dimensions of box
            }
        }
    }
    /// <summary>
    /// Width is capped at the container width and height follows the texture's aspect ratio, with
    /// no upscaling: 800x400 in a 500-wide box gives 500x250, while 300x600 stays 300x600.
    /// </summary>
    public static Vector2 ResizeImage(Texture2D texture, Rect container)
    {
        float aspectRatio = texture.height / (float)texture.width;
        float finalWidth = texture.width < container.width ? texture.width : container.width; ;
        float finalHeight = aspectRatio * finalWidth;

        return new Vector2(finalWidth, finalHeight);
    }

    private void SetupDescription(string description)
    {
        foreach (Transform t in descriptionHolder)
        {
            Destroy(t.gameObject);
        }
        // Chunks are separated by "!IMAGE=" and empty ones are dropped; within a chunk, text
        // before "/!" is an image address and the rest is text, so "Hi!IMAGE=a.png/!More" gives a
        // text block "Hi", then image a.png followed by the text "More".
        string[] pieces = description.Split(new string[] { "!IMAGE=" }, System.StringSplitOptions.RemoveEmptyEntries);
        foreach (string val in pieces)
        {
            // Only a "/!" after the first character counts, in any chunk including the first;
            // otherwise the whole chunk is shown as text.
            int locationSplitter = val.IndexOf("/!");
            string newText = locationSplitter > 0 ? val.Substring(locationSplitter + 2) : val;
            if (locationSplitter > 0)
            {
                Image newImage = Instantiate(imagePrefab, descriptionHolder); ;
                string urlImage = val.Substring(0, locationSplitter);
                StartCoroutine(LoadImage(urlImage, newImage));
            }
            Instantiate(descriptionPrefab, descriptionHolder).text = newText;
        }
    }
    void Start()
    {
        InitText();
        // The list is built from the held articles now and again each time the server's news is merged in.
        EventManager.StartListening("NewsArticlesLoaded", ListArticles);
        ListArticles();
    }
    void OnDestroy()
    {
        // Unsubscribing stops the event from calling into a destroyed panel.
        EventManager.StopListening("NewsArticlesLoaded", ListArticles);
    }
    void ListArticles()
    {
        // Old entries are destroyed first so each rebuild does not duplicate the list.
        foreach (Transform t in noticeListParent)
            Destroy(t.gameObject);
        AddNoticeList(News_System.GetArticles());
    }
    void InitText()
    {
        this.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "NOTICES_TITLE", pageTitle, false);
        this.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "NOTICES_COMMUNITIY", commmunityTitle, false);
    }

    // Change Text
    public void ChangeNotice(News_Article news)
    {
        SetupDescription("\n" + news.description + "\n\n");
        title.text = news.title;
        period.text = news.displayPeriod;
        image.sprite = Resource_Master.GetNewsPhoto(news);
        LeanTween.value(image.gameObject, 0.0f, 1.0f, 0.1f).setOnUpdate((val) =>
        {
            image.color = Color.Lerp(Color.black, Color.white, val);
        }).setEaseOutExpo();
        System_Scriptable_Data_Library.instance.UI_PlayerSave.SetArticleRead(news.uuid);
        ResetNoticeHighlights(news);
    }

    public void ResetNoticeHighlights(News_Article highlightedArticle)
    {
        foreach (UI_Notice_Article noticeButton in noticeListParent.GetComponentsInChildren<UI_Notice_Article>())
        {
            // Entries are matched by reference to the article object.
            noticeButton.SetHighlight(noticeButton.article == highlightedArticle ? true : false);           // Cast enabled to active
        }
    }
    // List items
    public void AddNoticeList(List<News_Article> articles)
    {
        foreach (News_Article article in articles)
        {
            // Each lambda captures its own foreach variable, so every entry opens its own article.
            Instantiate(Resource_Master.Get_Core_Object("UI_Notice_Article").GetComponent<UI_Notice_Article>(), noticeListParent).Init(article, () => { ChangeNotice(article); });
        }
    }
}
