using FFImageLoading.Forms;

namespace CardManager.CustomControls
{
    /// <summary>
    /// The cached image that shows a card's logo in lists and on the card forms.
    /// </summary>
    public class RotatedImage : CachedImage
    {
    }
}
