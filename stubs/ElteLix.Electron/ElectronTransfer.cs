// Stand-in for ElteLix.Electron.Transfer's ElectronTransfer: the transfer's summary popup in the user's session, kept as a flag in memory.
namespace ElteLix.Electron.Transfer
{
    public static class ElectronTransfer
    {
        /// <summary>Whether the popup that sums up a transfer is switched off.</summary>
        public static bool SummaryPopupDisabled { get; private set; }

        public static void DisableSummaryPopup()
        {
            SummaryPopupDisabled = true;
        }
    }
}
