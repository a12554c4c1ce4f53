using System.Diagnostics;
using System.IO;
using System.Windows.Threading;
using EwAPI;

namespace EwEcpDownloaderAddin
{
    internal partial class EcpPane
    {
        /// <summary>
        /// Ribbon control id of the properties browser, after which the ECP button is placed.
        /// </summary>
        public const int SidePanel_ID_VIEW_DIALOG_PROPERTIES_BROWSER = 33100;

        /// <summary>
        /// Environment variable that holds the port of the connection server.
        /// </summary>
        public const string ENV_VAR_NAME_GRPC_PORT = "EW_CONNECTION_SERVER_GRPC_PORT";

        protected enum CheckState
        {
            kUnknown,
            kOk,
            kFail
        }

        protected enum AnswerRunningWizard
        {
            kYes = 1,
            kNo
        }

        private static CheckState VerifyCefSharpdll;

        private EwDockingPaneX mEwDockingPaneX;
        private ulong mnWindowHandle;
        private Process mEcpDlProcess;
        private string mStrStartexe;
        private FileSystemWatcher mTewzipFileWatcher;
        private FileSystemWatcher mRequestFileWatcher;
        private Dispatcher dispatcherMainThread;
        private EwDockingPaneManagerX ewDockingPaneManager;
        private EwRibbonControlX ecpAddedControl;

        /// <summary>
        /// The pane is created once, with its events hooked to the ribbon button's check; each call
        /// attaches the window and shows the pane.
        /// </summary>
        private void Add2dPan(ulong windowHandle)
        {
            if (mEwDockingPaneX == null)
            {
                mEwDockingPaneX = GetEwDockingPaneManager().createPane(NonTranslatableResource.ElectricalContentPortal, out _);
                mEwDockingPaneX.onClosePane += onCloseEwDockingPaneX;
                mEwDockingPaneX.onShowWindow += onShowEwDockingPaneX;
            }

            mEwDockingPaneX.attach(windowHandle);
            ShowHidePan(true);
        }
    }
}
