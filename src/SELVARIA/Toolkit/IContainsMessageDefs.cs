namespace SELVARIA.Toolkit
{
    public interface IContainsMessageDefs
    {
        MessageDef[] GetMessageDefs();
    }
}
