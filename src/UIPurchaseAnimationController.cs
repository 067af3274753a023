/*
 * Plays an unlock animation for purchased heroes and then hands off to the artwork viewer.
 * Initalise splits each key into a hero name and a trailing variation, matches the name against
 * every MainMenuHeroScoll.Heroes value, and builds parallel hero and variation lists. With at
 * least one match, it plays the unlock music and fades the panel and heading in. About 4 s after
 * Initalise it fades the cover, and about 4.5 s after it opens the viewer and destroys itself.
 * With no match, it logs an error and destroys itself.
 */
using System.Collections.Generic;
using TMPro;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using System.Globalization;
public class UIPurchaseAnimationController : MonoBehaviour {

    // Public
    public CanvasGroup fadeOut;
    public GameObject newHeroText;

    private void Awake() {
        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "PURCHASE_ANIM_TEXT", newHeroText.GetComponent<TextMeshProUGUI>());
    }

    // Start is called before the first frame update
    void Start() {

    }

    public void Initalise(string[] heroKeys) {
        // Get Hero data for each hero
        Array types = Enum.GetValues(typeof(MainMenuHeroScoll.Heroes));
        List<MainMenuHeroScoll.Heroes> heroes = new List<MainMenuHeroScoll.Heroes>();
        List<int> variations = new List<int>();

        for (int i = 0; i < heroKeys.Length; i++) {

            string[] split = heroKeys[i].Split('_');


            // Keys starting with SKIN, PIC, COIN or EMOTE are skipped.
            if (split[0] != "SKIN" && split[0] != "PIC" && split[0] != "COIN" && split[0] != "EMOTE") {

                string name = "";
                // The name is every part except the last, rejoined with '_'. For example, "A_B_2"
                // gives name "A_B" and variation 2.
                for (int n = 0; n < split.Length - 1; n++) {
                    if (name.Length > 0)
                        name += "_" + split[n];
                    else
                        name += split[n];
                }
                
                foreach (MainMenuHeroScoll.Heroes hero in types) {


                    // With variation fake heroes must have a varitaion of not 0
                    if (name == Resource_Master.Get_Hero_Name(hero)) {

                        // Is deity?
                        int val = int.Parse(split[split.Length-1], new CultureInfo("en-US"));
                        // Heroes whose enum value is above 5 are added only with a nonzero
                        // variation. Other heroes are added with any variation, including 0.
                        if (((int)hero) > 5) {
                            if(val != 0) {
                                heroes.Add(hero);
                                variations.Add(val);
                            }
                        }
                        else {
                            // heroes and variations are always added together, so their indexes
                            // stay aligned for the viewer.
                            heroes.Add(hero);

                            // Get variation
                            variations.Add(int.Parse(split[split.Length - 1], new CultureInfo("en-US")));
                        }


                    }
                }
            }
        }

        if(heroes.Count > 0) {

            AudioControlSystem.PlayMusic("event:/Music/m22 HeroUnlock", 1f);
            AudioControlSystem.SetMusicParameter("Ending", 0f);


            GetComponent<CanvasGroup>().alpha = 0f;
            LeanTween.alphaCanvas(GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();

            newHeroText.SetActive(true);
            LeanTween.cancel(newHeroText);
            newHeroText.GetComponent<CanvasGroup>().alpha = 0;
            newHeroText.GetComponent<RectTransform>().localScale = new Vector3(1.5f, 1.5f, 1.5f);

            // The inner delays count from this callback, so they fire 4 s and 4.5 s after
            // Initalise, and are attached to this object.
            LeanTween.delayedCall(0.5f, () => {
                LeanTween.alphaCanvas(newHeroText.GetComponent<CanvasGroup>(), 1, 1f).setEaseOutExpo();
                LeanTween.scale(newHeroText, Vector3.one, 1f).setEaseOutExpo();
                // Animates the heading's character spacing from -5 to 20 over 7 s through
                // SetLineSpacing.
                LeanTween.value(newHeroText, SetLineSpacing, -5.0f, 20.0f, 7f).setEaseOutExpo();
                LeanTween.delayedCall(gameObject, 3.5f, () => {
                    LeanTween.alphaCanvas(fadeOut, 1.0f, 0.4f).setEaseOutExpo();
                });

                LeanTween.delayedCall(gameObject, 4.0f, () => {
                    OpenArtworkViewer(heroes.ToArray(), variations.ToArray());
                });
            });
        }
        else {
            Debug.LogError("Unable to load any heroes from the keys passed to the hero purchase animation");
            Destroy(gameObject);
        }
    }

    private async void OpenArtworkViewer(MainMenuHeroScoll.Heroes[] heroes, int[] variations) {
        // Awaiting loads the prefab without blocking. This object stays alive until the viewer has
        // been created.
        GameObject viewerPrefab = await Resource_Master.Get_GameObject("UI_Artwork_Viewer");
        GameObject viewer = Instantiate(viewerPrefab);
        viewer.GetComponent<UI_Deck_Artwork_View>().show_store_heroes(heroes, variations);
        
        Destroy(gameObject);

    }

    private void SetLineSpacing(float input) {
        newHeroText.GetComponent<TextMeshProUGUI>().characterSpacing = input;
    }
}
