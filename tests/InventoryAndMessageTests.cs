/*
 * Checks the inventory drawer, item use, messages, tooltips and item and achievement pop-ups. The
 * job tests share two scripted host sessions. Each is held in a Lazy, so its script runs once, on
 * the first test that reads it, and every later test reads the same output. Office(n) and
 * Client(n) cut the nth "screen" dump out of that output. The rule tests instead call components
 * directly after resetting the engine, and record which message ids GameManager announces.
 */
using System;
using System.Collections.Generic;
using SELVARIA;
using SELVARIA.Toolkit;
using SELVARIA.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Issue 8's jobs through the host: two player sessions, each checked by the jobs it covers.</summary>
public class InventoryAndMessageJobTests
{
    // Case 0: the office, the desk's photo into the drawer, the lamp's slot to its close-up (a tooltip
    // over the photo's slot), the photo dropped on nothing, then on the lamp (an achievement).
    static readonly Lazy<string> office = new Lazy<string>(() => new HostRun().Run("wait 5", "tap ArchersOfficeCard/OpenButton", "wait 8",
        "tap Grid/archer_nexus", "wait 0.1", "screen",                                           // 0: own room's slot is locked
        "tap Desk", "wait 8", "tap Photo", "wait 0.5", "screen",                                  // 1: photo collected
        "wait 3", "tap Grid/lamp", "wait 2", "screen",                                            // 2: lamp close-up, tooltip
        "wait 8", "drag photo MenuButton", "wait 1", "screen",                                  // 3: dropped on nothing
        "look Grid/photo", "look photo/Item",                                                     // the slot and its icon after the drop
        "drag photo LampCloseUp", "wait 0.5", "screen", "wait 1.5", "screen"));                   // 4, 5: used on the lamp

    // Case 1: the client's close-up from her slot: she greets by her state, a tap waves, nods, thanks.
    static readonly Lazy<string> client = new Lazy<string>(() => new HostRun().Run("wait 5", "tap NextButton", "wait 1",
        "tap EpisodeCard/OpenButton", "wait 2", "tap RoomButton", "wait 10", "screen",           // 0: lobby
        "tap Grid/client", "wait 2", "screen", "wait 6",                                          // 1: greeting
        "tap Client", "wait 0.6", "screen", "wait 3.4", "screen", "wait 3", "screen", "wait 10", "screen")); // 2-5

    /// <summary>
    /// HostRun.Screen picks the nth "screen" dump in script order, so the office script yields
    /// dumps 0 to 5, as its trailing comments number them; inserting a "screen" command shifts
    /// every later index.
    /// </summary>
    static string Office(int n) => HostRun.Screen(office.Value, n);
    static string Client(int n) => HostRun.Screen(client.Value, n);

    // Issue 21: the drawer is as wide as its slots; it scrolls the gate's new key onto the screen, and swipes bring the first slots back.
    // Issue 25: scrolled again, then case 1 chosen from the menu: its drawer shows its first slots.
    [Fact]
    public void TheDrawerScrollsToANewItemAndASwipeScrollsItBack()
    {
        // Opens the gate to get its key, then swipes the drawer with drags between slots, switches
        // to case 1 from the menu and taps its lobby slot; "look" lines record where a slot sits
        // at that moment.
        string o = new HostRun().Run("wait 5", "tap ArchersOfficeCard/OpenButton", "wait 8", "tap BackDoor", "wait 8", "tap GateDoor", "wait 8", "tap Gate", "wait 8",
            "look Grid/gate_key", "tap Grid/archer_nexus", "drag Grid/vault_room Grid/medal", "drag Grid/lamp Grid/vault_room", "look Grid/archer_nexus",
            "drag Grid/lamp Grid/archer_nexus", "tap MenuButton", "wait 3", "tap NextButton", "wait 1", "tap EpisodeCard/OpenButton", "wait 2", "tap RoomButton", "wait 8",
            "look Grid/client", "tap heiress_lobby", "wait 8", "screen");
        // Takes the first coordinate from the gate key's "look" line and parses it with the
        // invariant culture, so a locale that uses a decimal comma cannot break the parse.
        float keyX = float.Parse(System.Text.RegularExpressions.Regex.Match(o, @"look Grid/gate_key: at \(([-\d.]+),").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
        // The key slot's x lies inside this band, which shows the drawer scrolled it into view.
        Assert.InRange(keyX, 90, 990);
        // Right after the scroll to the key, the first slot is off the screen, so tapping it is
        // reported as an error.
        Assert.Contains("error: Grid/archer_nexus is not on the screen", o);
        // After the drags, the first slot is back at the same position that case 1's first slot is
        // given on a fresh drawer.
        Assert.Contains("look Grid/archer_nexus: at (110.0, 108.0, 0.0)", o);
        Assert.Contains("look Grid/client: at (110.0, 108.0, 0.0)", o);
        Assert.Contains("room heiress_lobby", HostRun.Screen(o, 0));
    }

    [Fact]
    public void DrawerListsTheCasesItemsWithHeaderAndHighlightsTheNewOne()
    {
        Assert.Contains("text Inventory/CaseName: Archer's Office", Office(0));
        Assert.Contains("image archer_nexus/Item: icon_archer_nexus", Office(0));
        Assert.Contains("image lamp/Item: icon_lamp", Office(0));
        // An item the player does not own keeps its slot but gets no icon.
        Assert.DoesNotContain("image photo/Item", Office(0));                     // not owned: no icon
        Assert.Contains("image photo/Item: icon_photo", Office(1));
        Assert.Contains("image photo/Highlight: slot_highlight", Office(1));     // unseen
        Assert.Contains("text Inventory/CaseName: EPISODE 1 / THE MISSING HEIRESS", Client(0));
    }

    [Fact]
    public void TappingASlotShowsItsRoomButNotTheRoomAlreadyShown()
    {
        // Tapping the slot of the room already shown changes nothing, so no fade is logged.
        Assert.DoesNotContain("fade", Office(0));
        Assert.Contains("room archer_nexus", Office(0));
        Assert.Contains("room lamp", Office(2));
        Assert.Contains("thing LampCloseUp", Office(2));
    }

    [Fact]
    public void DraggingAnItemOntoAnObjectUsesItAndOntoNothingDoesNot()
    {
        Assert.DoesNotContain("Under the lamp", Office(3));                       // dropped on nothing: not used
        Assert.Contains("image photo/Highlight: slot_highlight", Office(3));
        Assert.Contains("image photo/Item: icon_photo", Office(3));                // slid back: the icon is in its slot again
        // The lazy ".*?" captures only the first parenthesised coordinate triple after the slot's
        // "look" entry.
        var slotAt = System.Text.RegularExpressions.Regex.Match(office.Value, @"look Grid/photo: at (\(.*?\))").Groups[1].Value;
        // The icon stands at its slot's own position after the drop on nothing, so it slid back
        // rather than staying where it was dropped.
        Assert.Contains("look photo/Item: at " + slotAt, office.Value);
        Assert.DoesNotContain("image photo/Highlight", Office(4));              // used: seen
        Assert.Contains("text Bubble/MessageText: Under the lamp: a name on the back of the photo.", Office(5));
        // Neither dump after the use shows the lamp's other line, so only the photo-on-lamp
        // message played.
        Assert.DoesNotContain("Archer won't fix the lamp.", Office(4) + Office(5));
    }

    [Fact]
    public void MessagesShowWithTheSpeakersIconByStateAndFollowTheirChain()
    {
        Assert.Contains("text Bubble/MessageText: My daughter is missing.", Client(1));
        Assert.Contains("image MessagePopup/Image: icon_client", Client(1));
        Assert.Contains("text Bubble/MessageText: Thank you for listening, detective.", Client(3));
        Assert.Contains("text Bubble/MessageText: She left with a man in a grey coat.", Client(4));
        Assert.DoesNotContain("Bubble", Client(5));
    }

    [Fact]
    public void TheClientIdlesTalksWavesAndIdlesByHerNewState()
    {
        Assert.Contains("anim Client: talk + mouth", Client(1));
        Assert.Contains("anim Client: wave", Client(2));
        Assert.Contains("anim Client: talk", Client(3));
        Assert.Contains("anim Client: idle_glad", Client(5));
    }

    [Fact]
    public void TooltipsShowForAMessageTargetAndANotificationAndGoWhenTheirItemIsDragged()
    {
        Assert.Contains("text Wrapper/Text: Drag the photo onto the lamp.", Office(2));
        Assert.Contains("image tip_photo/TooltipHighlight: tooltip_ring", Office(2));
        Assert.DoesNotContain("Drag the photo", Office(3));
        Assert.Contains("text Wrapper/Text: Tap her again.", Client(3));           // the wave's Spine event
        Assert.DoesNotContain("Tap her again.", Client(1));
    }

    [Fact]
    public void ItemAndAchievementPopupsPlayOneAtATime()
    {
        Assert.Contains("sound got_item", Office(1));
        Assert.Contains("image GotItem/Icon: icon_photo", Office(1));
        Assert.Contains("alert PartialAchievementUnlockedAlert", Office(4));
        Assert.Contains("text Panel/AlertText1: Clue 1 of 2", Office(4));
        Assert.DoesNotContain("alert AchievementUnlockedAlert", Office(4));        // waits for the first pop-up
        Assert.Contains("alert AchievementUnlockedAlert", Office(5));
        Assert.Contains("sound achievement", Office(4));
    }
}

/// <summary>The rules the jobs rest on, called directly.</summary>
public class InventoryAndMessageRuleTests
{
    /// <summary>
    /// Records message ids in the order GameManager announces them while act runs. The handler is
    /// removed in finally, so a throwing act cannot leave it on the static event, where it would
    /// add ids during later tests.
    /// </summary>
    static List<string> Capture(Action act)
    {
        var ids = new List<string>();
        GameManager.OnMessageInvoked h = pkt => ids.Add(pkt.msg.id);
        GameManager.onMessageInvoked += h;
        try { act(); } finally { GameManager.onMessageInvoked -= h; }
        return ids;
    }

    static void Fresh() { Engine.Reset(); System.IO.Directory.CreateDirectory(Engine.PersistentDataPath); }   // PlayerManager opens its save there

    /// <summary>
    /// Removes any entry with this name before adding, so exactly one entry per name remains and a
    /// second call changes the state. For example, Own("j8_ring", 1) after Own("j8_ring", 0) leaves
    /// only state 1.
    /// </summary>
    static void Own(string name, int state) { PlayerManager.items.RemoveAll(i => i.name == name); PlayerManager.items.Add(new PlayerDatum(name, state, 0, 0, LibraryItemType.Item)); }

    /// <summary>
    /// A "used" message whose text equals its id; context is the held item and target the object,
    /// and a null target leaves the target unset.
    /// </summary>
    static MessageDef Def(string id, string context, string target) => new MessageDef { id = id, action = "used", context = context, target = target, text = id };

    [Fact]
    public void UsingAnItemOnAnObjectPicksTheMostSpecificUsedMessageForTheHeldItem()
    {
        Fresh();
        Own("j8_key", 0); Own("j8_door", 0);
        // Three candidates for the key on the door: one naming both, one naming only the key, and
        // one whose context is the door itself.
        foreach (var m in new[] { Def("j8_key_on_door", "j8_key", "j8_door"), Def("j8_key_any", "j8_key", null), Def("j8_door_as_item", "j8_door", null) })
            MessageManager.AddMessage(m);
        var door = new GameObject("Door");
        // The object is inactive while the component is added, so Unity delays Awake and OnEnable
        // until itemName is set.
        door.SetActive(false);
        var it = door.AddComponent<Interactable>();    // no listeners: the used message falls back to the generator
        it.itemName = "j8_door";
        door.SetActive(true);
        // The definition naming both the key and the door wins over the key-only one, and it is
        // announced once.
        Assert.Equal(new[] { "j8_key_on_door" }, Capture(() => it.OnUsed("j8_key")));   // once
        // Adding a definition with an existing id replaces it, as the next assertion shows: the
        // key-only message is now the best match.
        MessageManager.AddMessage(Def("j8_key_on_door", "j8_key", "j8_other"));    // no longer matches the target
        Assert.Equal(new[] { "j8_key_any" }, Capture(() => MessageGenerator.OnItemUsedWith("j8_key", "j8_door")));
        // For an object name no item is registered under, nothing is announced.
        Assert.Empty(Capture(() => MessageGenerator.OnItemUsedWith("j8_key", "j8_unknown")));
    }

    [Fact]
    public void ConditionalMessageSaysTheFirstForAMissingItemOneByStateAndNothingPastItsList()
    {
        Fresh();
        PlayerManager.items.RemoveAll(i => i.name == "j8_ring");
        var go = new GameObject("Cond");
        go.SetActive(false);
        var c = go.AddComponent<ConditionalMessage>();
        c.itemName = "j8_ring";
        // Selection traced: a missing item picks index 0; state 0 picks index 1; state 1 would
        // need index 2, which is past this two-entry list, so nothing is said.
        c.messages = new[] { new MessageDef { id = "j8_none", text = "a" }, new MessageDef { id = "j8_s0", text = "b" } };
        go.SetActive(true);
        Assert.Equal(new[] { "j8_none" }, Capture(c.ResetContent));
        Own("j8_ring", 0);
        Assert.Equal(new[] { "j8_s0" }, Capture(c.ResetContent));
        Own("j8_ring", 1);
        Assert.Empty(Capture(c.ResetContent));
    }

    [Fact]
    public void TooltipsKeepOneAnchorAndFollowMessagesAfterADisableAndEnable()
    {
        Engine.Reset();
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        canvas.AddComponent<Canvas>();
        var mdmGo = new GameObject("Messages", typeof(RectTransform));
        mdmGo.transform.SetParent(canvas.transform, false);
        mdmGo.AddComponent<Image>();
        var mdm = mdmGo.AddComponent<MessageDisplayManager>();
        var target = new GameObject("Target", typeof(RectTransform));
        target.transform.SetParent(canvas.transform, false);
        var tipsGo = new GameObject("Tips", typeof(RectTransform));
        tipsGo.transform.SetParent(canvas.transform, false);
        tipsGo.SetActive(false);
        var tips = tipsGo.AddComponent<ToolTip>();
        tips.tooltipItems = new List<TooltipItem> { new TooltipItem { name = "tip", message = "hi", targetTransform = (RectTransform)target.transform } };
        // The pop-up prefab holds a TooltipBehavior and a Wrapper/Text child, the same path the
        // job tests read a tooltip's text from.
        tips.popup = Engine.CreatePrefab("Popup", p => {
            p.AddComponent<RectTransform>();
            p.AddComponent<TooltipBehavior>();
            var w = new GameObject("Wrapper", typeof(RectTransform));
            w.transform.SetParent(p.transform, false);
            var t = new GameObject("Text", typeof(RectTransform));
            t.transform.SetParent(w.transform, false);
            t.AddComponent<Text>();
        });
        try
        {
            // One step after the first enable, the tips are disabled and enabled again to check
            // that the re-enable adds no second anchor.
            tipsGo.SetActive(true);
            Engine.Step();
            tipsGo.SetActive(false);
            tipsGo.SetActive(true);
            // Only the "dummy" anchor child exists before any message arrives.
            Assert.Equal(1, tipsGo.transform.childCount);
            Assert.NotNull(tipsGo.transform.FindChild("dummy"));
            // A case 0 message targeting the item named "tip" creates a child with that name.
            mdm.onMessageDisplayed(new MessagePacket { msg = new MessageDef { id = "m", caseId = 0, target = "tip", text = "x" } });
            Assert.NotNull(tipsGo.transform.FindChild("tip"));
            // The same target in a case 1 message adds nothing, so the children stay at two: the
            // dummy and "tip".
            mdm.onMessageDisplayed(new MessagePacket { msg = new MessageDef { id = "m2", caseId = 1, target = "tip", text = "x" } });
            Assert.Equal(2, tipsGo.transform.childCount);                                     // only case 0 messages drive tooltips
        }
        finally { UnityEngine.Object.DestroyImmediate(canvas); }   // OnDisable drops its GameManager listeners (Engine.Reset does not)
    }
}
