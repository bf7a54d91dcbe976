/*
 * Subclasses Entry with no added behavior beyond calling the base constructor.
 */
using Xamarin.Forms;

namespace CardManager.CustomControls
{
    public class EntryKeyboardSelector : Entry
    {
        public EntryKeyboardSelector() : base()
        {

        }
    }
}
