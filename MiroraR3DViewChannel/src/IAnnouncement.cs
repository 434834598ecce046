/*
 * Declares two calls that announce going online and going offline, each returning a MethodResult.
 */
using Mirora.R3D.Common;

namespace Mirora.R3D.ViewChannel
{
    interface IAnnouncement
    {
        MethodResult AnnounceOnline();
        MethodResult AnnounceOffline();
    }
}
