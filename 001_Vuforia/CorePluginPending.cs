// Compiled only while Core (003_MiroraR3DCore) is not yet in the build: the one namespace of it
// that Settings.cs names in a using line. Delete with its ItemGroup once Core's project is in.
namespace Mirora.R3D.Core.Plugin
{
    internal static class CorePluginPending
    {
    }
}
