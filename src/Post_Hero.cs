/*
 * Runs the queued post heroes one at a time. startPostHero sets activeHero to -1 and stops all
 * timers, then nextHero moves the index forward and calls activateSpecificHero. A hero that is not
 * on the mat is skipped. Otherwise heroCallback is set to call nextHero when that hero finishes,
 * and the hero is started through HeroProcessing. Once the index passes the end of postHeros,
 * postHeroDone fires.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Post_Hero : MonoBehaviour
{
    public List<int> postHeros = new List<int>();
    public UnityEvent postHeroDone;
    int activeHero;
    public bool postHeroWait;
    public EventInstance heroCallback;
    public static Post_Hero me;

    public void Start()
    {
        me = this;
    }
    public void startPostHero()
    {
        //waiter variable
        activeHero = -1;

        Debug.Log("starting post hero");

        Trial_Timer_System.me.Stop_All_Timers(true);
        nextHero();
    }
    public void AddPostHero(int id)
    {
        if (!postHeros.Contains(id))
        {
            // A repeated id is ignored, so each hero runs at most once per stage.
            postHeros.Add(id);
        }
    }

    public void RemovePostHero(int id)
    {
        if (postHeros.Contains(id))
        {
            postHeros.Remove(id);
        }
    }

    public void activateSpecificHero (int heroID)
    {
        if (Hero_Stage.me.getMatHero(heroID) == null)
        {
            Debug.Log("Post Hero not summoned. Skipping.");
            nextHero();
            return;
        }

        heroCallback.value.RemoveAllListeners();
        heroCallback.value.AddListener( () => {
            Debug.Log("Post Hero done, next hero: "+(activeHero + 1));
            Trial_Timer_System.me.Stop_All_Timers(true);
            nextHero();
        });
        HeroProcessing.me.startHero(heroID);
    }
    public void nextHero()
    {
        activeHero++;
        if (activeHero < postHeros.Count)
        {
            activateSpecificHero(postHeros[activeHero]);
        }
        else
        {
            Debug.Log("Ending post-hero stage.");
            postHeroDone.Invoke();
        }
    }
}
