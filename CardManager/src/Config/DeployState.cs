/*
 * Build mode flag with two values, Debug and Release.
 */
namespace CardManager.Config
{
    public enum DeployState
    {
        Debug,
        Release
    }
}
