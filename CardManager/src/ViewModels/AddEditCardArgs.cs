/*
 * Holds the navigation arguments for adding or editing a card: an optional template id and a
 * read-only flag, on top of DefaultArgs.
 */
using System;
using CardManager.Models;

namespace CardManager.ViewModels
{
    public class AddEditCardArgs : DefaultArgs
    {
        public Guid? TemplateId { get; set; }
        public bool IsReadOnly { get; set; }

        public AddEditCardArgs(SourceEnum sourcePage, bool isReadOnly = false, Guid? templateId = null, CardModel currentCard = null) : base(sourcePage, currentCard)
        {
            TemplateId = templateId;
            IsReadOnly = isReadOnly;
        }
    }
}
