/*
 * Backs a template search list: all pass templates are loaded once from PassTemplateService, and
 * AvailableTemplates filters them by SearchTextTemplate on every read. Both setters raise a change
 * for AvailableTemplates, so the list refreshes when either the text or the source list changes.
 * Tapping an item starts the add-pass flow for that template with SourceEnum.TemplateSearch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using System.Windows.Input;
using System.Collections.ObjectModel;
using CardManager.Services;
using CardManager.Database;
using CardManager.Config;
using CardManager.Models;
using CardManager.Standard.Resx;
using Cm.Common;
using static Cm.Common.Extensions;
using static Cm.Common.CardServices;
using Syncfusion.ListView.XForms;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace CardManager.ViewModels
{
    public class TemplateSearchViewModel : CoreViewModel
    {
        #region Fields

        private string _searchTextTemplate;

        private List<CardModel> _originalTemplates;
        private ICommand _addPassCommand;
        #endregion Fields


        #region Properties

        public string SearchTextTemplate
        {
            get => _searchTextTemplate;
            set
            {
                // The comparison happens before null is turned into an empty string. Setting null
                // over "" therefore still raises both notifications.
                if (_searchTextTemplate != value)
                {
                    _searchTextTemplate = value ?? string.Empty;
                    OnPropertyChanged(nameof(AvailableTemplates));
                    OnPropertyChanged();
                }
            }
        }

        public ObservableCollection<CardModel> AvailableTemplates
        {
            get
            {
                // Empty or whitespace-only search text shows every template.
                if (!string.IsNullOrWhiteSpace(SearchTextTemplate))
                {
                    // A case-insensitive substring match under AppData.CultureInfo, where -1 means
                    // not found. Example: "gym" matches "My Gym Pass".
                    return OriginalTemplates
                        .Where(t => AppData.CultureInfo.CompareInfo.IndexOf(t.TemplateName, SearchTextTemplate, CompareOptions.IgnoreCase) != -1)
                        ?.ToObservableCollection();
                }
                return OriginalTemplates.ToObservable();
            }
        }
        public List<CardModel> OriginalTemplates
        {
            get => _originalTemplates;
            set
            {
                // Raises notifications only when the new list is not Equals to the current one.
                if (Equals(OriginalTemplates, value)) return;
                _originalTemplates = value;
                OnPropertyChanged(nameof(AvailableTemplates));
                OnPropertyChanged();
            }
        }

        public ICommand AddPassCommand
        {
            get => _addPassCommand;
            set
            {
                if (Equals(_addPassCommand, value)) return;
                _addPassCommand = value;
                OnPropertyChanged();
            }
        }

        #endregion Properties

        #region Constructors

        public TemplateSearchViewModel()
        {
            // Templates load before the command is created, so AvailableTemplates has data as soon
            // as the view binds.
            LoadAvailableTemplates();

            AddPassCommand = new Command(async obj =>
            {
                if (obj == null)
                    return;
                // The parameter is Syncfusion's ItemTappedEventArgs. The tapped CardModel supplies
                // the pass type, the template id and itself as the selected pass type.
                var cardModel = ((ItemTappedEventArgs)obj).ItemData as CardModel;
                await PerformAddPassAsync((PassType)cardModel.PassTypeId, Category.Template, SourceEnum.TemplateSearch,
                    templateId: cardModel.TemplateId,
                    selectedPassType: cardModel);
            });
        }

        #endregion Constructors

        #region Methods

        #region Misc Methods

        public void LoadAvailableTemplates()
        {
            // Public, so it can be called again to reload templates. Assigning a different list
            // raises the AvailableTemplates change through the setter.
            OriginalTemplates = PassTemplateService.Instance.LoadAllPassTemplates();
        }

        #endregion Misc Methods

        #region Overrides

        public override void OnViewMessageReceived(string key, object obj)
        {

        }

        #endregion Overrides

        #endregion Methods
    }
}
