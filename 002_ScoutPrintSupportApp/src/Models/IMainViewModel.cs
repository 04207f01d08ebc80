/*
 * Describes the main view model: grouped print features for display, button captions, an error
 * message with detail, and the ticket holder behind the features.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace ScoutPrintSupportApp.Models
{
    public interface IMainViewModel
    {
        ObservableCollection<IPrintFeatureGroup> PrintFeaturesGroups { get; }

        bool IsGroupsPresenterEnabled { get; }
        
        string OkButtonCaption { get; }
        
        string CancelButtonCaption { get; }
        
        string ErrorMessage { get; }

        string ErrorDetail { get; }

        IPrintTicketHolder PrintTicketHolder { get; }

        /// <summary>
        /// Both the message and the exception are optional, so callers may pass either, both or
        /// neither.
        /// </summary>
        void ResetError(string errorMessage = null, Exception e = null);

        /// <summary>
        /// Returns a task, so callers await it to know when the commit has finished.
        /// </summary>
        Task CommitChangesAsync();
    }
}
