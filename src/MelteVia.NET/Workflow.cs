/*
 * Workflow choices with implicit values 0, 1 and 2 in order.
 */
namespace MelteVia.NET
{
    #pragma warning disable 1591
    public enum Workflow
    {
        WORKFLOW_442,
        WORKFLOW_4141,
        WORKFLOW_SIGNATURE
    }
}
