/*
 * Returns the current parent window as an untyped object.
 */
namespace CardManager.Features.LogOn
{
    public interface IParentWindowLocatorService
    {
        object GetCurrentParentWindow();
    }
}
