// Stand-in for Windows.ApplicationModel.Package (the package identity of a Store app): the program is not
// packaged here, so its identity is named after the entry assembly.
using System.Reflection;

namespace Windows.ApplicationModel
{
    public sealed class Package
    {
        public static Package Current { get; } = new Package();

        public PackageId Id { get; } = new PackageId();
    }

    public sealed class PackageId
    {
        public string FamilyName => (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name;
    }
}
