/*
 * Tests music and sound playback in two ways. Host runs check the printed music and sound lines
 * and their volumes across the office room, the desk, the menu and the lobby bell. They also check
 * that slider volumes survive a second run over the same data folder. Rule tests build fresh
 * managers directly and advance the engine clock. They check MusicManager's fade and crossfade
 * states under its holder lock, and SFXManager's volume scaling, clip variations and dropping of
 * other cases' sounds.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SELVARIA;
using SELVARIA.Toolkit;
using SELVARIA.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using State = SELVARIA.MusicManager.MusicState;

public class AudioHostTests
{
    [Fact]
    public void RoomMusicFadesUpCrossfadesToTheDeskTrackAndFadesOutInTheMenu()
    {
        string o = new HostRun().Run("wait 5", "tap ArchersOfficeCard/OpenButton", "wait 2", "screen", "wait 6", "screen",
            "wait 8", "tap Desk", "wait 1", "screen", "wait 2", "screen", "wait 8", "tap MenuButton", "wait 4", "screen");
        // Two seconds after opening, the room theme is playing but has not yet reached its full
        // volume of 0.8.
        Assert.Contains("music theme_case0 volume", HostRun.Screen(o, 0));
        Assert.DoesNotContain("music theme_case0 volume 0.8", HostRun.Screen(o, 0));
        Assert.Contains("music theme_case0 volume 0.8", HostRun.Screen(o, 1));
        Assert.Contains("music theme_case0 volume", HostRun.Screen(o, 2));
        // Both tracks printed on one screen shows the crossfade from the theme to the desk track
        // in progress.
        Assert.Contains("music desk_case0 volume", HostRun.Screen(o, 2));
        Assert.Contains("music desk_case0 volume 0.8", HostRun.Screen(o, 3));
        Assert.DoesNotContain("theme_case0", HostRun.Screen(o, 3));
        Assert.Contains("state MainMenu", HostRun.Screen(o, 4));
        // Four seconds after the menu opens, no music line is printed.
        Assert.DoesNotContain("music ", HostRun.Screen(o, 4));
    }

    // Both cases have a case-bound "ring"; the lobby bell rings, waits for the sound, then speaks.
    [Fact]
    public void TheLobbyBellRingsCaseOnesSoundAndSpeaksOnlyWhenItEnds()
    {
        string o = new HostRun().Run("wait 5", "tap NextButton", "wait 1", "tap EpisodeCard/OpenButton", "wait 3", "tap RoomButton",
            "wait 8", "tap heiress_lobby/Item", "wait 8", "screen", "tap Bell", "wait 1", "screen", "wait 1.5", "screen");
        Assert.Contains("room heiress_lobby", HostRun.Screen(o, 0));
        string ringing = HostRun.Screen(o, 1);
        // Only case one's ring plays, at its volume of 0.5.
        Assert.Contains("sound ring_case1 volume 0.5", ringing);
        Assert.DoesNotContain("ring_case0", ringing);
        // While the ring is still playing, the bubble has not appeared; it shows on the next
        // screen.
        Assert.DoesNotContain("Nobody comes", ringing);
        Assert.Contains("text Bubble/MessageText: Nobody comes", HostRun.Screen(o, 2));
    }

    [Fact]
    public void VolumesTappedOnTheSlidersAreKeptAfterARestart()
    {
        var run = new HostRun();
        // Both sliders are tapped in the first run. The second run, over the same data folder,
        // prints 0.5 for music and sound.
        run.Run("wait 5", "tap MusicSlider", "tap SoundSlider", "wait 1");
        string o = run.Run("wait 5", "tap ArchersOfficeCard/OpenButton", "wait 8", "screen", "wait 8", "tap Desk", "wait 1", "screen");
        Assert.Contains("music theme_case0 volume 0.5", HostRun.Screen(o, 0));
        Assert.Contains("sound got_item volume 0.5", HostRun.Screen(o, 1));
    }
}

public class AudioRuleTests
{
    /// <summary>
    /// Clears the type's private static _instance field by reflection, so the new component becomes
    /// the instance instead of one left by an earlier test. SFXManager gets an AudioSource first
    /// because the tests read it through GetComponent.
    /// </summary>
    static T Fresh<T>() where T : Component
    {
        Directory.CreateDirectory(Engine.PersistentDataPath);   // the volume keys of direct calls
        typeof(T).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        var go = new GameObject(typeof(T).Name);
        if (typeof(T) == typeof(SFXManager)) go.AddComponent<AudioSource>();
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Lists the names of the clips playing on every AudioSource of the component. A clip playing
    /// on two sources appears twice.
    /// </summary>
    static List<string> Playing(Component c) =>
        c.GetComponents<AudioSource>().SelectMany(s => s.PlayingClips()).Select(a => a.name).ToList();

    [Fact]
    public void MusicPlaysUnderTheLockCrossfadesReversesAndFadesOutWhenTheLastHolderLeaves()
    {
        Engine.Reset();
        var m = Fresh<MusicManager>();
        m.AddMusic(new MusicManager.TrackDef { name = "room", clip = AudioClip.Create("room", 60) });
        m.AddMusic(new MusicManager.TrackDef { name = "desk", clip = AudioClip.Create("desk", 60) });
        var a = new GameObject("a");
        var b = new GameObject("b");

        // Asking for "defaultLoop" plays the "room" track and enters the FadingUp state, with a as
        // the lock's holder.
        m.Play("defaultLoop", a);
        Assert.Equal(State.FadingUp, m.GetState());
        // 5.2 seconds is enough for the fade-up to finish.
        Engine.RunSeconds(5.2f);
        Assert.Equal(State.Playing, m.GetState());
        Assert.Contains(m.GetComponents<AudioSource>(), s => s.isPlaying && s.clip.name == "room" && s.volume == m.GetVolume());

        // b becomes a second lock holder, and desk becomes the next clip.
        m.Play("desk", b);
        Assert.Equal("desk", m.GetCurrentOrNextClip().name);
        Engine.RunSeconds(0.5f);
        m.Play("room", a);   // back to the outgoing track mid-crossfade: the fade reverses
        Assert.Equal(State.Crossfade, m.GetState());
        Assert.Equal("room", m.GetCurrentOrNextClip().name);
        Engine.RunSeconds(2);
        // Two seconds after the reversal, only room is playing; desk has stopped.
        Assert.Equal(new[] { "room" }, Playing(m));

        m.MusicLock.Release(a);
        Assert.Equal(State.Playing, m.GetState());   // b still holds it
        m.MusicLock.Release(b);
        Assert.Equal(State.FadingOut, m.GetState());
        m.Play("room", a);   // the same track while fading out fades back up
        Assert.Equal(State.FadingUp, m.GetState());
        m.MusicLock.Release(a);
        Engine.RunSeconds(3.2f);
        Assert.Equal(State.Idle, m.GetState());
        Assert.Empty(Playing(m));
        // An unknown track name while idle leaves the manager idle.
        m.Play("nothing", a);
        Assert.Equal(State.Idle, m.GetState());
    }

    // Loaders register a bundle's tracks and case-stamped sounds; a case change keeps global and own-case sounds.
    [Fact]
    public void LoadedSoundsPlayAtTheirVolumeTimesTheGlobalOneAndOtherCasesAreDroppedOnACaseChange()
    {
        Engine.Reset();
        var music = Fresh<MusicManager>();
        var sfx = Fresh<SFXManager>();
        try
        {
            var bundle = Engine.CreatePrefab("bundle", go => {
                var ml = go.AddComponent<MusicLoader>();
                // The track with no clip is not registered, so only "theme" is listed.
                ml.allTracks = new List<MusicManager.TrackDef> { new MusicManager.TrackDef { name = "noclip" },
                    new MusicManager.TrackDef { name = "theme", clip = AudioClip.Create("theme", 60) } };
                var sl = go.AddComponent<SFXLoader>();
                sl.caseId = 1;
                sl.sfxs = new List<SFXDef> { new SFXDef { name = "ring", clips = new[] { AudioClip.Create("ring1", 1) }, sfxVolume = 0.5f } };
            });
            Object.Instantiate(bundle);
            Assert.Equal(new[] { "theme" }, music.GetMusicNames());
            sfx.AddSounds(new SFXDef { name = "ring", clips = new[] { AudioClip.Create("ring_other", 1) } });   // the first of a name wins
            sfx.AddSounds(new SFXDef { name = "chime", clips = new[] { AudioClip.Create("chime_a", 1), AudioClip.Create("chime_b", 1) } });
            sfx.AddSounds(new SFXDef { name = "knock", clips = new[] { AudioClip.Create("knock", 1) }, caseId = 2 });
            sfx.SetVolume(0.6f);

            sfx.PlaySound("ring");
            Assert.Equal(new[] { "ring1" }, Playing(sfx));
            // The ring's own volume of 0.5 times the global 0.6 gives 0.3, checked to three
            // decimals.
            Assert.Equal(0.3f, sfx.GetComponent<AudioSource>().volume, 3);
            // WaitForSound keeps running while the one-second ring plays and ends once 1.1 seconds
            // have passed.
            var waiting = new GameActionEntry(GameActionType.WaitForSound).Run();
            Assert.True(waiting.MoveNext());
            Engine.RunSeconds(1.1f);
            Assert.False(waiting.MoveNext());

            // Forty plays, and the assertion requires both chime clips among those playing.
            for (int i = 0; i < 40; i++) sfx.PlaySound("chime");
            Assert.Equal(new[] { "chime_a", "chime_b" }, Playing(sfx).Distinct().OrderBy(n => n));
            // After the chimes, the source volume equals the global 0.6.
            Assert.Equal(0.6f, sfx.GetComponent<AudioSource>().volume, 3);

            // Calls the private case-change handler by reflection with case 2, then waits for the
            // earlier sounds to end.
            typeof(SFXManager).GetMethod("PlayerManager_OnCaseChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(sfx, new object[] { 2 });
            Engine.RunSeconds(1.1f);
            sfx.PlaySound("ring");
            sfx.PlaySound("chime");
            sfx.PlaySound("knock");
            Assert.DoesNotContain("ring1", Playing(sfx));
            Assert.Contains("knock", Playing(sfx));
            // The two playing clips are the chime and the knock. ring1 belonged to case 1 and was
            // dropped, and the second ring was refused earlier, so ring plays nothing.
            Assert.Equal(2, Playing(sfx).Count);
        }
        finally { Object.DestroyImmediate(sfx.gameObject); Object.DestroyImmediate(music.gameObject); }
    }

}
