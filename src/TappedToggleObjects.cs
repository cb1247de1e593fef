using UnityEngine;
using SELVARIA.Toolkit;

public class TappedToggleObjects : MonoBehaviour, IEventHandler, IResetable
{
    public GameObject object1;
    public GameObject object2;
    
    /// <summary>
    /// Starts at 1, so object1 is the one shown; Toggle only ever sets it to 0 or 1.
    /// </summary>
    int current = 1;
    
    /// <summary>
    /// Re-applies the current choice without setting current back to 1, so a reset keeps whichever
    /// object was last toggled on.
    /// </summary>
    public void ResetContent()
    {
        Sync();
    }
    
    public void Sync()
    {
        if (current == 1) {
            object1.SetActive(true);
            object2.SetActive(false);
        }
        else {
            object1.SetActive(false);
            object2.SetActive(true);
        }
    }
    
    public void Toggle() {
        // Flips 1 to 0 and 0 to 1.
        if (current == 0)
            current = 1;
        else
            current = 0;
        Sync();
    }

    public EventResponse HandleEvent(GameEventEntry gameEvent)
    {
        // Events of any other type are declined, returning false, and the toggle does not change.
        if(gameEvent.type != "Tapped")
            return false;
        SELVARIA.Logger.LogRoom("Toggling!");
        Toggle();
        return true;
    }
}
