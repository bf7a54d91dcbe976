/*
 * Builds a ticket form as a vertical stack of labelled text fields for seat, event time, event
 * location and event number, with the DateTimePicker from AddEditPassBase placed under the
 * event-time field. The constructor attaches focus handlers so that focusing the event-time entry
 * opens that picker and leaving it closes it. The finalizer detaches those handlers.
 */
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;

namespace CardManager.Views.Cards.AddEditPages
{
    public class AddEditTicketPanel : AddEditPassBase 
    {
        /// <summary>
        /// Kept as a field so the finalizer can reach the same entry to detach its handlers.
        /// </summary>
        private Entry eventTimeEntry;

        ~AddEditTicketPanel() {
            eventTimeEntry.Focused -= OnEventTimeFocused;
            eventTimeEntry.Unfocused -= OnEventTimeUnFocused;
        }

        public AddEditTicketPanel(object bindingcontext) 
        {
            this.BindingContext = bindingcontext;

            var seatView = new SfTextInputLayout { Hint = "Seat", InputView = new Entry() };
            eventTimeEntry = new Entry();
            eventTimeEntry.Focused += OnEventTimeFocused;
            eventTimeEntry.Unfocused += OnEventTimeUnFocused;

            var eventTimeView = new SfTextInputLayout { Hint = "Event Time", InputView = eventTimeEntry };

            var eventLocationView = new SfTextInputLayout { Hint = "Event Location", InputView = new Entry() };
            var eventNumberView = new SfTextInputLayout { Hint = "Event Number", InputView = new Entry() };

            var stacklayout = new StackLayout();
            stacklayout.Children.Add(seatView);
            stacklayout.Children.Add(eventTimeView);
            // Placed directly below the event-time field, whose focus changes drive this picker's
            // IsOpen state.
            stacklayout.Children.Add(DateTimePicker);
            stacklayout.Children.Add(eventLocationView);
            stacklayout.Children.Add(eventNumberView);

            this.Content = stacklayout;
        }

        void OnEventTimeUnFocused(object sender, FocusEventArgs e)
        {
            DateTimePicker.IsOpen = false;
        }

        void OnEventTimeFocused(object sender, FocusEventArgs e)
        {
            DateTimePicker.IsOpen = true;
        }
    }
}
