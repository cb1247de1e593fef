namespace SELVARIA.Toolkit
{
    /// <summary>
    /// Room object an inventory item can be dragged onto (found by
    /// Util.InteractiveScriptUnderScreenPoint).
    /// </summary>
    public interface IUsable
    {
        bool OnUsed(string usedWith);
        void OnHover(string usedWith);
    }
}
