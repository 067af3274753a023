/*
 * Animates one dash marker: Show_Star fades and pops a star in while tinting the dash from white
 * to a hex gold, and Hide_Star reverses both. The two share startCol and endCol, which SetDashCol
 * lerps between as a 0-to-1 value tween runs on this GameObject. Blink separately loops
 * animHelper's alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_Trial_Takeover_Bar_Dash : MonoBehaviour
{
    [SerializeField] private Image dashImg;
    [SerializeField] private CanvasGroup starCanvas;
    [SerializeField] private RectTransform starTransform;
    [SerializeField] private CanvasGroup animHelper;
    private bool isHiding;

    public bool isShown;

    private Color startCol;
    private Color endCol;

    private LTDescr blink;

    public void Show_Star()
    {
        if (isShown)
            return;

        // A show requested during the 0.3 s hide window retries every 0.05 s until the hide's
        // delayed call clears isHiding. A further Hide_Star cancels that pending retry, because it
        // cancels every tween on this GameObject.
        if (isHiding)
        {
            LeanTween.delayedCall(gameObject, 0.05f, () => 
            { 
                Show_Star();
            });

            return;
        }

        LeanTween.cancel(gameObject);

        LeanTween.alphaCanvas(starCanvas, 1, 0.3f).setEaseOutExpo();
        starTransform.localScale = new Vector3(1.2f, 1.2f, 1f);
        LeanTween.scale(starTransform, Vector3.one, 0.5f).setEaseOutExpo();
        isShown = true;

        startCol = Color.white;
        ColorUtility.TryParseHtmlString("#E9C668", out endCol);

        LeanTween.value(gameObject, SetDashCol, 0f, 1f, 0.5f).setEaseOutExpo();
    }

    public void Hide_Star()
    {
        isShown = false;
        isHiding = true;

        LeanTween.cancel(gameObject);

        LeanTween.alphaCanvas(starCanvas, 0, 0.3f).setEaseOutExpo();
        LeanTween.scale(starTransform, Vector3.one, 0.5f).setEaseOutExpo();
        LeanTween.delayedCall(gameObject, 0.3f, () =>
        {
            isHiding = false;
        });

        // Starting from the current colour lets an interrupted show fade back to white from
        // wherever it stopped.
        startCol = dashImg.color;
        endCol = Color.white;

        LeanTween.value(gameObject, SetDashCol, 0f, 1f, 0.5f).setEaseOutExpo();
    }

    public void Blink(bool start)
    {
        // The null check keeps a second start from restarting the loop, and stopping clears it so
        // a later start can run again.
        if (start && blink == null)
        {
            LeanTween.cancel(animHelper.gameObject);
            blink = LeanTween.alphaCanvas(animHelper, 0f, 1f).setEaseOutQuad().setLoopPingPong();
        }
        else if (!start)
        {
            if (blink != null)
                blink = null;

            LeanTween.cancel(animHelper.gameObject);
            LeanTween.alphaCanvas(animHelper, 1f, 0.2f).setEaseOutQuad();
        }
    }
    
    private void SetDashCol(float value)
    {
        dashImg.color = Color.Lerp(startCol, endCol, value);
    }
}
