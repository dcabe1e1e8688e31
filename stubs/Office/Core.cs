// Stand-in for Office's ribbon interfaces (Microsoft.Office.Core): the members that the add-in calls.
namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
        void Invalidate();
    }

    public interface IRibbonControl
    {
        string Id { get; }

        string Tag { get; }
    }
}
