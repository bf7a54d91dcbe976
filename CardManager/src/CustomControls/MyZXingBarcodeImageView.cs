using ZXing.Net.Mobile.Forms;

namespace CardManager.CustomControls
{
    /// <summary>
    /// The barcode image of a card, drawn from BarcodeValue in BarcodeFormat.
    /// </summary>
    public class MyZXingBarcodeImageView : ZXingBarcodeImageView
    {
    }
}
