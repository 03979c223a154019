// Stand-in of Microsoft Office's shared types (Microsoft.Office.Core): only what the converters use.
namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }

    public enum MsoAutomationSecurity
    {
        msoAutomationSecurityByUI = 2
    }
}
