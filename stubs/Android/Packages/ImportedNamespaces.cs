// Stand-in for namespaces of packages that 019 imports but uses nothing from (Javax.Net.Ssl of
// Mono.Android, the Abstractions of Plugin.DeviceInfo and Plugin.Permissions): a namespace exists only
// through a type in it.
namespace Javax.Net.Ssl
{
    static class Imported
    {
    }
}

namespace Plugin.DeviceInfo.Abstractions
{
    static class Imported
    {
    }
}

namespace Plugin.Permissions.Abstractions
{
    static class Imported
    {
    }
}
