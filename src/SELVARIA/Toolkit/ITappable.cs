namespace SELVARIA.Toolkit
{
    /// <summary>
    /// Room object that reacts to a tap (found by Util.TappableUnderScreenPoint).
    /// </summary>
    public interface ITappable
    {
        void OnTapped();
    }
}
