/*
 * Opens a book viewer when the object is tapped. A Tapped event starts FadeToBook, which holds the
 * fader's black-screen lock, waits until the screen is fully black, launches the viewer with the
 * page list and texture size, then releases the lock; the viewer's back action shows roomName.
 */
using System.Collections;
using UnityEngine;
using SELVARIA.Toolkit;
using SELVARIA.UI;

public class TapLaunchBookViewer : MonoBehaviour, IEventHandler
{
    public string roomName;
    public string baseDir;
    public string[] pages;

    public int texWidth;
    public int texHeight;

    public EventResponse HandleEvent(GameEventEntry e)
    {
        if (e.type == "Tapped")
        {
            StartCoroutine(FadeToBook());
            // Handled and stopped, so the tap is not passed on to the default tap message.
            return new EventResponse(true, true);
        }

        return false;
    }

    IEnumerator FadeToBook()
    {
        Fader.Instance.BlackScreenLock.Acquire(this);

        while (Fader.Instance.state != Fader.FadeState.Black)
        {
            yield return null;
        }

        BookViewerLauncher.Instance.Launch(baseDir, pages, BackAction, texWidth, texHeight);

        Fader.Instance.BlackScreenLock.Release(this);
    }

    public void BackAction()
    {
        SELVARIA.RoomManager.Instance.showRoom(roomName);
    }
}
