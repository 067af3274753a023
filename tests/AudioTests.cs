/*
 * Drives the menu's audio through FMOD's studio system and checks the results by asking FMOD which
 * event instances are playing and at what volume. The settings test writes the save file before
 * the menu opens, so the boot reads the stored volumes from it. Each music test first waits until
 * the splash track has stopped and exactly one menu track plays, then steps the engine by fixed
 * times to check the crossfade. The story test saves the story queue as a string, stops the
 * queue's music and clears its parameter, then replays the saved string to see both come back.
 */
using System.IO;
using System.Linq;
using FMOD.Studio;
using FMODUnity;
using Ev = FMOD.Studio.EventInstance;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The boot's AudioControlSystem, kept into the main menu, on the FMOD stand-in: the menu's music after the
// splash's with the volumes of the stored settings, the settings' sounds; then its rules: crossfades (as
// the lobby's and the deck options' tracks start) and the story audio queue.
public class AudioTests : MenuTest
{
    const string MenuMusic = "event:/Music/Main Menu", Lobby = "event:/Music/m6-Lobby-Trial", Story = "event:/Music/m22 HeroUnlock Quiet";
    const string Splash = "event:/Music/m21 Splash Login";

    /// <summary>
    /// Looks up the event's description by path, lists every instance of it and keeps only those
    /// whose playback-state query succeeds and reports PLAYING, so stopped or still-starting
    /// instances are left out and Length counts the audible ones.
    /// </summary>
    static Ev[] Playing(string path)
    {
        RuntimeManager.StudioSystem.getEvent(path, out EventDescription d);
        d.getInstanceList(out Ev[] all);
        return all.Where(i => i.getPlaybackState(out PLAYBACK_STATE s) == FMOD.RESULT.OK && s == PLAYBACK_STATE.PLAYING).ToArray();
    }

    static float Volume(Ev i)
    {
        i.getVolume(out float v);
        return v;
    }

    [Fact]
    public void TheMenuMusicPlaysWithTheStoredVolumesAndTheSettingsSoundTheirApply()
    {
        // The stored settings 7 and 3 are expected on the VCAs as 0.7 and 0.3.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "LocalSave.json"), "{ \"SETTING_MUSIC\": 7, \"SETTING_SOUND\": 3 }");
        OpenMenuWithItsMusic();
        RuntimeManager.GetVCA("vca:/Music Menu").getVolume(out float music);
        RuntimeManager.GetVCA("vca:/Sound Menu").getVolume(out float sound);
        Assert.Equal((0.7f, 0.3f), (music, sound));

        Settings_Master settings = SettingsScreen.Open(Menu);
        RuntimeManager.StudioSystem.getParameterByName("MenuTransition", out float transition);
        // Compared to three decimal places, so a float close to 0.99 passes.
        Assert.Equal(0.99f, transition, 3);
        SettingsScreen.Press(settings.listParent.GetComponentsInChildren<UI_Settings_Option>()[0].slider_left);
        SettingsScreen.Press(settings.applyButton.GetComponent<Button>());
        Assert.Single(Playing("event:/SFX_Notification/Astatos_Sfx_Menu_NotificationAgree"));
    }

    /// <summary>Opens the menu once its music plays alone.</summary>
    void OpenMenuWithItsMusic()
    {
        OpenMenu();
        // Later tests index [0] on the menu track's instances, which relies on exactly one of them
        // playing once this wait succeeds.
        Assert.True(RunUntil(() => Playing(Splash).Length == 0 && Playing(MenuMusic).Length == 1));
    }

    [Fact]
    public void MusicCrossfadesToTheNextTrack()
    {
        OpenMenuWithItsMusic();
        AudioControlSystem.PlayMusic(Lobby, 2f);
        Engine.RunFor(1f);
        // At 1 s into a 2 s fade both tracks still play and their volumes add up to 1 within three
        // decimals, while the incoming one is not yet at full volume.
        Assert.Equal(1f, Volume(Playing(MenuMusic)[0]) + Volume(Playing(Lobby)[0]), 3);
        Assert.True(Volume(Playing(Lobby)[0]) < 1f);
        // 1 s plus 1.2 s gives 2.2 s in all, past the 2 s fade, so the old track has stopped and
        // the new one is at full volume.
        Engine.RunFor(1.2f);
        Assert.Empty(Playing(MenuMusic));
        Assert.Equal(1f, Volume(Playing(Lobby)[0]));
        Assert.Equal(Lobby, AudioControlSystem.GetCurrentlyPlayedMusicName());
    }

    [Fact]
    public void ANewTrackDuringACrossfadeLeavesOneMusicEventPlaying()
    {
        OpenMenuWithItsMusic();
        AudioControlSystem.PlayMusic(Lobby, 2f);
        Engine.RunFor(0.5f);
        AudioControlSystem.PlayMusic(Story, 2f);
        // Checked without running the engine: the menu track, still fading out, is gone as soon as
        // the second track starts.
        Assert.Empty(Playing(MenuMusic));
        Engine.RunFor(2.5f);
        // 0.5 s plus 2.5 s gives 3 s in all, past the second 2 s fade, so only the story track is
        // left.
        Assert.Equal((0, 0, 1), (Playing(MenuMusic).Length, Playing(Lobby).Length, Playing(Story).Length));
    }

    [Fact]
    public void TheStoryAudioQueueIsSavedAndRestored()
    {
        OpenMenu();
        AudioControlSystem.StorySheduleMusic(Story);
        AudioControlSystem.GetInstanceFromStoryQueue(Story).setTimelinePosition(1200);
        AudioControlSystem.StoryParameterQueue("Tension", 0.5f);
        string saved = AudioControlSystem.GetStoryQueue();
        // Each entry is a tag followed by its values split by '$', and each entry ends in '~'; the
        // position entry comes last, although it was set before the parameter.
        Assert.Equal("ms$" + Story + "~pt$Tension$0.5~mp$1200~", saved);
        AudioControlSystem.StoryStopMusic(0, Story);
        // The parameter is cleared so that the later check proves ReplayStoryQueue sets it again.
        RuntimeManager.StudioSystem.setParameterByName("Tension", 0);
        Assert.Empty(Playing(Story));
        AudioControlSystem.ReplayStoryQueue(saved);
        // Single() also requires that exactly one story instance plays after the replay.
        Assert.Equal(1200, AudioControlSystem.GetInstancePlayBackTime(Playing(Story).Single()));
        RuntimeManager.StudioSystem.getParameterByName("Tension", out float tension);
        Assert.Equal(0.5f, tension);
    }
}
