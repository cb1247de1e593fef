/*
 * Turns a string passed to Trigger into a Custom game event carrying it as "name", sent to this
 * dispatcher's listeners.
 */
using UnityEngine;

using SELVARIA.Toolkit;
using Logger = SELVARIA.Logger;

public class UnityAnimEventHandler : GameEventDispatcher {

    public void Trigger(string name) {
        Logger.LogRoom("UnityAnimEvent firing CustomEvent {0}", name);
        var ev = new GameEventEntry(GameEventType.Custom);
        ev.SetArg("name", name);
        TriggerListeners(ev);
    }
}
