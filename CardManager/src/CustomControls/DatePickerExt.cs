using System;
using Xamarin.Forms;

namespace CardManager.CustomControls
{
    /// <summary>
    /// A date picker that a platform renderer can open on request through ShowPicker.
    /// </summary>
    public class DatePickerExt : DatePicker
    {
        public Action ShowPicker { get; set; }
    }
}
