/*
 * Declares the callback that receives each accepted TLS connection's arguments.
 */
using ValreTix.Security.EventArguments;

namespace ValreTix.Security.Delegates
{
    public delegate void OnConnectDelegate(OnConnectArgs e);
}
