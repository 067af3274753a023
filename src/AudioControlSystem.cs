/*
 * Keeps one persistent FMOD audio controller that plays music and sound events, crossfades between
 * music tracks and records story audio so it can be rebuilt later. The first instance survives
 * scene loads, and the static methods work through it, so they need Start to have run; any later
 * copy destroys itself. A music change moves the playing track into a fading slot, and Update
 * fades that slot out while it fades the new track in; delayed stops and queued tracks run as
 * real-time coroutines. Story calls apply a change and append a '$'-separated record to a static
 * list, which GetStoryQueue joins with '~' and ReplayStoryQueue plays back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Dynamic;
using UnityEngine;
using UnityEngine.SceneManagement;
using FMODUnity;
using FMOD.Studio;
using UnityEngine.Events;
using UnityEngine.Serialization;

//handles switching playback
public class AudioControlSystem : MonoBehaviour
{
    /// <summary>
    /// Event path started by Start; an empty string starts no music.
    /// </summary>
    [FMODUnity.EventRef]
    [SerializeField] private string musicOnLoad;

    /// <summary>
    /// Set by the first Start; static methods dereference it, so calling them before then throws.
    /// </summary>
    private static AudioControlSystem instance;
    private FMOD.Studio.System studioSystem;
    private FMOD.System coreSystem;
    private FMOD.Studio.Bus masterBus;

    /// <summary>
    /// Volume given to each instance PlayClip creates; SetMasterVolume stores it unclamped.
    /// </summary>
    private static float masterVolume = 1f;

    /// <summary>
    /// One record per story call, as prefix$arg or prefix$arg$value; static, so it outlives scenes
    /// and duplicate controllers.
    /// </summary>
    private static List<string> StoryQueue = new List<string>();
    /// <summary>
    /// Instances started by StorySheduleMusic, in start order; GetStoryQueue drops ended ones and
    /// ReplayStoryQueue restores positions by this order.
    /// </summary>
    private static List<FMOD.Studio.EventInstance> EventQueue = new List<FMOD.Studio.EventInstance>();

    //can be replaced with FMOD.Studio.EventInstance (non nullable version) if necessary
    private FMOD.Studio.EventInstance? curMusic;
    /// <summary>
    /// Previous track while a crossfade runs; null when none is running.
    /// </summary>
    private FMOD.Studio.EventInstance? crossfadingMusic;
    private FMOD.Studio.EventDescription eventDescription;
    private int count;

    /// <summary>
    /// Track waiting in PlayAfterHandler; PlayMusic clears it, which cancels any pending PlayAfter.
    /// </summary>
    private string queuedMusic;

    private float musicCrossfadeSpeed;
    /// <summary>
    /// Rises from 0 past 1 during a crossfade; musicCrossfadeSpeed is its increase per second.
    /// </summary>
    private float musicCrossfadeProgress;

    IEnumerator Velocity;

    public PlayerSaveObj playerSave;
    public LocalSave localSave;
    private void Start()
    {
        // Only the first controller initializes; a later copy is destroyed and returns before
        // touching FMOD.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        }

        else
        {
            Destroy(this.gameObject);
            return;
        }
        // Runs after instance is assigned because it writes into instance.parameterMap.
        ReadFMODParameterMap();
        studioSystem = FMODUnity.RuntimeManager.StudioSystem;
        coreSystem = FMODUnity.RuntimeManager.CoreSystem;
        studioSystem.getBus("bus:/", out masterBus);
        if (musicOnLoad != "")
        {
            PlayMusic(musicOnLoad);
        }

        // Stored settings are divided by 10, so a stored 7 gives VCA volume 0.7; setting 0 drives
        // the music and story VCAs, setting 1 the sound VCAs.
        SetVCAVolume("Music Menu", localSave.GetAudioSetting(0) / 10f);
        SetVCAVolume("Music Trial", localSave.GetAudioSetting(0) / 10f);
        SetVCAVolume("Sound Story", localSave.GetAudioSetting(0) / 10f);

        SetVCAVolume("Sound Menu", localSave.GetAudioSetting(1) / 10f);
        SetVCAVolume("Sound Trial", localSave.GetAudioSetting(1) / 10f);
        SetVCAVolume("New Line Sound", localSave.GetAudioSetting(1) / 10f);
    }
    private void OnDestroy()
    {
        if (curMusic != null)
        {
            curMusic.Value.release();
        }

        masterBus.stopAllEvents(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }
    public static void FadeoutAll()
    {
        if (instance.curMusic != null)
        {
            instance.curMusic.Value.release();
        }

        instance.masterBus.stopAllEvents(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }
    /// <summary>
    /// start and end are timeline milliseconds; when end exceeds start the clip is stopped after
    /// (end - start) ms of real time, e.g. 2000 and 5000 stop it 3 s after starting. The default
    /// end of -1 schedules no stop.
    /// </summary>
    public static FMOD.Studio.EventInstance PlayClip(string path, int start = 0, int end = -1, FMOD.Studio.STOP_MODE stopMode = FMOD.Studio.STOP_MODE.ALLOWFADEOUT)
    {
        
        try
        {
            FMOD.Studio.EventInstance soundEvent = RuntimeManager.CreateInstance(path);
            soundEvent.setTimelinePosition(start);
            soundEvent.setVolume(masterVolume);
            // Positions the event at the main camera; if there is none the exception is caught
            // below and a default handle is returned.
            soundEvent.set3DAttributes(RuntimeUtils.To3DAttributes(Camera.main.transform));
            FMOD.RESULT result = soundEvent.start();
            // A failed start is only logged; the handle is still returned and no stop is
            // scheduled.
            if (result != FMOD.RESULT.OK)
            {
                Debug.LogWarning(string.Format("Attempted to play sound at " + path + " but FMOD returned error {0}", result));
            }
            else if (end > start)
            {
                instance.StartCoroutine(instance.StopClip(soundEvent, (end - start) / 1000f, stopMode));
            }
            // release only marks the instance for destruction once it stops, so the returned
            // handle keeps working while it plays.
            soundEvent.release(); 
            return soundEvent;
        }
        catch
        {
            Debug.LogWarning("Sound effect couldn't be played:" + path);
            return new FMOD.Studio.EventInstance ();
        }
        
    }
    /// <summary>
    /// Seconds overload: 1.5 and 4 become 1500 and 4000 ms; the default end -1 becomes -1000, which
    /// never exceeds start, so no stop is scheduled.
    /// </summary>
    public static FMOD.Studio.EventInstance PlayClip(string path, float start, float end = -1, FMOD.Studio.STOP_MODE stopMode = FMOD.Studio.STOP_MODE.ALLOWFADEOUT)
    {
        return PlayClip(path, Mathf.RoundToInt(start * 1000), Mathf.RoundToInt(end * 1000), stopMode);

    }
    /// <summary>
    /// Waits in unscaled time, so a timeScale of 0 doesn't delay the stop.
    /// </summary>
    IEnumerator StopClip(FMOD.Studio.EventInstance soundEvent, float delay, FMOD.Studio.STOP_MODE stopMode)
    {
        yield return new WaitForSecondsRealtime(delay);
        soundEvent.stop(stopMode);
        soundEvent.release();
    }
    public static void StopAudioEvent(FMOD.Studio.EventInstance soundEvent, float delay, FMOD.Studio.STOP_MODE stopMode)
    {
        instance.StartCoroutine(instance.StopClip(soundEvent, delay, stopMode));
    }
    /// <summary>
    /// Stops every live instance of the event at path, not only ones this class started, each with
    /// fade-out after delay seconds.
    /// </summary>
    public static void StopAudioEvent(float delay, string path)
    {
        Debug.Log("INS: " + instance.ToString());
        FMOD.Studio.EventDescription des;
        RuntimeManager.StudioSystem.getEvent(path, out des);
        des.getInstanceList(out FMOD.Studio.EventInstance[] arr);
        FMOD.Studio.STOP_MODE fade = FMOD.Studio.STOP_MODE.ALLOWFADEOUT;
        foreach (var i in arr)
        {
            instance.StartCoroutine(instance.StopClip(i, delay, fade));
        }
    }
    
    /// <summary>
    /// The caller must run this as a coroutine; it polls curMusic once per frame and invokes
    /// onCompomlete once when the track is stopping, stopped or sustaining, then ends. curMusic
    /// must be non-null or .Value throws.
    /// </summary>
    public static IEnumerator ActionOnEndOfTrack(UnityAction onCompomlete)
    {
        while (true)
        {
            if (AudioControlSystem.instance.curMusic.Value.getPlaybackState(out FMOD.Studio.PLAYBACK_STATE play) == FMOD.RESULT.OK)
            {
                if (play == FMOD.Studio.PLAYBACK_STATE.STOPPED || play == FMOD.Studio.PLAYBACK_STATE.STOPPING || play == FMOD.Studio.PLAYBACK_STATE.SUSTAINING)
                {
                    onCompomlete.Invoke();
                    break;
                }
            }
            yield return null;
        }
    }


    /// <summary>
    /// Clearing queuedMusic cancels any pending PlayAfter. A playing track becomes the crossfade
    /// source; the new track starts at masterVolume and is faded in from the next Update.
    /// crossfadeSpeed is the fade time in seconds.
    /// </summary>
    public static void PlayMusic(string path, float crossfadeSpeed = 1f)
    {
        instance.queuedMusic = "";

        if (instance.curMusic != null)
        {
            instance.StartCrossfadeMusic(crossfadeSpeed);
        }

        instance.curMusic = PlayClip(path, 0, -1, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }
    /// <summary>
    /// A crossfade already in progress is cut short: its old track stops immediately, so at most
    /// two tracks overlap. Speed is the reciprocal of the duration, e.g. 2 s gives 0.5 progress per
    /// second.
    /// </summary>
    private void StartCrossfadeMusic(float crossfadeSpeed)
    {
        if (crossfadingMusic != null)
        {
            crossfadingMusic.Value.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            crossfadingMusic.Value.release();
        }

        crossfadingMusic = curMusic;
        musicCrossfadeProgress = 0f;
        musicCrossfadeSpeed = 1f / crossfadeSpeed;
    }
    /// <summary>
    /// curMusic must be set; .Value on an empty nullable throws InvalidOperationException.
    /// </summary>
    public static float GetMusicParameter(string parameter)
    {
        instance.curMusic.Value.getParameterByName(parameter, out float finalValue, out float actualValue);
        return actualValue;
    }
    public static void SetMusicParameter(string parameter, float value)
    {
        instance.curMusic.Value.setParameterByName(parameter, value);
    }
    public static float GetMusicVolume()
    {
        if (instance.curMusic == null)
        {
            return 0f;
        }

        instance.curMusic.Value.getVolume(out float value);
        return value;
    }
    public static void SetMusicVolume(float volume)
    {
        if (instance.curMusic != null)
        {
            // Negative volumes are clamped to 0.
            instance.curMusic.Value.setVolume(volume < 0f ? 0f : volume);
        }
    }
    public static void SetMasterVolume(float volume)
    {
        masterVolume = volume;
        // The bus gets the clamped value, while masterVolume above keeps the raw one for later
        // PlayClip instances.
        instance.masterBus.setVolume(volume < 0f ? 0f : volume);
    }
    public static float GetMasterVolume()
    {
        instance.masterBus.getVolume(out float volume);
        return volume;
    }
    public static void SetVCAVolume(string VCAName, float volume)
    {
        // The path is vca:/ plus the name, e.g. Music Menu becomes vca:/Music Menu.
        FMOD.Studio.VCA myvca = RuntimeManager.GetVCA("vca:/" + VCAName);
        myvca.setVolume(volume);
    }
    public static int GetTimelinePosition()
    {
        // Milliseconds into the current track; curMusic must be set.
        instance.curMusic.Value.getTimelinePosition(out int position);
        return position;
    }
    public static string GetCurrentlyPlayedMusicName()
    {
        // Returns the event path, or an empty string when no track has been started.
        if (instance.curMusic == null)
        {
            return "";
        }

        instance.curMusic.Value.getDescription(out FMOD.Studio.EventDescription evDescr);
        evDescr.getPath(out string path);

        return path;

    }

    //also sets curMusic to new song after playing
    public static void PlayAfter(string toPlay, float crossfadeSpeed = 1f)
    {
        // curMusic must be set. Both values are in ms and divided as ints, so length 180000 and
        // position 65400 give 180 and 65; with crossfadeSpeed 1 the next track starts after 180 -
        // 65 - 1 = 114 s, so its fade ends as the current one does.
        instance.curMusic.Value.getTimelinePosition(out int playbackPos); //in milliseconds
        float playbackPosSec; //same but in seconds

        int length; //in ms
        float lengthSec; //in seconds
        instance.curMusic.Value.getDescription(out FMOD.Studio.EventDescription desc);
        desc.getLength(out length);

        playbackPosSec = playbackPos / 1000;
        lengthSec = length / 1000;

        // Recorded so PlayAfterHandler can tell whether a later PlayMusic or PlayAfter replaced
        // it.
        instance.queuedMusic = toPlay;

        instance.StartCoroutine(instance.PlayAfterHandler(toPlay, crossfadeSpeed, lengthSec - playbackPosSec - crossfadeSpeed));
    }

    private IEnumerator PlayAfterHandler(string toPlay, float crossfadeSpeed, float waitTime)
    {
        // Real-time wait; a negative waitTime, when less remains than the fade length, doesn't
        // wait.
        yield return new WaitForSecondsRealtime(waitTime);

        // Skipped if PlayMusic ran meanwhile and cleared queuedMusic, or if another PlayAfter
        // queued a different track.
        if (queuedMusic == toPlay)
        {
            PlayMusic(queuedMusic, crossfadeSpeed);
        }
    }
    public static bool PlayAfterIfCurSongIs(string currentlyPlaying, string toPlay, float crossfadeSpeed = 1f) //useful during transitions
    {
        // Compares against the full event path; on a mismatch nothing is queued and false is
        // returned.
        if (GetCurrentlyPlayedMusicName() != currentlyPlaying)
        {
            return false;
        }

        PlayAfter(toPlay, crossfadeSpeed);
        return true;
    }

    private void Update()
    {
        CrossfadeMusic();
        TestControls();
    }

    private static void TestControls()
    {
    }
    private void CrossfadeMusic()
    {
        if (crossfadingMusic == null)
        {
            return;
        }

        // Uses scaled Time.deltaTime, so a crossfade pauses at timeScale 0. A 2 s fade adds 0.5
        // per second; after 1 s both tracks sit at volume 0.5.
        musicCrossfadeProgress += musicCrossfadeSpeed * Time.deltaTime;

        // Once past 1 the old track is stopped and released and the new one set to volume 1, not
        // masterVolume.
        if (musicCrossfadeProgress > 1f)
        {
            crossfadingMusic.Value.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            crossfadingMusic.Value.release();

            curMusic.Value.setVolume(1f);
            crossfadingMusic = null;
            return;
        }

        crossfadingMusic.Value.setVolume(1 - musicCrossfadeProgress);
        curMusic.Value.setVolume(musicCrossfadeProgress);
    }
    

    /// <summary>
    /// Alias names mapped to FMOD parameter names, filled from the CSV by ReadFMODParameterMap.
    /// </summary>
    private Dictionary<string, string> parameterMap = new Dictionary<string, string>();

    public static void SFXSwitchBoard(string name, string type)
    {
        // Builds the path from type and name under the SFX_ folder for that type; Menu sounds get
        // a _Play suffix. PlayClip defaults mean no timed stop.
        string val = "event:/SFX_" + type + "/Astatos_Sfx_" + type + "_" + name;
        if (type == "Menu")
            val = val + "_Play";

        AudioControlSystem.PlayClip(val);
    }

    public static void MusicSwitchBoard(string name, string type, List<string> parameters)
    {
        // Only the Velocity type acts: it sets global parameter name to parameters[0], parsed as
        // en-US so a value such as 0.5 reads the same in any locale. Other types are ignored; an
        // empty list throws.
        switch (type)
        {
            case "Velocity":
                FMODUnity.RuntimeManager.StudioSystem.setParameterByName(name, float.Parse(parameters[0], new CultureInfo("en-US")));
                break;
            default:
                break;
        }
    }
    public static void ParameterSwitchBoard(string command)
    {
        // Known commands set the lobby/trial section parameter and/or switch music with a 2 s
        // crossfade; an empty string is silently ignored and any other value is logged.
        switch (command)
        {
            case "ToLobby":
                ParameterTrigger("LobbyTrialSection", 0f);
                PlayMusic("event:/Music/m6-Lobby-Trial", 2f);
                break;
            case "ToTrial":
                ParameterTrigger("LobbyTrialSection", 1f);
                break;
            case "ToMenu":
                PlayMusic("event:/Music/Main Menu", 2f);
                break;
            default:
                if(command != "")
                {
                    Debug.Log("FMOD Parameter Switchboard, unknown command " + command);
                }
                break;
        }
    }
    public static void ParameterTrigger(string parameter, float value)
    {
        
        // An alias key is replaced by its mapped name; any other name goes to FMOD unchanged,
        // whether or not it is a mapped value. The parameter is global.
        if (instance.parameterMap.ContainsKey(parameter))
        {
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName(instance.parameterMap[parameter], value);
        }
        else if (instance.parameterMap.ContainsValue(parameter))
        {
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName(parameter, value);
        }
        else
        {
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName(parameter, value);
        }
        

    }
    public static void MainMenuTransitionInitializer(string phase)
    {
        string MenuTransition = "MenuTransition";
        // Maps each phase to a MenuTransition value; a phase missing here makes dict[phase] throw
        // KeyNotFoundException.
        Dictionary<string, string> dict = new Dictionary<string, string>()
        {
            { "main", "0.01" },
            { "shop", "0.99" },
            { "story", "2" }
        };
        string currentMusicName = GetCurrentlyPlayedMusicName();
        switch (phase)
        {
            case "shop":
                // shop only moves the parameter when menu music is already playing.
                if (currentMusicName.Contains("Menu"))
                {
                    FMODUnity.RuntimeManager.StudioSystem.setParameterByName(MenuTransition, float.Parse(dict[phase], new CultureInfo("en-US")));
                }
                break;
            default:
                // Other phases always set the parameter, then start menu music: lobby music is
                // crossfaded, any other non-menu track fades out all events first, and menu music
                // already playing is left alone. With no track, the name is empty and takes the
                // fade-out path.
                FMODUnity.RuntimeManager.StudioSystem.setParameterByName(MenuTransition, float.Parse(dict[phase], new CultureInfo("en-US")));
                if (currentMusicName == null)
                {
                    FadeoutAll();
                    ParameterSwitchBoard("ToMenu");
                }
                else if (currentMusicName.Contains("obby"))
                {
                    ParameterSwitchBoard("ToMenu");
                }
                else if (!currentMusicName.Contains("Menu"))
                {
                    FadeoutAll();
                    ParameterSwitchBoard("ToMenu");
                }
                break;
        }
    }
    public static void StorySpecial(string parameter, float value)
    {
        switch (parameter)
        {
            case "NewLineSound":
                // A positive value restores the New Line Sound VCA to the user's sound setting
                // divided by 10; zero or negative mutes it.
                if (value > 0f)
                {
                    SetVCAVolume("New Line Sound", instance.localSave.GetAudioSetting(1) / 10f);
                }
                else
                {
                    SetVCAVolume("New Line Sound", 0f);
                }
                break;
            default:
                break;
        }
    }
    public static void ReadFMODParameterMap()
    {
        // Loads the FMODParameterMap text asset, skips row 0 and maps column 0 to column 1 for
        // rows where both cells are non-null. instance must be set, and a repeated key makes
        // Dictionary.Add throw.
        TextAsset fmodParameters = Resources.Load<TextAsset>("FMODParameterMap");
        _ = Csv.TryReadFromFile(fmodParameters, Csv.CommaHeaderSeparator, out var csv);
        for (int i = 1; i < csv.NRow; i++)
        {
            if(csv[i,0] != null && csv[i, 1] != null)
            {
                instance.parameterMap.Add(csv[i, 0], csv[i, 1]);
            }
            
        }
    }

    public static void ClearStoryQueue()
    {
        // Clears both records; instances already playing keep playing.
        StoryQueue.Clear();
        EventQueue.Clear();
    }
    public static string GetStoryQueue()
    {
        // Each kept record is followed by '~'. An ms record is kept only if the most recently
        // added instance with its path is still playing or starting; if that instance has ended it
        // is removed from EventQueue and the record dropped.
        StringBuilder str = new StringBuilder();
        for(int j = 0; j < StoryQueue.Count; j++)
        {
            string[] split = StoryQueue[j].Split('$');
            if(split[0] == "ms")
            {
                bool foundLive = false, foundAny = false;
                for (int i = EventQueue.Count - 1; i >= 0; i--)
                {
                    EventQueue[i].getDescription(out var des);
                    des.getPath(out string path);
                    if (path == split[1])
                    {
                        foundAny = true;
                        EventQueue[i].getPlaybackState(out var state);
                        if (state == FMOD.Studio.PLAYBACK_STATE.PLAYING || state == FMOD.Studio.PLAYBACK_STATE.STARTING)
                        {
                            foundLive = true;
                            break;
                        }
                        else
                        {
                            EventQueue.RemoveAt(i);
                            break;
                        }
                    }
                    
                }
                if (!foundAny)
                {
                    continue;
                }
                if(!foundLive)
                {
                    continue;
                }
            }
            str.Append(StoryQueue[j] + '~');
        }
        FMOD.Studio.PLAYBACK_STATE state2;
        // Then one mp$position entry goes out per non-stopped instance, in EventQueue order, for
        // ReplayStoryQueue to assign by index.
        for(int i = 0; i < EventQueue.Count; i++)
        {
            EventQueue[i].getPlaybackState(out state2);
            if(state2 != FMOD.Studio.PLAYBACK_STATE.STOPPED)
            {
                EventQueue[i].getTimelinePosition(out var text);
                str.Append("mp$" + text + '~');
            }
        }
        return str.ToString();
    }
    public static void StorySheduleMusic(string file)
    {
        
        // Records both the instance and an ms$file entry so GetStoryQueue can save and restore it.
        EventQueue.Add(PlayClip(file));
        StoryQueue.Add("ms$" + file);
    }
    public static void StoryStopMusic(float time, string file)
    {
        // Stops every instance of file with fade after time seconds; if it was recorded, the first
        // ms record is removed and every queued instance with that path dropped.
        StopAudioEvent(time, file);
        if(StoryQueue.Contains("ms$" + file))
        {
            StoryQueue.Remove("ms$" + file);
            for(int i = EventQueue.Count - 1; i >= 0; i--)
            {
                EventQueue[i].getDescription(out var des);
                des.getPath(out string path);
                if (path == file)
                {
                    EventQueue.RemoveAt(i);
                }
            }
        }
    }
    public static void StoryParameterQueue(string parameter, float value)
    {
        ParameterTrigger(parameter, value);
        // The value is written as en-US so ReplayStoryQueue's en-US parse reads it back, e.g. 0.5
        // stays 0.5.
        StoryQueue.Add("pt$" + parameter + "$" + value.ToString(new CultureInfo("en-US")));
    }
    public static void StorySwitchboard(string parameter)
    {
        
        ParameterSwitchBoard(parameter);
        StoryQueue.Add("pr$" + parameter);
    }
    public static void StorySpecialQueue(string parameter, float value)
    {
        StorySpecial(parameter, value);
        StoryQueue.Add("sp$" + parameter + "$" + value.ToString(new CultureInfo("en-US")));
    }
    public static void ReplayStoryQueue(string queue)
    {
        // Both lists are cleared, then each record is re-run through the Story methods, which
        // record it again.
        ClearStoryQueue();
        string[] strings = queue.Split('~');
        int curMusicIndex = 0;
        for (int i = 0; i < strings.Length; i++)
        {
            string[] sep = strings[i].Split('$');
            // Pieces with fewer than two fields, such as the empty one after the final '~', are
            // skipped; unknown prefixes are ignored.
            if(sep.Length < 2)
            {
                continue;
            }
            switch (sep[0])
            {
                case "ms":
                    StorySheduleMusic(sep[1]);
                    break;
                case "pt":
                    StoryParameterQueue(sep[1], float.Parse(sep[2], new CultureInfo("en-US")));
                    break;
                case "pr":
                    StorySwitchboard(sep[1]);
                    break;
                case "sp":
                    StorySpecialQueue(sep[1], float.Parse(sep[2], new CultureInfo("en-US")));
                    break;
                case "mp":
                    // The nth mp entry sets the position of the nth restarted instance; surplus
                    // entries only log a warning.
                    if(EventQueue.Count -1 >= curMusicIndex)
                    {
                        EventQueue[curMusicIndex++].setTimelinePosition(int.Parse(sep[1], new CultureInfo("en-US")));
                    }
                    else
                    {
                        Debug.LogWarning("Error when trying to load audio positions.");
                    }
                    break;
            }
        }
        
    }
    public static FMOD.Studio.EventInstance GetInstanceFromStoryQueue(string pathName)
    {
        // Returns the first queued instance whose event path matches, or a default handle if none
        // does.
        FMOD.Studio.EventInstance ev = new FMOD.Studio.EventInstance();
        foreach (var i in EventQueue)
        {
            i.getDescription(out var des);
            des.getPath(out string path);
            if (path == pathName)
            {
                ev = i;
                break;
            }
        }
        return ev;
    }
    public static int GetInstancePlayBackTime(FMOD.Studio.EventInstance instance)
    {
        instance.getTimelinePosition(out int tl);
        return tl;
    }
    public static int GetTimeUntilEndOfEvent(FMOD.Studio.EventInstance instance)
    {
        instance.getTimelinePosition(out int tl);
        instance.getDescription(out EventDescription des);
        des.getLength(out int len);
        // Remaining time in ms, e.g. 120000 - 45000 = 75000.
        tl = len - tl;
        return tl;
    }
}
