/*
 * Fills a caller-supplied group collection with print feature groups taken from a ticket holder.
 */
using System.Collections.ObjectModel;

namespace ScoutPrintSupportApp.Models
{
    public interface IPrintFeatureGroupBuilder
    {
        void Build(ObservableCollection<IPrintFeatureGroup> groups, IPrintTicketHolder printTicketHolder);
    }
}
