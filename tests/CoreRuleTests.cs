/*
 * Unit tests for three parts of the core. The first is the holder set of FirstInLastOutLock. The
 * second is GameManager's state change, which waits in Transition until the TransitionLock is
 * free. The third is Library's icon fallback and the release of other cases' assets. The assembly
 * attribute turns off parallel test runs because these tests and the others share static engine,
 * manager and library state.
 */
using System.Collections.Generic;
using SELVARIA;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FirstInLastOutLockTests
{
    [Fact]
    public void HoldersFormASetAndOnlyTheLastReleaseUnlocks()
    {
        var events = new List<string>();
        var l = new FirstInLastOutLock("test");
        l.onAcquired += () => events.Add("acquired");
        l.onReleased += () => events.Add("released");
        object a = new object(), b = new object();

        // a acquires twice but counts as one holder. b is the second.
        l.Acquire(a);
        l.Acquire(a);
        l.Acquire(b);
        // Releasing an object that never acquired the lock does nothing.
        l.Release(new object());
        l.Release(a);
        Assert.True(l.Locked);
        // A second release by a no longer holder also does nothing, so b keeps the lock held.
        l.Release(a);
        Assert.True(l.Locked);
        l.Release(b);
        Assert.False(l.Locked);
        // Each event fires once: on the first acquire and on the last release.
        Assert.Equal(new[] { "acquired", "released" }, events);
    }
}

public class GameManagerTransitionTests
{
    [Fact]
    public void TransitionCompletesOnALaterFrameOnceTheTransitionLockIsFree()
    {
        Engine.Reset();
        var seen = new List<string>();
        GameManager.OnStateChanged onTransition = () => seen.Add("transition " + GameManager.prevState + ">" + GameManager.nextState);
        GameManager.OnStateChanged onChanged = () => seen.Add("changed " + GameManager.state);
        // Only this test's listeners: the game's own ones need scenes that this test does not load.
        var (oldTransition, oldChanged) = (GameManager.onStateTransition, GameManager.onStateChanged);
        GameManager.onStateTransition = onTransition;
        GameManager.onStateChanged = onChanged;
        try
        {
            // The initial MainMenu change completes after one frame. Its records are then cleared.
            GameManager.changeState(GameState.MainMenu);
            Engine.Step();
            seen.Clear();
            GameManager.state = GameState.Room;
            // Setting the state enters Transition at once; the target state is applied later.
            Assert.Equal(GameState.Transition, GameManager.state);
            object holder = new object();
            GameManager.TransitionLock.Acquire(holder);
            Engine.Step();
            Engine.Step();
            // While a holder keeps the TransitionLock, the state stays Transition over two frames.
            Assert.Equal(GameState.Transition, GameManager.state);
            GameManager.TransitionLock.Release(holder);
            Engine.Step();
            // One frame after the release, the transition completes to Room.
            Assert.Equal(GameState.Room, GameManager.state);

            // changeState re-enters the current state; setting it does not.
            GameManager.state = GameState.Room;
            Assert.Equal(GameState.Room, GameManager.state);
            GameManager.changeState(GameState.Room);
            Engine.Step();
            Assert.Equal(new[] { "transition MainMenu>Room", "changed Room", "transition Room>Room", "changed Room" }, seen);
        }
        finally
        {
            (GameManager.onStateTransition, GameManager.onStateChanged) = (oldTransition, oldChanged);
        }
    }
}

public class LibraryTests
{
    static LibraryItem Item(string name, int caseId, bool keepIcon = false)
    {
        // The state icons hold a sprite for state 0 and a null entry for state 1.
        var item = new LibraryItem { name = name, caseId = caseId, keepIconInMemory = keepIcon };
        item.SetPrefab(new GameObject(name), Sprite.Create(name + "_icon"), Sprite.Create(name + "_sil"),
            new[] { Sprite.Create(name + "_s0"), null });
        Library.AddItem(item);
        return item;
    }

    [Fact]
    public void IconFallsBackFromStateToItemToDefault()
    {
        Engine.Reset();
        var defaults = new GameObject("defaults").AddComponent<LibraryDefaults>();
        defaults.defaultIcon = Sprite.Create("default");
        Item("lamp", 1);

        Assert.Equal("lamp_s0", Library.GetIcon("lamp", 0).name);
        // State 1's null entry falls back to the item icon. An unknown name falls back to
        // LibraryDefaults' default icon.
        Assert.Equal("lamp_icon", Library.GetIcon("lamp", 1).name);
        Assert.Equal("default", Library.GetIcon("no such item").name);
    }

    [Fact]
    public void ClearNonCaseItemsDropsOtherCasesAssetsAndKeepsTheEntries()
    {
        var mine = Item("mine", 2);
        var other = Item("other", 3);
        var kept = Item("kept", 3, keepIcon: true);
        var office = Item("office", 0);

        // Keeps case 2 and the case-0 office items. Unloads case 3 assets, except an icon flagged
        // keepIconInMemory.
        Library.ClearNonCaseItems(2);

        Assert.NotNull(mine.prefab);
        Assert.NotNull(office.prefab);
        Assert.Null(other.prefab);
        Assert.Null(other.icon);
        Assert.Null(kept.prefab);
        Assert.NotNull(kept.icon);
        // The entry for a dropped item is still registered; only its assets are gone.
        Assert.Same(other, Library.GetItem("other"));
    }
}
