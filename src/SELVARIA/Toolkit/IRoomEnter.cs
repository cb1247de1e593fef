namespace SELVARIA.Toolkit
{
    /// <summary>
    /// Told when its room becomes active (Util.RoomEnterRecurse).
    /// </summary>
    public interface IRoomEnter
    {
        void OnRoomEnter();
    }
}
