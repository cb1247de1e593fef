/*
 * Gives the rest of the program named logging helpers, each of which fixes a channel name and
 * forwards the message and format arguments to one of three channel methods for info, warning or
 * error level. Lifecycle helpers such as LogAwake and LogStart wrap a fixed banner around the
 * component and its GameObject on the SELVARIA channel, and LogHeaderChannel builds a banner
 * around any message. Arguments are evaluated and banners formatted before the channel method is
 * reached, whatever that method then does with them.
 */
namespace SELVARIA
{
public static class Logger {
    /// <summary>
    /// Info-level sink where every info helper in this class ends; message is an object so
    /// non-string values can be passed, with objs as format arguments.
    /// </summary>
    public static void LogChannel(string channelName, object message, params object[] objs)
    {

    }
    /// <summary>
    /// Warning-level sink reached by every Warning helper with the same channel, message and
    /// arguments it was given.
    /// </summary>
    public static void LogWarningChannel(string channelName, object message, params object[] objs)
    {

    }
    /// <summary>
    /// Error-level sink reached by every Error helper, taking its arguments unchanged.
    /// </summary>
    public static void LogErrorChannel(string channelName, object message, params object[] objs)
    {

    }
    /// <summary>
    /// obj must not be null, since its gameObject is read to fill the second placeholder of the
    /// banner.
    /// </summary>
    public static void LogAwake(UnityEngine.MonoBehaviour obj)
    {
        LogChannel("SELVARIA", "---------------------\n--------AWAKE-------- {0} {1}\n---------------------", obj, obj.gameObject);
    }
    public static void LogHeader(object message, params object[] objs) {
        LogHeaderChannel("SELVARIA", message, objs);
    }
    /// <summary>
    /// Only the banner is formatted here; the message text is inserted as is, so LogHeader("Loading
    /// {0}", room) passes on a banner still holding {0}, with room as its argument.
    /// </summary>
    public static void LogHeaderChannel(string channel, object message, params object[] objs)
    {
        LogChannel(channel, string.Format("+++++++++++++++++++++\n+++++++++++++++++++++ {0}\n+++++++++++++++++++++", message), objs);
    }
    public static void LogStart(UnityEngine.MonoBehaviour obj)
    {
        LogChannel("SELVARIA", "=====================\n========START======== {0} {1}\n=====================", obj, obj.gameObject);
    }
    /// <summary>
    /// Takes any object rather than a component and reads no gameObject, so it needs no scene
    /// object to describe.
    /// </summary>
    public static void LogStaticInit(object obj)
    {
        LogChannel("SELVARIA", "=====================\n=STATIC CONSTRUCTOR== {0}\n=====================", obj);
    }
    public static void LogEnable(UnityEngine.MonoBehaviour obj)
    {
        LogChannel("SELVARIA", "+++++++++++++++++++++\n++++++++ENABLE+++++++ {0} {1}\n+++++++++++++++++++++", obj, obj.gameObject);

    }
    public static void LogDisable(UnityEngine.MonoBehaviour obj)
    {
        LogChannel("SELVARIA", "---------------------\n+++++++DISABLE+++++++ {0} {1}\n---------------------", obj, obj.gameObject);
    }
    public static void LogResetContent(UnityEngine.MonoBehaviour obj)
    {
        LogChannel("SELVARIA", "---------------------\nXXX--RESETCONTENT-XXX {0} {1}\n---------------------", obj, obj.gameObject);
    }
    /// <summary>
    /// Plain Log, LogWarning and LogError use the SELVARIA channel, the same one the lifecycle
    /// banners use.
    /// </summary>
    public static void Log(object message, params object[] objs)
    {
        LogChannel("SELVARIA", message, objs);
    }
    public static void LogWarning(object message, params object[] objs)
    {
        LogWarningChannel("SELVARIA", message, objs);
    }
    public static void LogError(object message, params object[] objs)
    {
        LogErrorChannel("SELVARIA", message, objs);
    }
    public static void LogCore(object message, params object[] objs)
    {
        LogChannel("Core", message, objs);
    }
    public static void LogCoreWarning(object message, params object[] objs)
    {
        LogWarningChannel("Core", message, objs);
    }
    public static void LogCoreError(object message, params object[] objs)
    {
        LogErrorChannel("Core", message, objs);
    }

    public static void LogPlayer(object message, params object[] objs)
    {
        LogChannel("Player", message, objs);
    }
    public static void LogPlayerWarning(object message, params object[] objs)
    {
        LogWarningChannel("Player", message, objs);
    }
    public static void LogPlayerError(object message, params object[] objs)
    {
        LogErrorChannel("Player", message, objs);
    }
    public static void LogRoom(object message, params object[] objs)
    {
        LogChannel("Room", message, objs);
    }
    public static void LogRoomWarning(object message, params object[] objs)
    {
        LogWarningChannel("Room", message, objs);
    }
    public static void LogRoomError(object message, params object[] objs)
    {
        LogErrorChannel("Room", message, objs);
    }
    public static void LogSpine(object message, params object[] objs)
    {
        LogChannel("Spine", message, objs);
    }
    public static void LogSpineWarning(object message, params object[] objs)
    {
        LogWarningChannel("Spine", message, objs);
    }
    public static void LogSpineError(object message, params object[] objs)
    {
        LogErrorChannel("Spine", message, objs);
    }
    /// <summary>
    /// Loader is the only channel here with no warning or error helper.
    /// </summary>
    public static void LogLoader(object message, params object[] objs)
    {
        LogChannel("Loader", message, objs);
    }
    public static void LogAR(object message, params object[] objs)
    {
        LogChannel("AR", message, objs);
    }
    public static void LogARWarning(object message, params object[] objs)
    {
        LogWarningChannel("AR", message, objs);
    }
    public static void LogARError(object message, params object[] objs)
    {
        LogErrorChannel("AR", message, objs);
    }
    public static void LogUI(object message, params object[] objs)
    {
        LogChannel("UI", message, objs);
    }
    public static void LogUIWarning(object message, params object[] objs)
    {
        LogWarningChannel("UI", message, objs);
    }
    public static void LogUIError(object message, params object[] objs)
    {
        LogErrorChannel("UI", message, objs);
    }
    public static void LogVideo(object message, params object[] objs)
    {
        LogChannel("Video", message, objs);
    }
    public static void LogVideoWarning(object message, params object[] objs)
    {
        LogWarningChannel("Video", message, objs);
    }
    public static void LogVideoError(object message, params object[] objs)
    {
        LogErrorChannel("Video", message, objs);
    }
    /// <summary>
    /// The Notification helpers take message as a string, unlike the other channel helpers, which
    /// take object.
    /// </summary>
    public static void LogNotification(string message, params object[] objs)
    {
        LogChannel("Notification", message, objs);
    }
    public static void LogNotificationWarning(string message, params object[] objs)
    {
        LogWarningChannel("Notification", message, objs);
    }
    public static void LogNotificationError(string message, params object[] objs)
    {
        LogErrorChannel("Notification", message, objs);
    }
    public static void LogNet(object message, params object[] objs)
    {
        LogChannel("Net", message, objs);
    }
    public static void LogNetWarning(object message, params object[] objs)
    {
        LogWarningChannel("Net", message, objs);
    }
    public static void LogNetError(object message, params object[] objs)
    {
        LogErrorChannel("Net", message, objs);
    }

    /// <summary>
    /// Sound helpers follow the same three-level pattern as the other channels.
    /// </summary>
    public static void LogSound(object message, params object[] objs)
    {
        LogChannel("Sound", message, objs);
    }
    public static void LogSoundWarning(object message, params object[] objs)
    {
        LogWarningChannel("Sound", message, objs);
    }
    public static void LogSoundError(object message, params object[] objs)
    {
        LogErrorChannel("Sound", message, objs);
    }
}
}
