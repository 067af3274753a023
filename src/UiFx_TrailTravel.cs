/*
 * Moves a trail particle effect from startTr to endTr, with optional bursts at each end. PlayTrail
 * restarts the DoPlayTrail coroutine. The coroutine waits 0.2 s and plays the start burst, then
 * moves the trail each frame along a line bent sideways by a curve, and plays the end burst on
 * arrival. IsTrailTraveling is true while the coroutine handle is held. A trail started while the
 * trial summon menu is visible destroys its object if that menu closes mid-flight.
 */
using System.Collections;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class UiFx_TrailTravel : MonoBehaviour
{
    [Header("[runtime] right click this component and press (PlayTrail) to test.")]
    [Header("Call PlayTrail() to execute. Use bool 'IsTrailTraveling' to check if the trail is running ")]
    public Transform  startTr;

    public Transform endTr;

    [Space]
    public ParticleSystem startParticle;

    public ParticleSystem trailParticle;
    public ParticleSystem endParticle;

    [Space]
    public float                   speed             = 3;
    public AnimationCurve          speedLerp         = AnimationCurve.Linear(0, 0, 1, 1);
    public float                   offsetRightPow    = 1;
    public AnimationCurve          OffsetRightLerp   = AnimationCurve.Linear(0, 0, 1, 0);
    Coroutine                      DoPlayTrail_C;

    /// <summary>
    /// For check if trail is still traveling
    /// </summary>
    public bool IsTrailTraveling => DoPlayTrail_C != null;

    [ContextMenu("PlayTrail")]
    public void PlayTrail() {
        if (startTr == null || endTr == null)
        {
            Debug.LogWarning("Needs startTr or endTr transforms", transform);
            return;
        }

        // Stops a running trail so a new call restarts from the beginning rather than running two
        // at once.
        if (DoPlayTrail_C != null) {
            StopCoroutine(DoPlayTrail_C);
        }

        DoPlayTrail_C = StartCoroutine(DoPlayTrail());
    }

    IEnumerator DoPlayTrail() {

        bool isSummon = false;

        // The summon state is sampled once, before the delay. Only trails started while the summon
        // menu is visible check for it closing.
        if (UI_Trial_Manager.me != null && UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Summon) != null && UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Summon).GetComponent<UI_Trial_Summon>().menuVisible) {
            isSummon = true;
        }

        yield return new WaitForSeconds(0.2f);

        OnTrailStart();

        // The sideways direction is perpendicular to both the travel line and startTr's forward,
        // and it is fixed when travel starts. The start and end positions are read again every
        // frame.
        Vector3 dirTarget = (  ( startTr.position - endTr.position ).normalized );
        Vector3 rightDir  = Vector3.Cross( dirTarget, startTr.forward );

        // Resets the trail material's alpha to 1. This requires trailParticle to have a first
        // child with a ParticleSystemRenderer.
        Material _trialMeterial = trailParticle.transform.GetChild(0).GetComponent<ParticleSystemRenderer>().trailMaterial;
        Color _color = _trialMeterial.color;
        _color.a = 1;
        _trialMeterial.color = _color;

        trailParticle.Play();

        // Starts one step below zero so the first increment lands near 0 and the first frame sits
        // at the start point; with speed 3 at 0.016 s per frame, it starts at -0.048. Because the
        // loop runs while progress is at most 1, the last frame can evaluate the curves slightly
        // past 1.
        float percTravel = -(Time.unscaledDeltaTime * speed);
        while (percTravel <= 1)
        {
            percTravel += Time.unscaledDeltaTime * speed;
            Vector3 anchor = Vector3.Lerp( startTr.transform.position, endTr.transform.position, speedLerp.Evaluate( percTravel));
            Vector3 offsetRight = Vector3.Lerp( Vector3.zero, rightDir*offsetRightPow, OffsetRightLerp.Evaluate(percTravel));

            trailParticle.transform.position = anchor + offsetRight;

            //Despawn if gameobject is still attached while not in the right scene
            if (UI_Trial_Manager.me != null && isSummon && (UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Summon) == null || !UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Summon).GetComponent<UI_Trial_Summon>().menuVisible)) {
                // Unity defers Destroy to the end of the frame, so after the break the stop, the
                // end burst and the handle reset below still run.
                Destroy(this.gameObject);
                break;
            }
            
            yield return null;
        }
        trailParticle.Stop();

        OnTrailEnd();

        DoPlayTrail_C = null;
    }

    void OnTrailStart() {
        // Clears leftover particles from a previous run before the start burst plays.
        if (trailParticle != null) trailParticle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        if (startParticle != null) {
            startParticle.transform.position = startTr.position;
            startParticle.Play();
        }
    }

    void OnTrailEnd() {
        if (endParticle != null)
        {
            endParticle.transform.position = endTr.position;
            endParticle.Play();
        }
    }
}
