/*
 * Shows a page for editing a card's notes: a bordered multi-line editor bound to CardClone.Notes
 * on AddEditCardViewModel, with Cancel and OK buttons side by side beneath it. Typed text goes
 * straight into the clone, and OK calls CompleteEditNotes while Cancel calls CancelEditNotes on
 * the view model.
 */
using CardManager.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xamarin.Forms.Xaml;
using CardManager.Standard.Resx;

namespace CardManager.Views.Cards.AddEditPages
{
    public class EditNotes : CorePage<AddEditCardViewModel>
    {
        CoreButton btnSave;

        public EditNotes()
        {
            // A dynamic resource, so the background follows later changes to the
            // backGroundColorPrimary resource entry.
            this.SetDynamicResource(BackgroundColorProperty, "backGroundColorPrimary");

            var lblNotes = new Label { Style = AppStyles.LabelPrimary, Text = AppResources.Notes };

            var notesEditor = new Editor
            {
                BackgroundColor = Color.FromHex("#ffffff"),
                Style = AppStyles.EditorStyle,
                HeightRequest = 150,
                AutoSize = EditorAutoSizeOption.TextChanges,
                MaxLength = 100
            };

            // TwoWay writes each text change back into CardClone.Notes, which MaxLength keeps to
            // at most 100 characters.
            notesEditor.SetBinding(Editor.TextProperty, new Binding("CardClone.Notes", BindingMode.TwoWay));

            // A padding of 1 leaves a thin gap, so the slate border shows around the white editor.
            var editorFrame = new Frame { BorderColor = Color.DarkSlateGray, Padding = 1, CornerRadius = 10, HasShadow = false, Content = notesEditor };

            btnSave = new CoreButton
            {
                Style = AppStyles.buttonPrimary,
                Text = AppResources.Ok,
                AutomationId = "btnSave",
                Command = new CoreCommand((obj) => {
                    this.VM.CompleteEditNotes();
                }, null)
            };

            var btnCancel = new CoreButton
            {
                Style = AppStyles.buttonSecondary,
                Text = AppResources.Cancel,
                AutomationId = "btnCancel",
                Command = new CoreCommand((obj) => {
                    this.VM.CancelEditNotes();
                }, null)
            };

            // Two equal star columns give each button half of the width left after the 10-unit
            // spacing.
            var buttonLayout = new Grid
            {
                Margin = new Thickness(0, 8, 0, 0),
                ColumnSpacing = 10,
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                }
            };

            // Cancel goes in column 0 on the left and OK in column 1 on the right.
            buttonLayout.Children.Add(btnCancel, 0, 0);
            buttonLayout.Children.Add(btnSave, 1, 0);

            this.Content = new StackLayout
            {
                Spacing = AppStyles.StackLayoutSpacing,
                Padding = AppStyles.StackLayoutMargin,
                Children =
                    {
                        lblNotes,
                        editorFrame,
                        buttonLayout
                    }
            };
        }
    }
}
