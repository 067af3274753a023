/*
 * Each frame, places the shared spell panel beside its target card. A card whose anchored x is
 * below -870 gets the panel 330 units to its right, other cards get it 170 units to their left,
 * and yOffset is always added.
 */
using System.Security.Policy;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

public class UI_Trial_Hand_SpellInfo : MonoBehaviour
{
    public RectTransform target;
    [SerializeField] float yOffset;
    private void Update()
	{
        if (target != null)
        {
			RectTransform rectTransform = GetComponent<RectTransform>();

            Vector2 targetPos = target.anchoredPosition;

            if (targetPos.x < -870) 
            {
                targetPos.x += 330;
            }
            else
            {
                targetPos.x += -170;
            }
            targetPos.y += yOffset;

			rectTransform.anchoredPosition = targetPos;
		}
	}

	/// <summary>
	/// Builds a Rect of the lossy-scaled size centred on the transform's position.
	/// </summary>
	public static Rect RectTransformToScreenSpace(RectTransform transform)
	{
		Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
		return new Rect((Vector2)transform.position - (size * 0.5f), size);
	}
}
