/*
 * Holds a document number plus the synchronization cursor, status and error required by
 * ISynchronizable, all as plain auto-properties that raise no change notifications.
 */
using MisaNor.Core.Models.Synchronization;
using MvvmCross.ViewModels;

namespace MisaNor.Core.Wrapper.BonusAgreement
{
    public class BonusAgreementWrapper : MvxNotifyPropertyChanged, ISynchronizable
    {
        public string DocNum { get; set; }
        public string Cursor { get; set; }
        public SynchronizationStatus SyncStatus { get; set; }
        public string SyncError { get; set; }
    }
}
