namespace SELVARIA.Toolkit
{
    /// <summary>
    /// Called on room content before the reset pass (Util.PreResetRecurse).
    /// </summary>
    public interface IPreResetable
    {
        void PreResetContent();
    }
}
