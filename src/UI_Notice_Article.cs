using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

// One article's button in the notice list: shows its title and period and opens it when clicked.
public class UI_Notice_Article : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI title, period;
    [SerializeField] GameObject highlight;
    public News_Article article;

    public void Init(News_Article article, UnityAction callback)
    {
        this.article = article;
        title.text = article.title;
        period.text = article.displayPeriod;
        GetComponent<Button>().onClick.AddListener(callback);
        SetHighlight(false);
    }

    public void SetHighlight(bool on)
    {
        highlight.SetActive(on);
    }
}
