/*
 * Error categories that TL_GetLastError reports through its out parameter, starting with NONE = 0.
 */
namespace MelteVia.NET
{
    #pragma warning disable 1591
    public enum ErrorType
    {
        NONE,
        INVALID_ARGUMENT,
        INVALID_HANDLE,
        INVALID_STATE,
        NOT_SUPPORTED,
        IO_ERROR
    }
}
