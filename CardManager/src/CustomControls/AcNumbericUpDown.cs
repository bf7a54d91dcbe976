/*
 * Extends the Syncfusion numeric up-down with a read-only look. When IsControlReadOnly is true,
 * the text takes DisabledColor and the up/down buttons turn transparent; otherwise both are set to
 * red. The colors are applied again from three places: the IsControlReadOnly property-changed
 * callback, every read of IsControlReadOnly, and the DisabledColor setter while the control is
 * read-only.
 */
using Syncfusion.SfNumericUpDown.XForms;
using Xamarin.Forms;

namespace CardManager.CustomControls
{
    public class AcNumbericUpDown: SfNumericUpDown
    {
        #region Extensible Properties
        #region DisabledColor
        /// <summary>
        /// Defaults to black and binds two-way by default.
        /// </summary>
        public static readonly BindableProperty DisabledColorProperty =
            BindableProperty.Create(
                "DisabledColor",
                typeof(Color),
                typeof(AcNumbericUpDown),
                Color.Black,
                defaultBindingMode: BindingMode.TwoWay);

        public Color DisabledColor
        {
            get { return (Color)GetValue(DisabledColorProperty); }
            set
            {
                // Equal values are ignored, so assigning the current color raises no
                // notifications.
                if (DisabledColor != value)
                {
                    SetValue(DisabledColorProperty, value);

                    // The text color changes right away only in read-only mode; in editable mode
                    // it stays as ApplyReadOnlyColors set it.
                    if (IsControlReadOnly)
                    {
                        base.TextColor = value;
                    }

                    OnPropertyChanged("IsControlReadOnly");
                    OnPropertyChanged("DisabledColor");
                }
            }
        }
        #endregion DisabledColor

        #region IsControlReadOnly
        public static readonly BindableProperty IsControlReadOnlyProperty =
            BindableProperty.Create(
                "IsControlReadOnly",
                typeof(bool),
                typeof(AcNumbericUpDown),
                default(bool),
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((AcNumbericUpDown)bindable).ApplyReadOnlyColors((bool)newValue));

        public bool IsControlReadOnly
        {
            get
            {
                // Each read applies the colors again as a side effect before the value is
                // returned.
                ApplyReadOnlyColors((bool)GetValue(IsControlReadOnlyProperty));

                return (bool)GetValue(IsControlReadOnlyProperty);
            }
            set
            {
                if (IsControlReadOnly != value)
                {
                    SetValue(IsControlReadOnlyProperty, value);
                    OnPropertyChanged("IsControlReadOnly");
                }
            }
        }

        private void ApplyReadOnlyColors(bool isReadOnly)
        {
            if (isReadOnly)
            {
                this.TextColor = DisabledColor;
                this.UpDownButtonColor = Color.Transparent;
            }
            else
            {
                this.TextColor = Color.Red;
                this.UpDownButtonColor = Color.Red;
            }
        }
        #endregion IsControlReadOnly
        #endregion Extensible Properties
    }
}
