/*
 * Shows an article's title and display period and, once InitItem has run, hands that article to
 * the given callback on each click of the attached Button.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;

public class UI_Notice_ListItem : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI title, period;
    News_Article article;
    UnityAction<News_Article> callback;
    public void InitItem(News_Article article, UnityAction<News_Article> callback)
    {
        title.text = article.title;
        period.text = article.displayPeriod;
        this.article = article;
        this.callback = callback;
        this.GetComponent<Button>().onClick.AddListener(Click);
    }

    public void Click()
    {
        callback(article);
    }

    
}
