/*
 * Names the two HTTP stack choices a client security implementation can report.
 */
namespace ValreTix.Security.Enums
{
    public enum HttpProvider
    {
        Windows, SolmeRa
    }
}
