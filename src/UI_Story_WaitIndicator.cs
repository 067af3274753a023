/*
 * Animates a particle wait marker in two modes: a spinning one started by StartParticle and a
 * bobbing one started by StartNextLineParticle. Both fade the icon materials in over 0.25 seconds
 * and then the trail over 0.5 seconds. Stop plays the fades in reverse and halts the particles
 * after 0.75 seconds. While that stop sequence runs, the stopping flag makes either start call
 * retry every 0.1 seconds until it clears.
 */
using UnityEngine;

public class UI_Story_WaitIndicator : MonoBehaviour
{
    public GameObject particle;
    /// <summary>
    /// Stays true from the start of Stop until its 0.75 second completion callback runs.
    /// </summary>
    private bool stopping;

    public void StartParticle()
    {
        if (stopping)
        {
            LeanTween.delayedCall(this.gameObject, .1f, StartParticle);
            return;
        }

        Material iConMat = particle.GetComponent<ParticleSystemRenderer>().material;
        Color ia1 = iConMat.color;
        Color ia2 = iConMat.color;
        // The fade-in always starts from zero alpha. StartNextLineParticle instead starts from
        // whatever alpha the materials have now.
        ia1.a = 0;
        ia2.a = 1;

        Material trailMat = particle.transform.GetChild(0).GetComponent<ParticleSystemRenderer>().trailMaterial;
        Color ta1 = trailMat.color;
        Color ta2 = trailMat.color;
        ta1.a = 0;
        ta2.a = 1;

        Material iConMat1 = particle.transform.GetChild(1).GetComponent<ParticleSystemRenderer>().material;

        LeanTween.value(this.gameObject, 0, 1, .25f).setOnUpdate((float val) =>
        {
            iConMat.color = Color.Lerp(ia1, ia2, val);
            iConMat1.color = Color.Lerp(ia1, ia2, val);
            particle.GetComponent<ParticleSystemRenderer>().material = iConMat;
            particle.transform.GetChild(1).GetComponent<ParticleSystemRenderer>().material = iConMat1;
        }).setEaseOutExpo();

        // The trail fade is scheduled on this object, so the cancel on particle just below does
        // not remove it.
        LeanTween.delayedCall(this.gameObject, .25f, () =>
        {
            LeanTween.value(particle, 0, 1, .5f).setOnUpdate((float val) =>
            {
                trailMat.color = Color.Lerp(ta1, ta2, val);
                particle.transform.GetChild(0).GetComponent<ParticleSystemRenderer>().trailMaterial = trailMat;
            }).setEaseOutExpo();
        });

        // Clears leftover tweens on the particle, such as the bobbing move from
        // StartNextLineParticle, before the spin starts.
        LeanTween.cancel(particle);

        // Rotates the whole indicator once every 3 seconds and repeats until Stop cancels the
        // tweens on this object.
        LeanTween.rotateAround(this.gameObject.GetComponent<RectTransform>(), Vector3.forward, 360f, 3f).setLoopClamp();

        particle.GetComponent<ParticleSystem>().Play();
    }

    public void StartNextLineParticle()
    {
        if (stopping)
        {
            LeanTween.delayedCall(this.gameObject, .1f, StartNextLineParticle);
            return;
        }

        LeanTween.cancel(particle);
        // The particle is put back at its origin so the bob always starts from the same place.
        particle.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

        Material iConMat = particle.GetComponent<ParticleSystemRenderer>().material;
        Color ia1 = iConMat.color;
        Color ia2 = iConMat.color;
        ia2.a = 1;

        Material trailMat = particle.transform.GetChild(0).GetComponent<ParticleSystemRenderer>().trailMaterial;
        Color ta1 = trailMat.color;
        Color ta2 = trailMat.color;
        ta2.a = 1;

        Material iConMat1 = particle.transform.GetChild(1).GetComponent<ParticleSystemRenderer>().material;

        LeanTween.value(this.gameObject, 0, 1, .25f).setOnUpdate((float val) =>
        {
            iConMat.color = Color.Lerp(ia1, ia2, val);
            iConMat1.color = Color.Lerp(ia1, ia2, val);
            particle.GetComponent<ParticleSystemRenderer>().material = iConMat;
            particle.transform.GetChild(1).GetComponent<ParticleSystemRenderer>().material = iConMat1;
        }).setEaseOutExpo();

        LeanTween.delayedCall(this.gameObject, .25f, () =>
        {
            LeanTween.value(particle, 0, 1, .5f).setOnUpdate((float val) =>
            {
                trailMat.color = Color.Lerp(ta1, ta2, val);
                particle.transform.GetChild(0).GetComponent<ParticleSystemRenderer>().trailMaterial = trailMat;
            }).setEaseOutExpo();
        });

        // Moves the particle to -40 on Y over 1 second and back, repeating until Stop cancels it.
        LeanTween.moveY(particle.GetComponent<RectTransform>(), -40f, 1f).setEaseInOutQuad().setLoopPingPong();

        particle.GetComponent<ParticleSystem>().Play();
    }

    public void Stop()
    {
        stopping = true;

        Material iConMat = particle.GetComponent<ParticleSystemRenderer>().material;
        Color ia1 = iConMat.color;
        Color ia2 = iConMat.color;
        ia2.a = 0;

        Material trailMat = particle.transform.GetChild(0).GetComponent<ParticleSystemRenderer>().trailMaterial;
        Color ta1 = trailMat.color;
        Color ta2 = trailMat.color;
        ta2.a = 0;

        Material iConMat1 = particle.transform.GetChild(1).GetComponent<ParticleSystemRenderer>().material;

        // Cancels the spin and any pending start fades on this object before the reverse fades are
        // scheduled on it.
        LeanTween.cancel(this.gameObject);
        LeanTween.value(this.gameObject, 0, 1, .25f).setOnUpdate((float val) =>
        {
            trailMat.color = Color.Lerp(ta1, ta2, val);
            particle.transform.GetChild(0).GetComponent<ParticleSystemRenderer>().trailMaterial = trailMat;
        }).setEaseOutExpo();

        // The icon fade-out starts after the 0.25 second trail fade. At 0.75 seconds both fades
        // are done, so the completion callback can clear the flag and stop the particle system.
        LeanTween.delayedCall(this.gameObject, .25f, () =>
        {
            LeanTween.value(particle, 0, 1, .5f).setOnUpdate((float val) =>
            {
                iConMat.color = Color.Lerp(ia1, ia2, val);
                iConMat1.color = Color.Lerp(ia1, ia2, val);
                particle.GetComponent<ParticleSystemRenderer>().material = iConMat;
                particle.transform.GetChild(1).GetComponent<ParticleSystemRenderer>().material = iConMat1;
            }).setEaseOutExpo();
        });

        LeanTween.delayedCall(this.gameObject, 0.75f, () => {
            stopping = false;

            LeanTween.cancel(particle);

            particle.GetComponent<ParticleSystem>().Stop();
        });
    }
}
