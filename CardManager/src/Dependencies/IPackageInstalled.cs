/*
 * Reports whether the named package is present on the device.
 */
namespace CardManager.Dependencies
{
    public interface IPackageInstalled
    {
        bool IsPackageExisted(string targetPackage);
    }
}
