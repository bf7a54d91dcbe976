/*
 * A content view holding three bindable string properties (icon, header and sub-header), each
 * defaulting to empty; every setter skips ordinally equal values, and otherwise stores the value
 * and raises a change notification.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CardManager.Views.Purchases.Controls
{
	public partial class BenefitItem : ContentView
	{
		/// <summary>
		/// With a default of string.Empty, reading an icon that was never set gives an empty string
		/// rather than null.
		/// </summary>
		public static readonly BindableProperty BenefitIconProperty = BindableProperty.Create(nameof(BenefitIcon), typeof(string), typeof(BenefitItem), string.Empty);

		public static readonly BindableProperty BenefitHeaderProperty = BindableProperty.Create(nameof(BenefitHeader), typeof(string), typeof(BenefitItem), string.Empty);

		public static readonly BindableProperty BenefitSubHeaderProperty = BindableProperty.Create(nameof(BenefitSubHeader), typeof(string), typeof(BenefitItem), string.Empty);

		public string BenefitIcon
		{
			get => (string)GetValue(BenefitIconProperty);
			set
			{
				// The comparison is ordinal and case-sensitive, so changing "a" to "A" still
				// updates the value.
				if (string.Equals(this.BenefitIcon, value, StringComparison.Ordinal))
					return;

				SetValue(BenefitIconProperty, value);
				OnPropertyChanged(nameof(BenefitIcon));
			}
		}

		public string BenefitHeader
		{
			get => (string)GetValue(BenefitHeaderProperty);
			set
			{
				if (string.Equals(this.BenefitHeader, value, StringComparison.Ordinal))
					return;

				SetValue(BenefitHeaderProperty, value);
				OnPropertyChanged(nameof(BenefitHeader));
			}
		}

		public string BenefitSubHeader
		{
			get => (string)GetValue(BenefitSubHeaderProperty);
			set
			{
				if (string.Equals(this.BenefitSubHeader, value, StringComparison.Ordinal))
					return;

				SetValue(BenefitSubHeaderProperty, value);
				OnPropertyChanged(nameof(BenefitSubHeader));
			}
		}

		public BenefitItem()
		{
			// Loads the paired XAML markup and creates the child controls.
			InitializeComponent();
		}
	}
}
