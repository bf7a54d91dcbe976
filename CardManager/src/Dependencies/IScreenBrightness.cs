/*
 * Reads the screen brightness as a float level and sets it.
 */
namespace CardManager.Dependencies
{
    public interface IScreenBrightness
    {
        void ChangeBrightness(float level);
        float GetBrightness();
    }
}
