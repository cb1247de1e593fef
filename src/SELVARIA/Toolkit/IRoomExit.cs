namespace SELVARIA.Toolkit
{
    /// <summary>
    /// Told when its room is left (Util.RoomExitRecurse).
    /// </summary>
    public interface IRoomExit
    {
        void OnRoomExit();
    }
}
