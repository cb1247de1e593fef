namespace SELVARIA.Toolkit
{
    /// <summary>
    /// Receives the game events dispatched to its GameObject.
    /// </summary>
    public interface IEventHandler
    {
        EventResponse HandleEvent(GameEventEntry e);
    }
}
