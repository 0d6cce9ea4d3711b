// Stand-in for the Plugin.Permissions package: the permission names the app asks for.
namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        LocationAlways
    }
}
