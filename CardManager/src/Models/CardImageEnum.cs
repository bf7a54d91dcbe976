/*
 * Which card image is meant: the front, the back, or the logo.
 */
namespace CardManager.Models
{
    public enum CardImageEnum
    {
        Front,
        Back,
        Logo
    }
}
