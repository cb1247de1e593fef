/*
 * Tests the AR mode in two ways. ARHostTests drive the game through HostRun with scripted commands
 * ("wait", "tap", "see", "lose", "back", "screen") and assert on the text of the printed screens,
 * chosen by index with HostRun.Screen or searched across the whole output. ARRuleTests build the
 * AR components directly with Made and then call ARContentManager, ContentPool, StageManager and
 * GlobalTracker. Each rule test begins with Engine.Reset, and its finally block destroys what it
 * made and puts back any shared static state, such as GameManager.state or target statuses, that
 * later tests read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SELVARIA;
using SELVARIA.AR;
using TouchScript.Gestures;
using UnityEngine;
using Vuforia;
using Xunit;

// Issue 11: the AR mode, run through the host as a player would, then the rules it rests on.
public class ARHostTests
{
    [Fact]
    public void EnteringARStartsTheCameraBehindAFadeAndLeavingGivesTheShownItemAndStopsTheCameraAfterTheDelay()
    {
        // The screens are indexed in the order of the "screen" commands. The first comes 0.2 s
        // after the tap, while the fade is still running. The second comes after the fade, with a
        // target in view. The third comes 1 s after leaving and the fourth 3 s after, which
        // brackets the delay before the camera stops.
        string output = new HostRun().Run("wait 5", "tap CameraButton", "wait 0.2", "screen", "wait 3", "see target_case0", "screen",
            "tap RoomButton", "wait 1", "screen", "wait 2", "screen");
        string fading = HostRun.Screen(output, 0), ar = HostRun.Screen(output, 1), leaving = HostRun.Screen(output, 2), room = HostRun.Screen(output, 3);
        Assert.Contains("state AR", fading);
        Assert.Contains("fade FadingToBlack", fading);
        Assert.DoesNotContain("fade", ar);
        // The Focus property is left unset here, and the continuous mode is expected.
        Assert.Contains("camera on, focus FOCUS_MODE_CONTINUOUSAUTO", ar);
        Assert.Contains("thing Figure0", ar);
        Assert.Contains("state Room", leaving);
        Assert.Contains("camera on", leaving);
        Assert.Contains("sound got_item", leaving);
        Assert.DoesNotContain("Figure0", leaving);
        Assert.DoesNotContain("camera on", room);
    }

    [Fact]
    public void WithoutContinuousFocusTheCameraFallsBackToTriggerAndATapRefocuses()
    {
        // Focus sets the modes the device accepts. With continuous focus missing, the trigger mode
        // is chosen, and each time it is set CameraDevice counts one autofocus run. Entering AR
        // therefore gives 1 run, and a tap on the AR camera sets it again, giving 2.
        string output = new HostRun { Focus = "TRIGGERAUTO,NORMAL" }.Run("wait 5", "tap CameraButton", "wait 3", "screen", "tap ARCamera", "wait 1", "screen");
        Assert.Contains("camera on, focus FOCUS_MODE_TRIGGERAUTO, autofocus runs 1", HostRun.Screen(output, 0));
        Assert.Contains("camera on, focus FOCUS_MODE_TRIGGERAUTO, autofocus runs 2", HostRun.Screen(output, 1));

        // With only NORMAL available, the trigger mode can never be set, so the tap leaves the
        // count at 0.
        output = new HostRun { Focus = "NORMAL" }.Run("wait 5", "tap CameraButton", "wait 3", "tap ARCamera", "wait 1", "screen");
        Assert.Contains("camera on, focus FOCUS_MODE_NORMAL, autofocus runs 0", HostRun.Screen(output, 0));
    }

    [Fact]
    public void SeeingATargetShowsItsContentATapCollectsItsItemAndASecondTapGoesToItsRoom()
    {
        // The first tap on the content collects its item while AR stays open. The second tap, 7 s
        // later, leaves for the item's room.
        string output = new HostRun().Run("wait 5", "tap CameraButton", "wait 3", "see target_case0", "wait 1", "screen",
            "tap CloseButton", "wait 1", "tap ARCamera", "wait 1", "screen", "wait 7", "tap ARCamera", "wait 3", "screen");
        string seen = HostRun.Screen(output, 0), collected = HostRun.Screen(output, 1), room = HostRun.Screen(output, 2);
        // This line checks the whole output, not one screen, because the "seen" line is printed
        // outside any screen.
        Assert.Contains("seen target_case0", output);
        Assert.Contains("thing Figure0", seen);
        Assert.Contains("sound target", seen);
        Assert.Contains("analytics target acquired {page.action=target acquired", seen);
        Assert.Contains("state AR", collected);
        Assert.Contains("sound got_item", collected);
        Assert.Contains("text Bubble/MessageText: A photo", collected);
        Assert.Contains("state Room", room);
        Assert.Contains("room photo", room);
    }

    // Issue 19: the photo collected at the desk, its content tapped in AR from the office: the photo's room, not the office.
    [Fact]
    public void TappingTheContentOfAnOwnedItemShowsTheItemsRoom()
    {
        // The photo is collected first by going office, desk, photo and back. In AR, the tap on
        // Figure0 then has to lead to the photo's room.
        string output = new HostRun().Run("wait 5", "tap ArchersOfficeCard/OpenButton", "wait 8", "tap Desk", "wait 8", "tap Photo", "wait 8", "back", "wait 8",
            "tap CameraButton", "wait 3", "see target_case0", "wait 1", "tap CloseButton", "wait 1", "tap Figure0", "wait 3", "screen");
        Assert.Contains("room photo", HostRun.Screen(output, 0));
    }

    [Fact]
    public void LosingTheShownTargetGivesItsItemWhileLosingAnEarlierTargetKeepsTheContent()
    {
        // First, the only shown target is lost, which yields its item. Then target_case0 and
        // target_case0b are both seen and target_case0 is lost, so the content has to stay
        // ("other") until target_case0b is lost too ("gone").
        string output = new HostRun().Run("wait 5", "tap CameraButton", "wait 3", "see target_case0", "wait 1", "tap CloseButton", "lose target_case0", "wait 1", "screen",
            "wait 7", "see target_case0", "see target_case0b", "lose target_case0", "wait 1", "screen", "lose target_case0b", "wait 1", "screen");
        string lost = HostRun.Screen(output, 0), other = HostRun.Screen(output, 1), gone = HostRun.Screen(output, 2);
        Assert.DoesNotContain("Figure0", lost);
        Assert.Contains("sound got_item", lost);
        Assert.Contains("text Bubble/MessageText: A photo", lost);
        Assert.Contains("thing Figure0", other);
        Assert.DoesNotContain("Figure0", gone);
    }

    [Fact]
    public void ACaseChosenBeforeTheFirstARBringsItsTargetsAndContentInsteadOfCaseZeros()
    {
        // The episode card after NextButton chooses case 1 before AR is first opened. The longer
        // wait leaves time for case 1's databases to be loaded in place of case 0's.
        string output = new HostRun().Run("wait 5", "tap NextButton", "wait 1", "tap EpisodeCard/OpenButton", "wait 1", "tap CameraButton", "wait 8",
            "see target_case0", "see target_case1", "wait 1", "screen", "see swan_1");
        string ar = HostRun.Screen(output, 0);
        // target_case0 belongs to case 0's databases and is no longer tracked. swan_1 still
        // reports because it comes from a database kept for every case.
        Assert.Contains("not tracked: target_case0", output);
        Assert.Contains("seen target_case1", output);
        Assert.Contains("seen swan_1", output);   // no case's targets (permanent database) in case 1 too
        Assert.Contains("case 1", ar);
        Assert.Contains("thing Figure1", ar);
    }

    [Fact]
    public void TheHelpButtonInARShowsTheHelpAlertWhosePagesGoBackToIt()
    {
        // "back" has to close the target help page and return to the help alert, not leave AR.
        string output = new HostRun().Run("wait 5", "tap CameraButton", "wait 3", "tap HelpButton", "wait 1", "screen",
            "tap TargetHelpButton", "wait 1", "screen", "back", "wait 1", "screen");
        string help = HostRun.Screen(output, 0), page = HostRun.Screen(output, 1), back = HostRun.Screen(output, 2);
        Assert.Contains("alert ARHelpAlert", help);
        Assert.Contains("text TechnicalHelpButton/Label: TECHNICAL", help);
        Assert.Contains("alert ARTargetHelpAlert", page);
        Assert.DoesNotContain("alert ARHelpAlert", page);
        Assert.Contains("alert ARHelpAlert", back);
        Assert.DoesNotContain("ARTargetHelpAlert", back);
    }
}

public class ARRuleTests
{
    class Handler : MonoBehaviour, ITargetContentHandler
    {
        public List<string> targets = new List<string>();
        public void ActivateTarget(string trackableName) { targets.Add(trackableName); }
    }

    /// <summary>
    /// The object is built while inactive and activated only after build has set its fields, so the
    /// components see their settings when they start.
    /// </summary>
    static GameObject Made(string name, Action<GameObject> build)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        build(go);
        go.SetActive(true);
        return go;
    }

    [Fact]
    public void TheLoaderRegistersNamedItemsOfItsCaseAndACaseChangeDropsOnlyOtherCasesPrefabs()
    {
        Engine.Reset();
        // The pool and the manager are made before the loader, so their Instance properties exist
        // when the loader registers its items.
        var managers = new[] { Made("Pool", g => g.AddComponent<ContentPool>()), Made("AR", g => g.AddComponent<ARContentManager>().tapGesture = g.AddComponent<TapGesture>()) };
        try
        {
            GameObject p0 = Engine.CreatePrefab("p0", g => { }), p2 = Engine.CreatePrefab("p2", g => { });
            ARContentItem keep = new ARContentItem { name = "zero", prefab = p0, targets = new string[0] };
            Made("Loader", g => { var l = g.AddComponent<ARContentLoader>(); l.caseId = 2; l.prePool = true;
                l.items = new[] { new ARContentItem { name = "two", prefab = p2, targets = new[] { "t2" } }, new ARContentItem { name = "", prefab = p2 }, new ARContentItem { name = "none" } }; });
            ARContentManager m = ARContentManager.Instance;
            m.AddARContentItem(keep);
            Assert.Equal(new[] { "two", "zero" }, m.items.Keys);
            // The registered item takes the loader's caseId of 2.
            Assert.Equal(2, m.GetItemByTarget("t2").caseId);
            // prePool leaves exactly one instance named "two" under the pool.
            Assert.Single(ContentPool.Instance.GetComponentsInChildren<Transform>(true), t => t.name == "two");

            // Clearing for case 2 keeps case 2's prefab. Clearing for case 1 drops it, while the
            // item added by hand keeps p0.
            m.ClearNonCaseItems(2);
            Assert.NotNull(m.items["two"].prefab);
            m.ClearNonCaseItems(1);
            Assert.Null(m.items["two"].prefab);
            Assert.Same(p0, keep.prefab);
        }
        finally { foreach (var g in managers) UnityEngine.Object.DestroyImmediate(g); }
    }

    [Fact]
    public void FoundContentGoesOnTheARLayerWithItsHandlerToldAndOnlyItsOwnTargetsLossClearsIt()
    {
        Engine.Reset();
        // A fresh temporary folder is used for the persistent data path, which SFXManager reads
        // its volume from.
        Engine.PersistentDataPath = Directory.CreateTempSubdirectory("ar").FullName;   // SFXManager reads its volume
        GameState before = GameManager.state;
        // The AR state is set and stepped once before the managers exist; finally restores the
        // previous state and steps again.
        GameManager.state = GameState.AR;
        Engine.Step();
        var objs = new List<GameObject> { Made("Pool", g => g.AddComponent<ContentPool>()), Made("Stage", g => g.AddComponent<StageManager>()),
            Made("SFX", g => { g.AddComponent<AudioSource>(); g.AddComponent<SFXManager>(); }),
            Made("AR", g => g.AddComponent<ARContentManager>().tapGesture = g.AddComponent<TapGesture>()) };
        try
        {
            ARContentManager m = ARContentManager.Instance;
            // One item answers two targets, so it has to be shown once and hear about both.
            m.AddARContentItem(new ARContentItem { name = "card", targets = new[] { "a", "b" }, prefab = Engine.CreatePrefab("card", g => g.AddComponent<Handler>()) });
            m.TargetFound("a");
            m.TargetFound("b");
            GameObject shown = StageManager.Instance.stage.GetComponentInChildren<Handler>().gameObject;
            Assert.Equal(LayerMask.NameToLayer("ARContent"), shown.layer);
            Assert.Equal(new[] { "a", "b" }, shown.GetComponent<Handler>().targets);
            m.TargetLost("a");
            Assert.Equal("card", StageManager.Instance.currentContent);
            m.TargetLost("b");
            Assert.Null(StageManager.Instance.currentContent);
        }
        finally { foreach (var g in objs) UnityEngine.Object.DestroyImmediate(g); GameManager.state = before; Engine.Step(); }
    }

    [Fact]
    public void EachTargetReportsOnceWhenSeveralDatabasesLoadAndAMissingOneStopsNoTracking()
    {
        Engine.Reset();
        // DataSet.Load reads QCAR/<name>.xml under this folder, which is taken from the test
        // output directory.
        Engine.StreamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        // VuforiaRuntime, CameraDevice and TrackerManager are static singletons. InitVuforia
        // returns at once if an earlier test already initialized it, so the camera is started
        // explicitly, since See needs it active.
        VuforiaRuntime.Instance.InitVuforia();
        CameraDevice.Instance.Start();
        var found = new List<string>();
        GameObject go = Made("GlobalTracker", g => { var t = g.AddComponent<GlobalTracker>();
            // "Missing" has no file, so its load fails, and the test expects the other two
            // databases to be tracked anyway.
            t.permanentDatabases = new List<string> { "Case0", "Case1", "Missing" }; t.caseDatabases = new List<CaseDatabase>(); });
        try
        {
            // One step lets the GlobalTracker load and activate its databases before the handler
            // is added.
            Engine.Step();
            GlobalTracker.Instance.onTrackableFound += n => found.Add(n);
            // See returns true only when the camera and the ObjectTracker are running and the
            // target is in an active dataset.
            Assert.True(VuforiaDevice.See("target_case0"));
            Assert.True(VuforiaDevice.See("target_case1"));
            // Each name appears once, even though both databases were activated into the same
            // tracker.
            Assert.Equal(new[] { "target_case0", "target_case1" }, found);
        }
        finally { VuforiaDevice.Lose("target_case0"); VuforiaDevice.Lose("target_case1"); UnityEngine.Object.DestroyImmediate(go); }
    }
}
