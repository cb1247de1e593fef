namespace SELVARIA.Toolkit
{
    /// <summary>
    /// Component that needs the case id of its content; CaseContentWrapper pushes it.
    /// </summary>
    public interface ICaseRelated
    {
        void SetCaseId(int caseId);
    }
}
