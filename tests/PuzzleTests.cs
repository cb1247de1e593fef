/*
 * Plays the back room's puzzles as HostRun scripts that open the office and walk through the back
 * door. Each test then checks the printed screens, the "look" lines and the State saved for each
 * item in the session's save file. One rule test builds the iron-painting component by hand: it
 * keeps the object inactive while it sets a private sprite field, then checks which atlas pixels
 * the eraser changes.
 */
using System.Linq;
using SELVARIA.Proto;
using SELVARIA.Toolkit;
using UnityEngine;
using Xunit;

// The gate puzzle, the vault dial, the iron painting, the book viewer and the small room effects of the
// back room (off Archer's office), run from the host as a player would.
public class PuzzleHostTests
{
    /// <summary>
    /// The shared walk: wait for the menu, open the office, then take the back door, with each
    /// "wait 8" giving a room change time to finish.
    /// </summary>
    static readonly string[] ToHall = { "wait 5", "tap ArchersOfficeCard/OpenButton", "wait 8", "tap BackDoor", "wait 8" };

    /// <summary>
    /// Appends a test's own commands to the walk, so screen indices count only the screens taken
    /// after arriving in the hall.
    /// </summary>
    static string[] Script(params string[] commands) => ToHall.Concat(commands).ToArray();

    /// <summary>
    /// Reads an item's saved State column; the tests compare it with the expected state of each
    /// item after their sequence.
    /// </summary>
    static int State(HostRun run, string item) =>
        new SQLite.SQLiteConnection(System.IO.Path.Combine(run.Data, "archerpi")).ExecuteScalar<int>("select State from PlayerDataEntry where Name = ?", item);

    [Fact]
    public void GateOpensByTapGivenKeyAndItselfThenGoesBackToTheHall()
    {
        var run = new HostRun();
        // Screens: 0 after tapping the locked gate, 1 just after the key is dropped on it, 2 and 3
        // while the reward and opening messages play, 4 after the tap that ends the last bubble,
        // and 5 after the wait that follows.
        string output = run.Run(Script("tap GateDoor", "wait 8", "tap Gate", "wait 1", "screen", "wait 8",
            "drag gate_key/Item Gate", "wait 1", "screen", "wait 3", "screen", "wait 5", "screen", "tap Gate", "wait 0.5", "screen", "wait 8", "screen", "look Grid/gate_key"));
        Assert.Contains("text Bubble/MessageText: The gate rattles", HostRun.Screen(output, 0));
        Assert.Contains("text Bubble/MessageText: The key turns.", HostRun.Screen(output, 1));
        Assert.Contains("text Bubble/MessageText: Behind the bars: a coin and a medal.", HostRun.Screen(output, 2));   // read before the gate opens
        Assert.Contains("image GotItem/Icon: icon_medal", HostRun.Screen(output, 2));  // the reward has its icons (the coin came first)
        Assert.Contains("The gate swings open.", HostRun.Screen(output, 3));
        Assert.Contains("room gate_room", HostRun.Screen(output, 3));          // the auto gate holds for the messages
        Assert.DoesNotContain("fade", HostRun.Screen(output, 3));
        Assert.Contains("room puzzle_hall", HostRun.Screen(output, 4));       // its bubble (begun as the last one ended) took the tap and ended
        Assert.Contains("room puzzle_hall", HostRun.Screen(output, 5));
        Assert.Contains("look Grid/gate_key: not shown", output);                      // the used key at its invisible state: no slot
        Assert.Equal(3, State(run, "gate_lock"));
        Assert.Equal(2, State(run, "medal"));
        Assert.Equal(0, State(run, "coin"));
    }

    [Fact]
    public void LeavingTheGateDuringItsMessageStillAdvancesIt()
    {
        var run = new HostRun();
        // Back comes 0.3 seconds after the tap, while the gate's message is still showing. On
        // return the lock has still moved to state 1, and the key is still held at state 0.
        string output = run.Run(Script("tap GateDoor", "wait 8", "tap Gate", "wait 0.3", "back", "wait 8", "tap GateDoor", "wait 8", "screen"));
        Assert.Contains("room gate_room", HostRun.Screen(output, 0));
        Assert.Equal(1, State(run, "gate_lock"));
        Assert.Equal(0, State(run, "gate_key"));
    }

    [Fact]
    public void VaultDialTicksLocksNumbersAndOpens()
    {
        var run = new HostRun();
        // Dragging DialN to DialE and back turns the dial; screens 1, 2 and 3 follow the first,
        // second and third drags. The camera is looked at before and after.
        string output = run.Run(Script("tap VaultDoor", "wait 8", "look RoomCamera", "screen", "drag DialN DialE", "wait 0.5", "screen",
            "drag DialE DialN", "wait 0.5", "screen", "drag DialN DialE", "wait 0.5", "screen", "look RoomCamera"));
        Assert.Contains("look Pivot/RoomCamera: at (0.0, 0.0, -10.0)", output);
        Assert.Contains("thing Dial", HostRun.Screen(output, 0));
        Assert.Contains("sound safe_tick", HostRun.Screen(output, 1));
        Assert.DoesNotContain("safe_locked", HostRun.Screen(output, 1));
        Assert.Contains("sound safe_locked", HostRun.Screen(output, 2));
        Assert.DoesNotContain("thing Dial", HostRun.Screen(output, 3));
        // After the vault opens, the camera has moved back from z -10 to -17.
        Assert.Contains("look Pivot/RoomCamera: at (0.0, 0.0, -17.0)", output);
        Assert.Equal(1, State(run, "vault"));
    }

    [Fact]
    public void IronErasesThePaintingAndTheRewardLeavesThisRoomsCameraAlone()
    {
        var run = new HostRun();
        // The vault room is visited (and left) first: its reward later must not reconfigure the painting room's camera.
        string output = run.Run(Script("tap VaultDoor", "wait 8", "back", "wait 8", "tap Iron", "wait 8", "tap PaintingDoor", "wait 8",
            "drag Grid/gate_room Grid/coin", "drag lamp/Item Frame", "wait 8", "screen",                                   // swipes bring the slots on screen
            "drag Grid/gate_room Grid/archer_desk", "drag Grid/coin Grid/gate_room", "drag iron/Item Frame", "wait 1", "screen", "wait 8",
            "look Painting", "drag Painting NE", "look Painting", "drag Eraser NW", "drag Eraser NE", "wait 2", "screen", "look RoomCamera", "wait 3", "screen"));
        Assert.Contains("thing Frame", HostRun.Screen(output, 0));   // another item leaves the trigger in place
        Assert.DoesNotContain("thing Eraser", HostRun.Screen(output, 0));
        Assert.Contains("thing Eraser", HostRun.Screen(output, 1));
        Assert.Contains("Let's iron out", HostRun.Screen(output, 1));
        // Collects the "look Painting" lines taken before and after the drag on the painting;
        // Multiline lets ^ match at each line start.
        var painting = System.Text.RegularExpressions.Regex.Matches(output, @"^look \S*Painting: at \S+ \S+ \S+", System.Text.RegularExpressions.RegexOptions.Multiline);
        Assert.Equal(painting[0].Value, painting[1].Value);   // only the eraser drags, not the painting under it
        Assert.Contains("text Bubble/MessageText: Under the wrinkles: the vault's combination.", HostRun.Screen(output, 2));
        // Takes the rest of the first camera look line, taken after the combination is revealed,
        // to check the camera is still orthographic.
        Assert.Contains("orthographic", output.Split("look Pivot/RoomCamera")[1].Split('\n')[0]);
        Assert.DoesNotContain("thing Painting", HostRun.Screen(output, 3));
        Assert.Equal(1, State(run, "vault"));
        Assert.Equal(1, State(run, "medal"));
    }

    [Fact]
    public void BookOpensOverTheRoomTurnsZoomsClosesAndReopensAtPageOne()
    {
        // Screens: 0 after opening the book, 1 after one page turn, 2 after back, 3 after
        // reopening. The pinch by 3 is cut to the zoom limit.
        string output = new HostRun().Run(Script("wait 1", "tap Book", "wait 2", "screen", "tap NextPage", "wait 1", "screen",
            "pinch Page 3", "look Page", "back", "wait 8", "screen", "tap Book", "wait 2", "screen"));
        string open = HostRun.Screen(output, 0), next = HostRun.Screen(output, 1), closed = HostRun.Screen(output, 2), again = HostRun.Screen(output, 3);
        Assert.Contains("fade Black", open);
        Assert.Contains("text NextPage/Label: NEXT", open);
        Assert.DoesNotContain("PREV", open);
        Assert.DoesNotContain("Thick as a brick", open);   // the viewer stops the tap: no default tap message
        Assert.Contains("text PrevPage/Label: PREV", next);
        Assert.Contains("sound page_turn", next);
        Assert.Contains("look PageView/Page: at (540.0, 1008.0, 0.0) scale (2.0, 2.0, 2.0)", output);   // maxZoom 2
        Assert.Contains("room puzzle_hall", closed);
        Assert.DoesNotContain("NEXT", closed);
        Assert.Contains("text NextPage/Label: NEXT", again);
        Assert.DoesNotContain("PREV", again);
    }

    [Fact]
    public void SmallEffectsRunInTheHall()
    {
        // The look lines come in order: two of Frog 0.1 seconds apart, Book, two of Tadpole three
        // seconds apart, then five of Candle 0.4 seconds apart. The indices below rely on that
        // order.
        string output = new HostRun().Run("wait 5", "tap ArchersOfficeCard/OpenButton", "wait 8", "tap BackDoor", "wait 0.6", "look Frog",
            "wait 0.1", "look Frog", "wait 8", "screen", "look Book", "look Tadpole", "wait 3", "look Tadpole",
            "look Candle", "wait 0.4", "look Candle", "wait 0.4", "look Candle", "wait 0.4", "look Candle", "wait 0.4", "look Candle",
            "tap Switch", "wait 1", "screen");
        // Keeping only the "look " lines means the screen dumps between them do not shift the
        // indices.
        var looks = output.Split('\n').Where(l => l.StartsWith("look ")).ToArray();
        Assert.Contains("scale (0.8, 0.8, 0.8)", looks[0]);   // BounceOnAR: up from 0.1 ...
        Assert.Contains("scale (1.2, 1.2, 1.2)", looks[1]);   // ... past 1.2, then back to 1
        Assert.Contains("outline RGBA(1.000, 0.922, 0.016, 1.000)", looks[2]);   // SpriteOutline
        Assert.NotEqual(looks[3].Split(" scale")[0], looks[4].Split(" scale")[0]);   // TadpoleController swims
        // Skip(5) leaves the five candle lines. More than one distinct alpha over those 1.6
        // seconds shows the value changed.
        Assert.True(looks.Skip(5).Select(l => l.Split("alpha")[1]).Distinct().Count() > 1);   // Flicker fades in and out
        string before = HostRun.Screen(output, 0), after = HostRun.Screen(output, 1);
        Assert.Contains("anim Dancer: dance", before);   // ResetSpine
        Assert.Contains("thing LightOn", before);
        Assert.DoesNotContain("thing LightOff", before);
        Assert.Contains("thing LightOff", after);   // TappedToggleObjects
        Assert.DoesNotContain("thing LightOn", after);
    }
}

public class PuzzleRuleTests
{
    [Fact]
    public void ErasingAtTheSpritesEdgeLeavesTheNeighbouringAtlasPixels()
    {
        Engine.Reset();
        // The scene needs a RoomCamera object with a Camera before the room component wakes.
        new GameObject("RoomCamera").AddComponent<Camera>();
        // A 128 by 64 atlas whose left 64 columns are the sprite below, so column 64 and beyond
        // belong to a neighbour.
        var atlas = new Texture2D(128, 64);
        // Every pixel starts opaque white, so any alpha below 1 marks an erased pixel.
        for (int x = 0; x < 128; x++) for (int y = 0; y < 64; y++) atlas.SetPixel(x, y, Color.white);
        var painting = new GameObject("Painting");
        var rend = painting.AddComponent<SpriteRenderer>();
        painting.AddComponent<MeshCollider>();
        painting.transform.localScale = new Vector3(2, 2, 1);
        var eraser = new GameObject("Eraser");
        eraser.AddComponent<SpriteRenderer>();
        eraser.AddComponent<DragObject>().gameObjectToDrag = eraser;
        var room = new GameObject("Room");
        room.SetActive(false);   // fields set before Awake, as the inspector would
        var iron = room.AddComponent<AG803_Iron_Painting>();   // the left half of the atlas is the painting
        // The sprite's rect is (0, 0, 64, 64) with a centre pivot. The eraser's hits must stay
        // within it even where the atlas continues past its right edge.
        typeof(AG803_Iron_Painting).GetField("wrinkledPaintingSprite", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .SetValue(iron, Sprite.Create(atlas, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f)));
        iron.wrinkledPainting = painting;
        iron.eraserObj = eraser;
        iron.usedWithColliderObj = new GameObject("Frame");
        room.SetActive(true);
        eraser.SetActive(true);
        eraser.transform.position = new Vector3(0.99f, 0, -0.5f);   // at the painting's right edge
        // A fifth of a second lets the eraser's updates run before the texture is read.
        Engine.RunSeconds(0.2f);
        var block = new MaterialPropertyBlock();
        rend.GetPropertyBlock(block);
        // The erased pixels are read from the texture set on the renderer's property block, not
        // from the atlas.
        var copy = (Texture2D)block.GetTexture("_MainTex");
        Assert.True(copy.GetPixel(63, 32).a < 1);   // erased up to the sprite's last column
        Assert.Equal(1f, copy.GetPixel(64, 32).a);   // the next sprite in the atlas untouched
    }
}
