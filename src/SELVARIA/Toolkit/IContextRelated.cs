namespace SELVARIA.Toolkit
{
    /// <summary>
    /// Component that belongs to a library item (its context).
    /// </summary>
    public interface IContextRelated
    {
        void SetContext(string context);
        string GetContext();
    }
}
