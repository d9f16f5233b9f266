namespace Common.Core.WCFHelpers
{
    /// <summary>
    /// Address of a single-instance program's WCF endpoint
    /// </summary>
    public class WCFUriBase
    {
    }
}
