/*
 * Shows and pulses a notification icon based on the saved game pass state. It checks again
 * whenever the accountBound or refreshStore events fire, and once when enabled. Check decides
 * whether to start the Pulse coroutine or call Stop. The run flag is shared between them, so Stop
 * ends a running loop even if the stored coroutine handle has since been replaced.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GP_Indicator : MonoBehaviour
{
    public GameObject Indicator_Icon;

    Coroutine pulsing;

    bool run;

    void OnEnable()
    {
        EventManager.StartListening("accountBound", Check);
        EventManager.StartListening("refreshStore", Check);
        Check();
    }

    void Check()
    {
        PlayerSaveObj UI_PlayerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
        // While the state is still notSet, Check schedules itself again every 0.2 seconds instead
        // of deciding.
        if (UI_PlayerSave.gpState == PlayerSaveObj.GamePass.notSet) {
            Debug.LogWarning("Game pass state has not been set, checking later.");
            LeanTween.delayedCall(0.2f, Check);
            return;
        }
        else if (UI_PlayerSave.gpState == PlayerSaveObj.GamePass.active) {
            pulsing = StartCoroutine(Pulse());
            return;
        }
        else if (UI_PlayerSave.gpState == PlayerSaveObj.GamePass.bound) {
            // A bound pass keeps pulsing while either EX1 or EX2 is still locked; only when both
            // are unlocked does it fall through to Stop.
            if (!UI_PlayerSave.CheckUnlock("EX1") || !UI_PlayerSave.CheckUnlock("EX2")) {
                pulsing = StartCoroutine(Pulse());
                return;
            }
        }
        Stop();
    }

    

    void OnDisable()
    {
        if (pulsing != null) { Stop(); }
        EventManager.StopListening("accountBound", Check);
        EventManager.StopListening("refreshStore", Check);
    }

    void Stop()
    {
        if (pulsing != null) { StopCoroutine(pulsing); }
        run = false;
        Indicator_Icon.SetActive(false);
    }

    IEnumerator Pulse()
    {
        // The run guard stops a second Pulse from starting another loop when Check fires again;
        // that extra coroutine ends at once.
        if (!run) {
            Indicator_Icon.SetActive(true);
            run = true;
            while (run) {
                // Each cycle grows the icon's first child to 1.3 and fades it to 0 over 1.5
                // seconds, waits 1.6 seconds so both tweens finish, then snaps it back to scale 1
                // and alpha 1. That first child must carry a RectTransform and a CanvasGroup.
                LeanTween.scale(Indicator_Icon.transform.GetChild(0).GetComponent<RectTransform>(), new Vector3(1.3f, 1.3f, 1), 1.5f).setEaseOutExpo();
                LeanTween.alphaCanvas(Indicator_Icon.transform.GetChild(0).GetComponent<CanvasGroup>(), 0, 1.5f).setEaseOutExpo();
                yield return new WaitForSeconds(1.6f);
                Indicator_Icon.transform.GetChild(0).GetComponent<RectTransform>().localScale = Vector3.one;
                Indicator_Icon.transform.GetChild(0).GetComponent<CanvasGroup>().alpha = 1;
            }
        }
    }
}
