/*
 * Tallies gameplay statistics into fixed slots of shared lists. statsPlay slots 0 to 5 count
 * energy, spells, side changes, passed and failed trials, and hand cards. HeroUse finds the hero's
 * position in heroIdList and increments the same index in heroUsed. Win stores opposite flags.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatsRecorder : MonoBehaviour
{
    public IntList_Reference statsPlay;
    public BoolList_Reference statsWin;
    public IntList_Reference heroUsed;
    public IntList_Reference heroIdList;
    // Start is called before the first frame update
    public void Start()
    {

    }

    public void EnergyCollect() { statsPlay.value[0] += 1; }
    public void SpellUse() { statsPlay.value[1] += 1; }
    public void SideChange() { statsPlay.value[2] += 1; }
    public void TrialPass(bool win) { if (win) statsPlay.value[3] += 1; else statsPlay.value[4] += 1; }
    public void HandCardCollect() { statsPlay.value[5] += 1; }
    public void HeroUse(int heroID) { heroUsed.value[heroIdList.value.IndexOf(heroID)] += 1; }
    public void Win(bool makariWin) { statsWin.value[0] = makariWin; statsWin.value[1] = !makariWin; }
}
