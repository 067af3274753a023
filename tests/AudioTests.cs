using System.Linq;
using FMOD.Studio;
using FMODUnity;
using Ev = FMOD.Studio.EventInstance;
using UnityEngine;
using Xunit;

// AudioControlSystem as the boot scene holds it: music with crossfade, sound effects, volumes from LocalSave,
// the story audio queue, on the FMOD stand-in.
public class AudioTests : EngineTest
{
    const string Menu = "event:/Music/Main Menu", Lobby = "event:/Music/m6-Lobby-Trial", Story = "event:/Music/m22 HeroUnlock Quiet";

    public AudioTests()
    {
        var library = SceneWiring.Build<System_Scriptable_Data_Library>("Data Library");
        SceneWiring.Shared[typeof(LocalSave)] = library.UI_LocalSave;
        library.UI_LocalSave.GetSetting("SETTING_MUSIC").value = 7;
        library.UI_LocalSave.GetSetting("SETTING_SOUND").value = 3;
        SceneWiring.Build<Camera>("Main Camera", c => c.gameObject.tag = "MainCamera");
        SceneWiring.Build<AudioControlSystem>("Audio", a => a.GetType().GetField("musicOnLoad", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(a, Menu));
        Engine.Step();
    }

    static Ev[] Playing(string path)
    {
        RuntimeManager.StudioSystem.getEvent(path, out EventDescription d);
        d.getInstanceList(out Ev[] all);
        return all.Where(i => i.getPlaybackState(out PLAYBACK_STATE s) == FMOD.RESULT.OK && s == PLAYBACK_STATE.PLAYING).ToArray();
    }

    static float Volume(Ev i) { i.getVolume(out float v); return v; }

    [Fact]
    public void MusicCrossfadesToTheNextTrackWithVolumesFromTheSave()
    {
        RuntimeManager.GetVCA("vca:/Music Menu").getVolume(out float music);
        RuntimeManager.GetVCA("vca:/Sound Menu").getVolume(out float sound);
        Assert.Equal((0.7f, 0.3f), (music, sound));
        Assert.Single(Playing(Menu));
        AudioControlSystem.PlayMusic(Lobby, 2f);
        Engine.RunFor(1f);
        Assert.Equal(1f, Volume(Playing(Menu)[0]) + Volume(Playing(Lobby)[0]), 3);
        Engine.RunFor(1.2f);
        Assert.Empty(Playing(Menu));
        Assert.Equal(1f, Volume(Playing(Lobby)[0]));
        Assert.Equal(Lobby, AudioControlSystem.GetCurrentlyPlayedMusicName());
    }

    [Fact]
    public void ANewTrackDuringACrossfadeLeavesOneMusicEventPlaying()
    {
        AudioControlSystem.PlayMusic(Lobby, 2f);
        Engine.RunFor(0.5f);
        AudioControlSystem.PlayMusic(Story, 2f);
        Assert.Empty(Playing(Menu));
        Engine.RunFor(2.5f);
        Assert.Equal((0, 0, 1), (Playing(Menu).Length, Playing(Lobby).Length, Playing(Story).Length));
    }

    [Fact]
    public void AButtonPlaysItsSoundByEventPathAndItsTrigger()
    {
        var button = SceneWiring.Build<UnityEngine.UI.Button>("Button", b =>
        {
            var sfx = b.gameObject.AddComponent<InterfaceSFXControl>();
            (sfx.type, sfx.nameClick, sfx.nameTrigger) = ("Menu", "Agree", "ToLobby");
        });
        Engine.Step();
        button.onClick.Invoke();
        Assert.Single(Playing("event:/SFX_Menu/Astatos_Sfx_Menu_Agree_Play"));
        Assert.Equal(Lobby, AudioControlSystem.GetCurrentlyPlayedMusicName());
        RuntimeManager.StudioSystem.getParameterByName("LobbyTrialSection", out float section);
        Assert.Equal(0f, section);
    }

    [Fact]
    public void TheStoryAudioQueueIsSavedAndRestored()
    {
        AudioControlSystem.StorySheduleMusic(Story);
        AudioControlSystem.GetInstanceFromStoryQueue(Story).setTimelinePosition(1200);
        AudioControlSystem.StoryParameterQueue("Tension", 0.5f);
        string saved = AudioControlSystem.GetStoryQueue();
        Assert.Equal("ms$" + Story + "~pt$Tension$0.5~mp$1200~", saved);
        AudioControlSystem.StoryStopMusic(0, Story);
        RuntimeManager.StudioSystem.setParameterByName("Tension", 0);
        Assert.Empty(Playing(Story));
        AudioControlSystem.ReplayStoryQueue(saved);
        Assert.Equal(1200, AudioControlSystem.GetInstancePlayBackTime(Playing(Story).Single()));
        RuntimeManager.StudioSystem.getParameterByName("Tension", out float tension);
        Assert.Equal(0.5f, tension);
    }
}
