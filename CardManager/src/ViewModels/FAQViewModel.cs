/*
 * Holds the FAQ list for binding, serialized under the name "questions", and the search text;
 * clearing the search collapses every question.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using CardManager.Models;
using Xamarin.Forms.Internals;

namespace CardManager.ViewModels
{
    [Preserve(AllMembers = true)]
    [DataContract]
    public class FAQViewModel : CardManager.Views.OnBoarding.BaseViewModel
  	{
	    public FAQViewModel()
	    {
	    }

		private ObservableCollection<FAQ> _questions;

		[DataMember(Name = "questions")]
		public ObservableCollection<FAQ> Questions
		{
		  get => _questions;
		  set
		  {
		    if (Equals(Questions, value))
		      return;

		    _questions = value;

		    NotifyPropertyChanged();
		  }
		}
		
		
		private string _searchText;

		public string SearchText
		{
			get => _searchText;
			set
			{
				if (_searchText == value) return;
				
				_searchText = value;
				NotifyPropertyChanged();

				if (String.IsNullOrWhiteSpace(_searchText))
				{
					// When the search is cleared, a background task waits 250 ms and then sets
					// IsQuestionExpanded back to false on each question.
					Task.Run(async () =>
					{
						await Task.Delay(250);
					
						Questions.ForEach((q) =>
						{
							q.IsQuestionExpanded = false;
						});
					});
				}
				
			}
		}
    }
}
