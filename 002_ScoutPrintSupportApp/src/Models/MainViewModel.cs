/*
 * Top-level view model. The constructor fills PrintFeaturesGroups through the builder, three
 * notifying properties hold error state, and CommitChangesAsync hands the groups back to the
 * ticket holder.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace ScoutPrintSupportApp.Models
{
    public class MainViewModel : NotifyPropertyChanged, IMainViewModel
    {
        string _errorMessage;
        string _errorDetail;
        bool _isGroupsPresenterEnabled = true;

        public ObservableCollection<IPrintFeatureGroup> PrintFeaturesGroups { get; } = [];

        public string OkButtonCaption { get; } = "_OK";

        public string CancelButtonCaption { get; } = "_Cancel";

        public MainViewModel(IPrintTicketHolder printTicketHolder, IPrintFeatureGroupBuilder builder)
        {
            PrintTicketHolder = printTicketHolder ?? throw new ArgumentNullException(nameof(printTicketHolder));

            // A null builder is allowed and leaves the group list empty.
            builder?.Build(PrintFeaturesGroups, printTicketHolder);
        }

        public bool IsGroupsPresenterEnabled
        {
            get => _isGroupsPresenterEnabled;
            set => SetField(ref _isGroupsPresenterEnabled, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetField(ref _errorMessage, value);
        }

        public string ErrorDetail
        {
            get => _errorDetail;
            set => SetField(ref _errorDetail, value);
        }

        public IPrintTicketHolder PrintTicketHolder { get; }

        /// <summary>
        /// A null message clears the error and re-enables the groups; any other message disables
        /// them. ErrorDetail takes the exception's message, or null when there is no exception.
        /// </summary>
        public void ResetError(string errorMessage, Exception e)
        {
            IsGroupsPresenterEnabled = errorMessage == null;
            ErrorMessage = errorMessage;
            ErrorDetail = e?.Message;
        }

        /// <summary>
        /// Commits any printfeature options changes to the underlying print ticket.
        /// </summary>
        public Task CommitChangesAsync() => PrintTicketHolder.CommitChangesAsync(PrintFeaturesGroups);
    }
}
