using SELVARIA;
using SELVARIA.Toolkit;
using UnityEngine;
using Xunit;

// Issue 7: rooms (moving, tapping, collecting, designer events, room states, the guide, the camera).
public class RoomJobTests
{
    static readonly string[] Office = { "wait 5", "tap ArchersOfficeCard/OpenButton", "wait 8" };
    static readonly string[] OpenSafe = { "tap Closet", "wait 8", "tap Key", "wait 2", "tap Safe" };

    static string Run(HostRun h, params string[] more) => h.Run(Concat(Office, more));
    static string[] Concat(params string[][] parts) => System.Linq.Enumerable.ToArray(System.Linq.Enumerable.SelectMany(parts, p => p));

    [Fact]
    public void ActionDoorGoesToTheClosetAndBackGoesToTheParentRoom()
    {
        var h = new HostRun();
        string o = Run(h, "tap Closet", "wait 0.2", "screen", "wait 8", "screen", "back", "wait 8", "screen");
        Assert.Contains("fade ", HostRun.Screen(o, 0));
        Assert.Contains("room archer_closet", HostRun.Screen(o, 1));
        Assert.Contains("thing Safe", HostRun.Screen(o, 1));
        Assert.DoesNotContain("fade", HostRun.Screen(o, 1));
        Assert.Contains("room archer_nexus", HostRun.Screen(o, 2));
        // the room left last is saved as the last item: a restart opens the office again
        Assert.Contains("room archer_nexus", HostRun.Screen(h.Run("wait 5", "tap RoomButton", "wait 8", "screen"), 0));
        // the door of Interactable.goToRoom: after the fade-in the room's enter message
        Assert.Contains("text Bubble/MessageText: The desk. Papers everywhere.", HostRun.Screen(Run(new HostRun(), "tap Desk", "wait 3", "screen"), 0));
    }

    // Issue 17: the lamp's close-up names the office as its parent (GoBackToRoom): back goes there, not to the desk it was
    // opened from; after a restart into the close-up the on-screen back button goes there too.
    [Fact]
    public void BackInARoomWithAParentRoomGoesToTheParent()
    {
        var h = new HostRun();
        Assert.Contains("room archer_nexus", HostRun.Screen(Run(h, "tap Desk", "wait 8", "tap Grid/lamp", "wait 8", "back", "wait 8", "screen", "tap Grid/lamp", "wait 8"), 0));
        string o = h.Run("wait 5", "tap RoomButton", "wait 8", "screen", "tap BackButton", "wait 8", "screen");
        Assert.Contains("room lamp", HostRun.Screen(o, 0));
        Assert.Contains("room archer_nexus", HostRun.Screen(o, 1));
    }

    // Issue 17: the safe's listener takes the key, so no "used" message comes before its own.
    [Fact]
    public void TheRightItemOnAnObjectGivesOnlyTheListenersMessage()
    {
        string o = Run(new HostRun(), "tap Closet", "wait 8", "tap Key", "wait 2", "drag closet_key/Item Safe", "wait 0.3", "screen", "wait 1", "screen");
        Assert.DoesNotContain("MessageText: That do", HostRun.Screen(o, 0));   // "That doesn't go there." typing out
        Assert.Contains("text Bubble/MessageText: The safe swings open.", HostRun.Screen(o, 1));
    }

    [Fact]
    public void TapGivesTheListenersAnswerOrTheItemsTapMessage()
    {
        string o = Run(new HostRun(), "tap Lamp", "wait 1", "screen", "wait 8", "tap Closet", "wait 8", "tap Safe", "wait 1", "screen");
        Assert.Contains("The lamp has seen better days.", HostRun.Screen(o, 0));
        Assert.Contains("Locked.", HostRun.Screen(o, 1));
        Assert.DoesNotContain("Nothing interesting", HostRun.Screen(o, 1));
    }

    [Fact]
    public void CollectedKeyIsSavedHeardAndStaysHidden()
    {
        var h = new HostRun();
        string o = Run(h, "tap Closet", "wait 8", "tap Key", "wait 1", "screen", "back", "wait 8", "tap Closet", "wait 8", "screen");
        Assert.Contains("sound got_item", HostRun.Screen(o, 0));
        Assert.DoesNotContain("thing Key", HostRun.Screen(o, 0));
        Assert.DoesNotContain("thing Key", HostRun.Screen(o, 1));
        Assert.Contains("thing Safe", HostRun.Screen(o, 1));
        using var db = new SQLite.SQLiteConnection(System.IO.Path.Combine(h.Data, "archerpi"));
        Assert.Equal(1, db.ExecuteScalar<int>("select count(*) from PlayerDataEntry where Name = ?", "closet_key"));
    }

    [Fact]
    public void SafeOpensOnTheKeyAndTheBoxPlaysItsSequence()
    {
        string o = Run(new HostRun(), Concat(OpenSafe, new[] { "wait 1", "screen", "wait 12", "tap Box", "wait 3", "screen", "wait 10", "screen" }));
        string opened = HostRun.Screen(o, 0), box = HostRun.Screen(o, 1);
        Assert.Contains("sound page_turn", opened);                 // RoomStateExit 0
        Assert.Contains("The safe swings", opened);                  // RoomStateEnter 1 + RoomIsState
        Assert.Contains("sound target", box);                        // the spine event
        Assert.Contains("A note inside the box.", box);
        Assert.DoesNotContain("text Inventory/CaseName", box);   // Fullscreen hides the drawer
        Assert.DoesNotContain("thing Box", HostRun.Screen(o, 2));    // Reset action: note held, box hidden
    }

    [Fact]
    public void LeavingMidRunStillGivesTheNoteAndFreesTheDrawer()
    {
        string o = Run(new HostRun(), Concat(OpenSafe, new[] { "wait 12", "tap Box", "wait 0.5", "back", "wait 8", "screen", "tap Closet", "wait 8", "screen" }));
        Assert.Contains("room archer_nexus", HostRun.Screen(o, 0));
        Assert.Contains("text Inventory/CaseName", HostRun.Screen(o, 0));   // Fullscreen cleaned up: drawer back
        Assert.Contains("thing Poster", HostRun.Screen(o, 1));
        Assert.DoesNotContain("thing Box", HostRun.Screen(o, 1));
    }

    [Fact]
    public void TransitionRoomSwapsBehindBlackAndKeepsItsStage()
    {
        string o = Run(new HostRun(), Concat(OpenSafe, new[] { "wait 1", "screen", "wait 12", "back", "wait 8", "tap Closet", "wait 8", "screen" }));
        Assert.Contains("fade Black", HostRun.Screen(o, 0));
        Assert.Contains("thing Box", HostRun.Screen(o, 0));
        Assert.DoesNotContain("thing Safe", HostRun.Screen(o, 1));
        Assert.Contains("thing Poster", HostRun.Screen(o, 1));
        o = Run(new HostRun(), Concat(OpenSafe, new[] { "wait 0.1", "back", "wait 8", "screen" }));
        Assert.DoesNotContain("fade", HostRun.Screen(o, 0));   // left while its swap waits for black: the black screen goes
    }

    [Fact]
    public void GuideRunsTheTutorialThenTalks()
    {
        string o = Run(new HostRun(), "tap Archer", "wait 1", "screen", "wait 8", "tap Glass", "wait 1", "tap Archer", "wait 1", "screen", "wait 8",
            "tap Whiskey", "wait 8", "tap HelpButton", "wait 1", "screen", "wait 8", "tap Archer", "wait 8", "tap Archer", "wait 1", "screen");
        Assert.Contains("Find my rocks glass", HostRun.Screen(o, 0));
        Assert.Contains("Now pour me", HostRun.Screen(o, 1));
        Assert.Contains("Bring me that glass", HostRun.Screen(o, 2));
        Assert.Contains("Good work", HostRun.Screen(o, 3));
    }

    [Fact]
    public void PromoRoomHidesTheDrawerUntilItsStateIsTwo()
    {
        string o = Run(new HostRun(), Concat(OpenSafe, new[] { "wait 12", "tap Poster", "wait 8", "screen", "tap PromoSign", "wait 1", "screen", "wait 6", "screen" }));
        Assert.Contains("room promo_ar_room", HostRun.Screen(o, 0));
        Assert.DoesNotContain("text Inventory/CaseName", HostRun.Screen(o, 0));
        Assert.Contains("alert OpenBriefcaseAlert", HostRun.Screen(o, 1));
        Assert.Contains("room archer_closet", HostRun.Screen(o, 2));
        Assert.DoesNotContain("alert OpenBriefcaseAlert", HostRun.Screen(o, 2));   // Alert cleanup on leaving
    }
}

// The rules the designer's listeners rest on: conditions, and what runs when a run is cut short.
public class RoomRuleTests
{
    static void Fresh()
    {
        Engine.Reset();
        Engine.PersistentDataPath = System.IO.Directory.CreateTempSubdirectory("rooms").FullName;
        PlayerManager.items.Clear();
        foreach (var n in new[] { "key", "note", "closet" }) Library.AddItem(new LibraryItem { name = n, displayName = n, type = LibraryItemType.Item });
    }

    static GameConditionEntry Cond(string type, params string[] kv)
    {
        var c = new GameConditionEntry(type);
        for (int i = 0; i < kv.Length; i += 2) c.SetArg(kv[i], kv[i + 1]);
        return c;
    }

    [Fact]
    public void ItemAndStateConditionsReadThePlayersItems()
    {
        Fresh();
        PlayerManager.items.Add(new PlayerDatum("key", 1, 0));
        Assert.True(Cond("HasItem", "itemName", "key").Eval());
        Assert.False(Cond("NotHasItem", "itemName", "key").Eval());
        Assert.True(Cond("NotHasItem", "itemName", "note").Eval());
        Assert.True(Cond("HasItemState", "itemName", "key", "itemState", "1").Eval());
        Assert.False(Cond("HasItemState", "itemName", "key", "itemState", "0").Eval());
        Assert.True(Cond("NotHasItemState", "itemName", "key", "itemState", "0").Eval());
        Assert.True(Cond("NotHasItemState", "itemName", "note", "itemState", "1").Eval());
        PlayerManager.items.Clear();
    }

    [Fact]
    public void RoomIsStateReadsTheContextItemAndThrowsWithoutOne()
    {
        Fresh();
        PlayerManager.items.Add(new PlayerDatum("closet", 2, 0));
        var room = new GameObject("room");
        room.AddComponent<InteractionEventMessenger>().itemName = "closet";
        Assert.True(Cond("RoomIsState", "state", "2").Eval(room));
        Assert.False(Cond("RoomIsState", "state", "1").Eval(room));
        Assert.Throws<UnityException>(() => Cond("RoomIsState", "state", "2").Eval(new GameObject("bare")));
        room.GetComponent<InteractionEventMessenger>().itemName = "gone";
        Assert.Throws<UnityException>(() => Cond("RoomIsState", "state", "2").Eval(room));
        Assert.True(Cond("GameIsState", "state", ((int)GameManager.state).ToString()).Eval());
        PlayerManager.items.Clear();
    }

    static GameActionEntry Act(string type, params string[] kv)
    {
        var a = new GameActionEntry(type);
        for (int i = 0; i < kv.Length; i += 2) a.SetArg(kv[i], kv[i + 1]);
        return a;
    }

    // A run cut short (the room left): finished actions are cleaned up, the ones not yet started only
    // get Exit (Trigger fires its event there), and the one running is dropped.
    [Fact]
    public void LeavingMidRunCleansFinishedActionsAndExitsTheRest()
    {
        Engine.Reset();
        var other = new GameObject("other");
        other.AddComponent<BoxCollider>().enabled = false;
        other.AddComponent<InteractionEventMessenger>();
        var answer = other.AddComponent<GameEventListener>();
        answer.evt = new GameEventEntry("Custom");
        answer.evt.SetArg("name", "bell");
        answer.actions.Add(Act("EnableCollider", "enabled", "1"));

        var go = new GameObject("listener");
        go.AddComponent<BoxCollider>();
        var l = go.AddComponent<GameEventListener>();
        l.evt = new GameEventEntry("Tapped") { args = new GamePropertyArg[0] };
        l.actions.Add(Act("EnableCollider", "enabled", "0"));
        l.actions.Add(Act("WaitSecs", "secs", "5"));
        l.actions.Add(Act("Trigger", "name", "bell"));
        Assert.True(l.HandleEvent(new GameEventEntry("Tapped")).success);
        Engine.RunSeconds(1);
        Assert.False(go.GetComponent<BoxCollider>().enabled);
        Assert.False(other.GetComponent<BoxCollider>().enabled);
        Assert.False(l.HandleEvent(new GameEventEntry("Tapped")).success);   // locked while running

        l.OnRoomExit();
        Assert.True(other.GetComponent<BoxCollider>().enabled);             // Trigger's Exit
        other.GetComponent<BoxCollider>().enabled = false;
        l.OnRoomExit();
        Assert.False(other.GetComponent<BoxCollider>().enabled);            // nothing left to exit
    }

    class OpeningCase : CaseAnimationController
    {
        public bool opened;
        public System.Collections.IEnumerator Open() { yield return WaitForAnim(); opened = true; }
    }

    // Issue 30: the open clip's event ends WaitForAnim, so the sequence goes on.
    [Fact]
    public void CaseAnimationGoesOnAfterTheOpenClipsEvent()
    {
        Engine.Reset();
        var go = new GameObject("case");
        var clip = new AnimationClip { name = "open", length = 1 };
        clip.AddEvent(new AnimationEvent { time = 1, functionName = "TriggerEvent", stringParameter = "opened" });
        go.AddComponent<Animator>().clips.Add(clip);
        var c = go.AddComponent<OpeningCase>();
        c.StartCoroutine(c.Open());
        Engine.RunSeconds(2);
        Assert.True(c.opened);
    }
}

// RoomManager.showRoom on the host's own game, in-process (no player path reaches these): a second call while a fade
// runs is refused, an unknown room throws, a room of another case switches the case first, then shows the room; the
// guide's fullscreen hold ends when it is disabled, and a fade to a room stops when room mode is left.
public class RoomShowRuleTests
{
    [Fact]
    public void ShowRoomRefusesDuringAFadeThrowsOnAnUnknownRoomAndSwitchesCaseFirst()
    {
        Engine.Reset();
        Engine.PersistentDataPath = System.IO.Directory.CreateTempSubdirectory("rooms").FullName;
        Engine.StreamingAssetsPath = System.IO.Path.Combine(System.AppContext.BaseDirectory, "StreamingAssets");
        Scenes.Register();   // the host's scenes and bundles
        Engine.LoadScene(Scenes.Boot);
        try
        {
            Engine.RunSeconds(5);
            PlayerManager.SetLastItem("archer_nexus");
            GameManager.changeState(GameState.Room, false);
            Engine.RunSeconds(8);
            var rooms = RoomManager.Instance;
            rooms.showRoom("archer_desk");
            rooms.showRoom("archer_closet");                         // refused: the fade to the desk runs
            Engine.RunSeconds(8);
            Assert.Equal("archer_desk", rooms.currentRoom);
            Assert.Throws<UnityException>(() => rooms.showRoom("no_such_room"));
            rooms.showRoom("heiress_lobby");                         // case 1's room: the case switches first
            Assert.Equal(1, PlayerManager.currentCase);
            Assert.Equal("heiress_lobby", PlayerManager.lastItem.name);
            Engine.RunSeconds(10);
            Assert.Equal("heiress_lobby", rooms.currentRoom);
            Assert.Equal(GameState.Room, GameManager.state);

            rooms.showRoom("client");
            GameManager.changeState(GameState.MainMenu);             // room mode left while the fade to the client runs
            Engine.RunSeconds(8);
            Assert.Null(rooms.currentRoom);
            Assert.Equal(SELVARIA.UI.Fader.FadeState.Clear, SELVARIA.UI.Fader.Instance.state);
            GameManager.changeState(GameState.Room, false);
            Engine.RunSeconds(8);

            // Issue 30: the guide hides the drawer for two seconds under a replayed intro; disabled within them (the
            // office left), it ends the hold.
            Archer_Nexus.RestartTutorial();
            rooms.showRoom("archer_nexus");
            var fullscreen = SELVARIA.UI.DrawerController.Instance.FullscreenLock;
            for (int i = 0; i < 300 && !fullscreen.Locked; i++) Engine.Step();
            Assert.True(fullscreen.Locked);
            GameObject.Find("Archer").SetActive(false);
            Engine.RunSeconds(3);
            Assert.False(fullscreen.Locked);
        }
        finally
        {
            foreach (var go in System.Linq.Enumerable.ToList(Engine.RootObjects())) Object.DestroyImmediate(go);   // OnDisable drops the static listeners
            Engine.Reset();
        }
    }
}

public class RoomCameraJobTests
{
    // A one-finger drag pans and a pinch zooms the room camera in Room; neither the closet's default origin nor another room's pan and zoom gives a jump; AR moves nothing.
    [Fact]
    public void DragPansAndPinchZoomsOnlyInRoomWithoutAJump()
    {
        string o = new HostRun().Run("wait 5", "tap ArchersOfficeCard/OpenButton", "wait 8", "tap Closet", "wait 8", "look RoomCamera", "pinch Safe 1.1", "look RoomCamera",
            "back", "wait 8", "drag Lamp Desk", "look Pivot", "pinch Desk 1.5", "look RoomCamera", "tap Closet", "wait 8", "pinch Safe 1.02", "look Pivot", "look RoomCamera", "back", "wait 8", "tap CameraButton", "wait 5", "look RoomCamera", "drag ARTitle RoomButton", "pinch ARTitle 1.5", "look RoomCamera");
        var at = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(System.Text.RegularExpressions.Regex.Matches(o, @"^look \S+: at \(([-\d.]+), ([-\d.]+), ([-\d.]+)\)", System.Text.RegularExpressions.RegexOptions.Multiline),
            m => new Vector3(float.Parse(m.Groups[1].Value), float.Parse(m.Groups[2].Value), float.Parse(m.Groups[3].Value))));
        Assert.Equal(-17, at[0].z);                                  // the closet: the default origin
        Assert.InRange(at[1].z, -17f, -16.5f);                       // its first pinch zooms a little, no jump towards -12
        Assert.NotEqual(Vector3.zero, at[2]);                       // back in the office a drag moved the pivot
        Assert.InRange(at[3].z, -16.9f, -16f);                       // and a pinch brought the camera closer
        Assert.Equal(Vector3.zero, at[4]);                           // the next room starts its gestures anew: no pan carried over
        Assert.InRange(at[5].z, -17f, -16.8f);                       // nor the office's zoom
        Assert.Equal(at[6], at[7]);                                  // AR: neither drag nor pinch moves the room camera
    }
}

// Job 4's Custom event from an animation event: the desk clock's tap enables the cuckoo, whose Animator plays its clip and
// calls UnityAnimEventHandler.Trigger("cuckoo") half a second in; the Custom listener shows its message.
public class RoomAnimEventJobTests
{
    [Fact]
    public void TheCuckoosClipEventRaisesTheCustomEventsMessage()
    {
        string o = new HostRun().Run("wait 5", "tap ArchersOfficeCard/OpenButton", "wait 8", "tap Desk", "wait 8", "tap Clock", "wait 0.3", "screen", "wait 1", "screen");
        Assert.Contains("thing Cuckoo", HostRun.Screen(o, 0));
        Assert.DoesNotContain("Bubble", HostRun.Screen(o, 0));                   // not yet at the event's time, and no default tap message
        Assert.Contains("text Bubble/MessageText: Cuckoo!", HostRun.Screen(o, 1));
    }
}

// Job 6's SkipTutorial, on the office card next to RESTART TUTORIAL: the office opens past the tutorial.
public class GuideSkipJobTests
{
    [Fact]
    public void SkipTutorialGrantsTheGlassAndTheGuideTalks()
    {
        var h = new HostRun();
        string o = h.Run("wait 5", "tap ArchersOfficeCard/SkipTutorialButton", "wait 1", "tap ArchersOfficeCard/OpenButton", "wait 8", "screen", "tap Archer", "wait 1", "screen");
        Assert.Contains("room archer_nexus", HostRun.Screen(o, 0));
        Assert.DoesNotContain("thing Glass", HostRun.Screen(o, 0));              // granted as found
        Assert.Contains("Archer: Good work", HostRun.Screen(o, 1));               // random talk, not the tutorial step
        using var db = new SQLite.SQLiteConnection(System.IO.Path.Combine(h.Data, "archerpi"));
        Assert.Equal(1, db.ExecuteScalar<int>("select State from PlayerDataEntry where Name = ?", "archer_nexus"));
    }
}
