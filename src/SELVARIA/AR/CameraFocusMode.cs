namespace SELVARIA.AR
{
    /// <summary>
    /// The focus mode GlobalTracker managed to set on the camera; None before it tried.
    /// </summary>
    public enum CameraFocusMode
    {
        None = 0,
        Continuous,
        Trigger,
        Normal,
        Unknown
    }
}
