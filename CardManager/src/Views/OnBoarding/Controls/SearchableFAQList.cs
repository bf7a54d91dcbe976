using System;
using System.Linq;
using CardManager.Models;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace CardManager.Views.OnBoarding.Controls
{
    /// <summary>
    /// The FAQ list; SearchText keeps only the questions whose question or answer holds it.
    /// </summary>
    public class SearchableFAQList : SfListView
    {
        public static readonly BindableProperty SearchTextProperty =
            BindableProperty.Create(nameof(SearchText), typeof(string), typeof(SearchableFAQList),
                propertyChanged: (bindable, oldValue, newValue) => ((SearchableFAQList)bindable).FilterQuestions((string)newValue));

        public string SearchText
        {
            get => (string)GetValue(SearchTextProperty);
            set => SetValue(SearchTextProperty, value);
        }

        void FilterQuestions(string text)
        {
            // Empty or whitespace-only text removes the filter, so every question shows again.
            if (string.IsNullOrWhiteSpace(text))
            {
                DataSource.Filter = null;
                DataSource.RefreshFilter();
                return;
            }

            // A null Answer list counts as no match in the answers, so only the question text is
            // searched.
            DataSource.Filter = item => item is FAQ faq &&
                (Contains(faq.Question, text) || (faq.Answer?.Any(a => Contains(a, text)) ?? false));
            DataSource.RefreshFilter();
        }

        static bool Contains(string source, string text) =>
            source?.IndexOf(text.Trim(), StringComparison.CurrentCultureIgnoreCase) >= 0;
    }
}
