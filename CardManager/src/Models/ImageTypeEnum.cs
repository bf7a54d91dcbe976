/*
 * Image kinds. None is the zero value, so an unset field defaults to it.
 */
namespace CardManager.Models
{
    public enum ImageTypeEnum
    {
        None,
        FrontImage,
        BackImage,
        Logo
    }
}
