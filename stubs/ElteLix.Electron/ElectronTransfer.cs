// Stand-in for ElteLix.Electron.Transfer's ElectronTransfer: the transfer's summary popup belongs to the user's session
// (the Electron app), which is not stood in, so switching it off changes nothing here.
namespace ElteLix.Electron.Transfer
{
    public static class ElectronTransfer
    {
        public static void DisableSummaryPopup()
        {
        }
    }
}
