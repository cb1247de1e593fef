namespace SELVARIA.AR
{
    /// <summary>
    /// Stage content that reacts itself to which AR target was found.
    /// </summary>
    public interface ITargetContentHandler
    {
        void ActivateTarget(string trackableName);
    }
}
