/*
 * Adds a ribbon button that docks an external downloader window in a side pane and reacts to files
 * that downloader leaves in a temporary folder. execute records the UI dispatcher, checks for the
 * executable beside the add-in assembly, and writes a shared text file. It then either starts the
 * downloader directly or first docks a login page whose connect click starts it. Starting the
 * downloader builds a portal URL, launches the process, waits for its main window and hands that
 * handle to Add2dPan; later calls only toggle the pane. Two file watchers turn a renamed archive
 * into an unarchive run, or a request file into closing the host application.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Threading;
using System.Threading.Tasks;
using EwAPI;
using EwCsUtility;
using ElectricalAddinSDK.Commands;
using ElectricalAddinSDK.General;
using ElectricalAddinSDK.Misc;
using ESX3DExperience.grpc;
using static ESX3DExperience.grpc.ESX3DExperienceConnectionAddinService;
using EwEcpDownloaderAddin.Properties;
using EwEcpDownloaderAddin.View;
using Environment = System.Environment;
using Form = System.Windows.Forms.Form;
using Rectangle = System.Windows.Shapes.Rectangle;
using Task = System.Threading.Tasks.Task;

namespace EwEcpDownloaderAddin
{
    // ReSharper disable once UnusedMember.Global
    internal partial class EcpPane : AbstractRibbonCommand
    {
        public override int CreationOrder => base.CreationOrder;
        public override string CommandName => "launchEcpPane"; // command name

        protected override string RibbonTabSelector => "3";
        protected override string RibbonGroupSelector => "30";

        /// <summary>
        /// Evaluated on every read, so the caption follows the current soft type: the portal name
        /// in schematic design, an empty string in every other soft type.
        /// </summary>
        protected override string ControlCaption => GetControlCaption();
        protected override string ControlImagePath => EmbeddedResourceExtractor.ExtractResourceFileInApplicationTemp("EwEcpDownloaderAddin.ico.idi_electrical_content_portal.ico");
        protected override EwRibbonControlType RibbonControlType => EwRibbonControlType.kControlButton;
        protected override EwRibbonButtonSize RibbonButtonSize => EwRibbonButtonSize.kButtonSize16;
        protected override string Tooltip => NonTranslatableResource.ElectricalContentPortal;


        /// <summary>
        /// The button goes right after the properties-browser control: 3 slots further in schematic
        /// design, 1 slot in other soft types. For example, if that control sits at position 5, the
        /// button goes to 8 in schematic design and to 6 elsewhere.
        /// </summary>
        protected override int GetPositionToInsertCtrl()
        {
            EwErrorCode errorCode;
            return GetCtrlIDPosition(SidePanel_ID_VIEW_DIALOG_PROPERTIES_BROWSER) +
                (AddinContainer.Get<EwApplicationX>().getSoftType(out errorCode) == EwSeSoftType.kEwSeSoftTypeElectricalSchematicDesign ? 3 : 1);
        }

        /// <summary>
        /// Re-read from the registry on every access, so the polling loop in CreateEcpDlProcess
        /// picks up the value again on each pass.
        /// </summary>
        protected int mTimeOut { get => GetTimeOutFromRegistry(); }

        /// <summary>
        /// The error code is always set to no error, and the same flag value is returned on every
        /// call.
        /// </summary>
        public override int getFlags(out EwErrorCode errorCode)
        {
            errorCode = EwErrorCode.EW_NO_ERROR;

            return 16777217;
        }

        /// <summary>
        /// This runs on the UI thread each time the button is pressed. The steps before the pane is
        /// created must succeed, or the command stops with an error before any file is written or
        /// any watcher is started.
        /// </summary>
        public override EwErrorCode execute(EwCommandContextX commandContextX)
        {
            // FileSystemWatcher raises its events on thread-pool threads, so UnarchiveTewzip uses
            // this captured dispatcher to run its work back on the UI thread.
            dispatcherMainThread = Dispatcher.CurrentDispatcher;

            mStrStartexe = GetApplicationPath();

            if (mStrStartexe == "" || !File.Exists(mStrStartexe))
            {
                System.Windows.Forms.MessageBox.Show(string.Format(ResourceMapping.LoadStrEwiUiRc(EwUiCommonResourceText.k_EW_STR_ECP_ERROR_IMPOSSIBLE_TO_FIND_EXE),
                    GetApplicationFileName()),
                    NonTranslatableResource.ECPDownloader, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return EwErrorCode.EW_INVALID_OBJECT;
            }
            // Done before any pane or process is created, so the resource file exists by the time
            // the downloader is started.
            ShareEwUiCommonTextResources();
            InitStartupPanContent();

            // Add pane
            ewDockingPaneManager = GetEwDockingPaneManager();

            // Both watcher setups return early once their watcher exists, so pressing the button
            // again does not attach duplicate handlers.
            InitDownloadedTewzipFileWatcher();
            InitECPRequestFileWatcher();

            return EwErrorCode.EW_NO_ERROR;
        }
        #region Login Panel

        /// <summary>
        /// Picks the first screen. With no gRPC client, or when the platform reports Creator mode,
        /// the downloader starts at once. If a pane already exists, its visibility is toggled
        /// instead. Otherwise a login page is docked and waits for its connect event.
        /// </summary>
        private void InitStartupPanContent()
        {
            // This can block for about 10 seconds when the port variable is missing or cannot be
            // parsed (see GenerateGRPCClientToPlatformConnectionServer).
            ESX3DExperienceConnectionAddinServiceClient? eSX3DExperienceConnectionApiClient = GenerateGRPCClientToPlatformConnectionServer();

            if (eSX3DExperienceConnectionApiClient == null)
            {
                CreateEcpDlProcess();
                return;
            }

            // Blocks the UI thread until the call returns. Because of .Result, an exception from
            // the call comes out wrapped in an AggregateException, and nothing in this method
            // catches it.
            var connectionMode = Task.Run(async () => await eSX3DExperienceConnectionApiClient.GetCurrentConnectionTypeAsync(new Empty())).Result.ConnectionType;

            if (connectionMode == GetCurrentConnectionTypeResponse.Types.ConnectionType.Creator)
            {
                CreateEcpDlProcess();
                return;
            }

            if (mEwDockingPaneX != null)
            {
                ShowHidePan(!IsVisible);
                return;
            }

            // Show must come before WindowInteropHelper reads the handle, because the handle stays
            // zero until the window has been created.
            var loginPage = new ConnectionPage();
            loginPage.Show();

            Add2dPan((ulong)(new WindowInteropHelper(loginPage).Handle));

            // The handler is attached only after docking, so the first click can only arrive once
            // the page is inside the pane.
            loginPage.UserClickOnConnectEvent += ConnectionPage_UserClickOnConnectEvent;

            loginPage.WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// The downloader is started first. The page then detaches this handler and closes, so it
        /// no longer references this command.
        /// </summary>
        private void ConnectionPage_UserClickOnConnectEvent(ConnectionPage sender)
        {
            CreateEcpDlProcess();

            sender.UserClickOnConnectEvent -= ConnectionPage_UserClickOnConnectEvent;
            sender.Close();
        }
        #endregion

        protected string GetControlCaption()
        {
            EwErrorCode errorCode;
            if (AddinContainer.Get<EwApplicationX>().getSoftType(out errorCode) == EwSeSoftType.kEwSeSoftTypeElectricalSchematicDesign)
            {
                return NonTranslatableResource.ElectricalContentPortal;
            }
            return string.Empty;
        }

        /// <summary>
        /// The file is overwritten on each execute (append is false) and written as UTF-8 to
        /// &lt;ECP temp&gt;\CommonResources.ecpres. It holds three key/text pairs, six lines in
        /// all.
        /// </summary>
        protected void ShareEwUiCommonTextResources()
        {
            using StreamWriter ecpressWriter = new StreamWriter(GetECPTemporaryFolderPath() + @"\CommonResources.ecpres", false, Encoding.UTF8);

            AddCommonSharedRessources(EwUiCommonResourceText.k_EW_STR_ECP_DELETE_DOWNLOADED_ARCHIVE, ecpressWriter);
            AddCommonSharedRessources(EwUiCommonResourceText.k_EW_STR_ECP_RUN_THE_ARCHIVE_WIZARD, ecpressWriter);
            AddCommonSharedRessources(EwUiCommonResourceText.k_EW_STR_ECP_IMPORT_PROCESS_STATUS_DOWNLOAD, ecpressWriter);
        }

        /// <summary>
        /// Each entry takes two lines: the enum member name, for example
        /// "k_EW_STR_ECP_DELETE_DOWNLOADED_ARCHIVE", then its localized text. The pairing holds
        /// only while each text fits on one line.
        /// </summary>
        protected void AddCommonSharedRessources(EwUiCommonResourceText ewUiCommonResourceText, StreamWriter writer)
        {
            writer.WriteLine(ewUiCommonResourceText.ToString());
            writer.WriteLine(ResourceMapping.LoadStrEwiUiRc(ewUiCommonResourceText));
        }

        protected void InitDownloadedTewzipFileWatcher()
        {
            if (mTewzipFileWatcher != null)
            {
                return;
            }

            // The folder getter creates the Download folder when it is missing, which matters
            // because FileSystemWatcher throws when given a directory that does not exist.
            mTewzipFileWatcher = new FileSystemWatcher(GetECPTewzipDownloadFolderPath());

            // Watch for changes in .Filename.
            mTewzipFileWatcher.NotifyFilter = NotifyFilters.FileName;

            // Add event handlers.
            mTewzipFileWatcher.Renamed += OnRenamed;

            // Only watch .tewzip files.
            mTewzipFileWatcher.Filter = "*.tewzip*";

            mTewzipFileWatcher.IncludeSubdirectories = true;

            // Enabled last, once the filter and handler are in place, so no event fires under a
            // partial setup.
            mTewzipFileWatcher.EnableRaisingEvents = true;
        }

        protected void InitECPRequestFileWatcher()
        {
            if (mRequestFileWatcher != null)
            {
                return;
            }

            // Shares the ECP temp folder with the resource file, and the Download subfolder sits
            // beneath it, so IncludeSubdirectories also covers that subfolder.
            mRequestFileWatcher = new FileSystemWatcher(GetECPTemporaryFolderPath());

            // Add event handlers.
            mRequestFileWatcher.Created += new FileSystemEventHandler(OnCreated);

            // Only watch .ecpreq files.
            mRequestFileWatcher.Filter = "ECPRequest.ecpreq";

            mRequestFileWatcher.IncludeSubdirectories = true;

            mRequestFileWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Runs directly on the watcher's thread, not through the dispatcher. Creating
        /// ECPRequest.ecpreq anywhere under the ECP temp folder asks the host application to close.
        /// </summary>
        private void OnCreated(object sender, FileSystemEventArgs e)
        {
            AddinContainer.Get<EwApplicationX>().close();
        }

        /// <summary>
        /// ShowHidePan uses this as the gate: without this feature right, a request to show the
        /// pane closes it instead.
        /// </summary>
        protected bool CheckRightsForUsingECP()
        {
            EwErrorCode errorCode;

            var ewRightsManager = AddinContainer.Get<EwApplicationX>().getEwRightsManager(out errorCode);

            if (ewRightsManager.canUseFeature(AuthorizedFeatureType.kFeatureGeneralUnarchiveAnywhere, true))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The new extension picks the mode, and the match is case-sensitive: "a.tewzipShow"
        /// becomes "a.tewzip" with the wizard, and "a.tewzipHide" becomes "a.tewzip" without it.
        /// The Move below raises another Renamed event ending in ".tewzip", which matches neither
        /// branch and is ignored.
        /// </summary>
        private void OnRenamed(object sender, RenamedEventArgs e)
        {
            string ewzExtension = Path.GetExtension(e.FullPath);
            if (ewzExtension.Contains("Show"))
            {
                string strFilePath = Path.ChangeExtension(e.FullPath, ".tewzip");
                // File.Move throws IOException if a .tewzip of that name already exists in the
                // folder.
                File.Move(e.FullPath, strFilePath);
                UnarchiveTewzip(strFilePath, true);
            }
            else
                if (ewzExtension.Contains("Hide"))
            {
                string strFilePath = Path.ChangeExtension(e.FullPath, ".tewzip");
                File.Move(e.FullPath, strFilePath);
                UnarchiveTewzip(strFilePath, false);
            }
        }
        /// <summary>
        /// Re-enters itself on the UI thread when called from a watcher thread. It returns quietly
        /// when the application, the environment or the file is missing, or when the user declines.
        /// </summary>
        private void UnarchiveTewzip(string tewzipFilePath, bool bShowWizzard)
        {
            EwErrorCode errorCode = EwErrorCode.EW_UNDEFINED_ERROR;

            // Invoke is synchronous, so the watcher thread waits until the unarchive, including
            // any dialog, has finished. If no dispatcher has been recorded, the null-conditional
            // call does nothing.
            if (dispatcherMainThread != Dispatcher.CurrentDispatcher)
            {
                // Use dispatcher from main UI thread
                dispatcherMainThread?.Invoke(() =>
                {
                    UnarchiveTewzip(tewzipFilePath, bShowWizzard);
                });
                return;
            }

            var ewApplication = AddinContainer.Get<EwApplicationX>();
            if (ewApplication == null)
            {
                return;
            }

            EwEnvironmentX ewEnvironment = ewApplication.getEwEnvironment(out errorCode);
            // Both checks are needed: the call can hand back an object together with an error
            // code, and either case stops the unarchive.
            if (ewEnvironment == null || errorCode != EwErrorCode.EW_NO_ERROR)
            {
                return;
            }

            FileInfo fileInfo = new FileInfo(tewzipFilePath);
            if (!fileInfo.Exists)
            {
                return;
            }

            // The wizard path only hands the file to the dialog and shows it; the unarchive itself
            // then depends on what the user does there.
            if (bShowWizzard)
            {
                EwDialogUnarchiveEnvironnementX ewDialogUnarchiveEnvironnementX = ewEnvironment.getEwUnArchiveWizard(out errorCode);
                ewDialogUnarchiveEnvironnementX.setArchiveFilePath(fileInfo.FullName);
                ewDialogUnarchiveEnvironnementX.show();
            }
            else
            {
                // May return at once without asking when a stored answer says to skip the question
                // (see the summary below).
                if (!AskForUnarchiveWithoutInterface())
                {
                    return;
                }

                // Every use of the progress dialog is null-conditional, so the unarchive still
                // runs when no dialog is returned.
                EwDialogProgressX ewDialogProgressX = AddinContainer.Get<EwApplicationX>().getEwDialogProgress(out errorCode);
                ewDialogProgressX?.setTitle(NonTranslatableResource.ElectricalContentPortal);
                ewDialogProgressX?.setMessage(ResourceMapping.LoadStrEwiUiRc(EwUiCommonResourceText.k_EW_STR_UNARCHIVE));
                ewDialogProgressX?.setSnake(1);
                ewDialogProgressX?.show(1);

                // unarchiveEnvironment takes the path by ref, so a local copy is passed and
                // fileInfo is left untouched.
                string ewzArchiveFilePath = fileInfo.FullName;
                ewEnvironment.unarchiveEnvironment(ref ewzArchiveFilePath);
                ewDialogProgressX?.show(0);
                if (ewDialogProgressX != null)
                {
                    // Releasing the COM reference here frees the dialog now rather than whenever
                    // the runtime wrapper is finalized.
                    Marshal.ReleaseComObject(ewDialogProgressX);
                }
            }
        }

        /// <summary>
        /// A stored "True" skips the question entirely. It is stored only when the check box is
        /// ticked and "unarchive without wizard" is chosen; ticking it and choosing "do nothing"
        /// stores "False", so a later archive is asked about again.
        /// </summary>
        protected bool AskForUnarchiveWithoutInterface()
        {
            const string UNARCHIVE_MUTE_PROFILE_ID = @"{57f3d7bd-90cb-33aa-9607-ca8a5757129f}\Window\EwUiTaskDialogDoNotAskAgain\ECP_unarchiveMute";
            String lastAnswer;

            // "False" is the fallback when nothing is stored yet, so a first run always asks.
            lastAnswer = AddinContainer.Get<EwApplicationX>().readUserProfile(UNARCHIVE_MUTE_PROFILE_ID, false.ToString(), out EwErrorCode errorCode);

            // Convert.ToBoolean accepts "True" or "False" in any letter case and throws
            // FormatException for other text. The empty check avoids that exception for an empty
            // stored value.
            if (lastAnswer != string.Empty && Convert.ToBoolean(lastAnswer))
            {
                return true;
            }

            // ReSharper disable once SuspiciousTypeConversion.Global
            var ewDialogTask = AddinContainer.Get<EwApplicationX>().getEwDialogTask(out errorCode);
            ewDialogTask.setInstructions(ResourceMapping.LoadStrEwiUiRc(EwUiCommonResourceText.k_EW_STR_ECP_OBJECT_WILL_BE_ADDED_AUTOMATICALLY_TO_THE_ENVIRONNEMENT));
            ewDialogTask.setContent(ResourceMapping.LoadStrEwiUiRc(EwUiCommonResourceText.k_EW_STR_ECP_ARE_YOU_SURE_TO_PROCEED));
            ewDialogTask.setCheck(ResourceMapping.LoadStrEwiUiRc(EwUiCommonResourceText.k_EW_STR_DO_NOT_SHOW_AGAIN), false);
            ewDialogTask.setMainIcon(EwIconIndex.kIconHelp);
            // Each button carries an AnswerRunningWizard value as its id. Only the kYes id counts
            // as acceptance, so any other result, such as closing the dialog, means decline.
            ewDialogTask.addButton(ResourceMapping.LoadStrEwiUiRc(EwUiCommonResourceText.k_EW_STR_ECP_UNARCHIVE_WITHOUT_WIZARD), Convert.ToInt32(AnswerRunningWizard.kYes));
            ewDialogTask.addButton(ResourceMapping.LoadStrEwiUiRc(EwUiCommonResourceText.k_EW_STR_ECP_DO_NOTHING), Convert.ToInt32(AnswerRunningWizard.kNo));

            bool accepted = ewDialogTask.show(out errorCode) == Convert.ToInt32(AnswerRunningWizard.kYes);

            // Written after every question, so leaving the box unticked also stores "False".
            AddinContainer.Get<EwApplicationX>().writeUserProfile(UNARCHIVE_MUTE_PROFILE_ID, (ewDialogTask.getCheckState() && accepted).ToString());

            return accepted;
        }

        /// <summary>
        /// The result is cached in a static field that starts as kUnknown. The file check and any
        /// error message therefore happen once per process, and later calls, on any instance, reuse
        /// the cached answer.
        /// </summary>
        protected bool CanRegisterECPDll()
        {
            if (VerifyCefSharpdll != CheckState.kUnknown)
            {
                return VerifyCefSharpdll == CheckState.kOk;
            }

            // CodeBase is a file URI whose path is escaped, for example "%20" for a space.
            // UnescapeDataString restores it, and the folder above the assembly's own folder is
            // then tried. For example, …\addins\ecp\A.dll gives
            // …\addins\ecp\..\commonCEF\CefSharp.dll, which File.Exists resolves as
            // …\addins\commonCEF\CefSharp.dll.
            System.UriBuilder uri = new System.UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            string strDLLCefSharpPath = Path.Combine(System.IO.Directory.GetParent(System.Uri.UnescapeDataString(uri.Path)).ToString(),
              "..\\commonCEF\\CefSharp.dll");

            if (File.Exists(strDLLCefSharpPath))
            {
                VerifyCefSharpdll = CheckState.kOk;
            }
            else
            {
                VerifyCefSharpdll = CheckState.kFail;
                System.Windows.Forms.MessageBox.Show(string.Format(ResourceMapping.LoadStrEwiUiRc(EwUiCommonResourceText.k_EW_STR_ECP_CANNOT_LOAD_ADDIN), NonTranslatableResource.ECP, strDLLCefSharpPath),
                    NonTranslatableResource.ECPDownloader, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }

            return VerifyCefSharpdll == CheckState.kOk;
        }

        /// <summary>
        /// Returns true only for schematic design and the 2D app soft types; getSoftType is queried
        /// separately for each comparison.
        /// </summary>
        public static bool CanRegisterECPFromSoftType()
        {
            EwErrorCode errorCode;

            if (AddinContainer.Get<EwApplicationX>().getSoftType(out errorCode) == EwSeSoftType.kEwSeSoftTypeElectricalSchematicDesign)
            {
                return true;
            }

            if (AddinContainer.Get<EwApplicationX>().getSoftType(out errorCode) == EwSeSoftType.kEwSeSoftTypeSwElectrical2DApp)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// When CefSharp.dll is missing, base registration is skipped and EW_FILE_NOT_FOUND is
        /// returned.
        /// </summary>
        public override EwErrorCode Register()
        {
            if (!CanRegisterECPDll())
            {
                return EwErrorCode.EW_FILE_NOT_FOUND;
            }
            return base.Register();
        }

        protected override EwErrorCode DefineControlProperties(EwRibbonControlX currentControl)
        {
            EwErrorCode errorCode = base.DefineControlProperties(currentControl);
            // Keeping the control lets SetCheck update the button's checked state later.
            ecpAddedControl = currentControl;

            currentControl.setDescription(
                string.Format(ResourceMapping.LoadStrEwiUiRc(EwUiCommonResourceText.k_EW_STR_ECP_DISPLAY_SIDE_PANEL_FOR), NonTranslatableResource.ECPDownloader));
            return errorCode;
        }

        /// <summary>
        /// Returns EW_BAD_INPUTS until DefineControlProperties has stored the control.
        /// </summary>
        protected EwErrorCode SetCheck(bool bCheck)
        {
            if (ecpAddedControl == null)
            {
                return EwErrorCode.EW_BAD_INPUTS;
            }
            ecpAddedControl.setCheck(bCheck);

            return EwErrorCode.EW_NO_ERROR;
        }

        public override string getDescription(out EwErrorCode errorCode)
        {
            errorCode = EwErrorCode.EW_NO_ERROR;
            return "Show ECP side panel";
        }
        public static string GetApplicationFileName()
        {
            return "ECPDownloader.exe";
        }
        private static string GetStrCompanyRegistryKey()
        {
            return AddinContainer.Get<EwApplicationX>()?.getCompanyName(out EwErrorCode errorCode);
        }

        private static string GetStrAppNameRegistryKey()
        {
            return AddinContainer.Get<EwApplicationX>()?.getSoftwareName(out EwErrorCode errorCode);
        }
        /// <summary>
        /// Built from Location, not CodeBase as in CanRegisterECPDll: the executable is expected in
        /// the same folder as this assembly.
        /// </summary>
        public static string GetApplicationPath()
        {
            return Path.Combine(
                 Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName,
                 GetApplicationFileName());
        }

        /// <summary>
        /// The key name is built from the company and software names. A value such as "120" gives
        /// 120 seconds, while a missing or empty value gives the default of 60. Text that does not
        /// parse as a 16-bit integer makes Convert.ToInt16 throw.
        /// </summary>
        private int GetTimeOutFromRegistry()
        {
            string strTimeout = EwUtilsRegistry.getCurrentUserValue(
                EcpDlRegistry.GetRegistryKeyName(GetStrCompanyRegistryKey(), GetStrAppNameRegistryKey()),
                "TimeOut");

            if (!string.IsNullOrEmpty(strTimeout))
            {
                return Convert.ToInt16(strTimeout);
            }

            return 60; //Default time out ECP time
        }

        /// <summary>
        /// "EN-US" comes back as "en-us". A missing settings object or an empty value falls back to
        /// "en-us".
        /// </summary>
        private string GetCurrentLanguageCode()
        {            
            var applicationSettings = AddinContainer.Get<EwApplicationX>().getEwApplicationSettings(out var errorCode);
            string lang = applicationSettings?.getValue(EwApplicationSettingsValue.kLanguageCode, out errorCode);
            return !string.IsNullOrEmpty(lang) ? lang.ToLower() : "en-us";
        }

        /// <summary>
        /// The enum's numeric value is sent as a decimal string in the URL's s_type parameter.
        /// </summary>
        private string GetSoftType()
        {
            return ((int)AddinContainer.Get<EwApplicationX>().getSoftType(out _)).ToString();
        }

        private string GetSoftVersion()
        {
            return AddinContainer.Get<EwApplicationX>().getApplicationVersion();
        }

        private string GetElectricalTemporaryFolderPath()
        {
            return AddinContainer.Get<EwApplicationX>().getFolderPath(EwApplicationFolderPathValue.kApplicationFolderTemporary, out _); 
        }

        /// <summary>
        /// Creates the folder on demand, and CreateDirectory also creates any missing parent
        /// folders.
        /// </summary>
        private string GetECPTemporaryFolderPath()
        {
            string ecpFolderPath = Path.Combine(GetElectricalTemporaryFolderPath(), @"ECP");

            if (!Directory.Exists(ecpFolderPath))
            {
                Directory.CreateDirectory(ecpFolderPath);
            }

            return ecpFolderPath;
        }

        /// <summary>
        /// Returns &lt;application temp&gt;\ECP\Download, creating both levels if needed.
        /// </summary>
        public string GetECPTewzipDownloadFolderPath()
        {
            string ecpTewzipFolderPath = Path.Combine(GetECPTemporaryFolderPath(), @"Download");

            if (!Directory.Exists(ecpTewzipFolderPath))
            {
                Directory.CreateDirectory(ecpTewzipFolderPath);
            }

            return ecpTewzipFolderPath;
        }

        /// <summary>
        /// False when no pane exists yet. Otherwise the pane must be neither closed nor hidden.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                if (mEwDockingPaneX == null)
                {
                    return false;
                }

                return !mEwDockingPaneX.isClosed(out _) && !mEwDockingPaneX.isHidden(out _);
            }
        }

        /// <summary>
        /// A zero window handle means nothing is docked yet; otherwise the call only toggles the
        /// pane. The method returns false only when another downloader process is already running,
        /// and it also returns true after a time-out.
        /// </summary>
        public bool CreateEcpDlProcess()
        {
            EwDialogProgressX ewDialogProgressX = null;
            String ecpUrl;
            string connectionToken;
            String arg;

            try
            {
                if (mnWindowHandle == 0)
                {
                    // Any process with the downloader's name blocks a new start, even one launched
                    // outside this add-in.
                    if (Process.GetProcessesByName(NonTranslatableResource.ECPDownloaderProcess).Length != 0)
                    {
                        System.Windows.Forms.MessageBox.Show(string.Format(ResourceMapping.LoadStrEwiUiRc(EwUiCommonResourceText.k_EW_STR_ECP_ERROR_IMPOSSIBLE_TO_DISPLAY_ECP_PAN),
                            NonTranslatableResource.ECPDownloader),
                            NonTranslatableResource.ECPDownloader, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        return false;
                    }

                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                    // ECP URL
                    ecpUrl = Settings.Default.EcpUrl;
                    // The resulting URL looks like
                    // <EcpUrl>?source=ecpdownloader&ticket=T&lang=en-us&s_type=N&s_version=V. The
                    // ticket part is left out when no ticket is returned.
                    ecpUrl += "?source=ecpdownloader";

                    // Connection token
                    connectionToken = GetEcpServiceTicket();
                    if (!string.IsNullOrEmpty(connectionToken))
                    {
                        ecpUrl += "&ticket=" + connectionToken;
                    }

                    // add current language
                    ecpUrl += "&lang=" + GetCurrentLanguageCode();

                    // add software type
                    ecpUrl += "&s_type=" + GetSoftType();

                    // add software version
                    ecpUrl += "&s_version=" + GetSoftVersion();

                    // set arguments to call ECPDownloader
                    arg = "--borderless";
                    // Each value is wrapped in double quotes, for example --codeLanguage="en-us",
                    // so paths and URLs containing spaces stay as one argument.
                    arg += " --codeLanguage=\"" + GetCurrentLanguageCode() + '\"';
                    arg += " --address=\"" + ecpUrl + '\"';
                    arg += " --tmpFolder=\"" + GetElectricalTemporaryFolderPath() + '\"';

                    ewDialogProgressX = AddinContainer.Get<EwApplicationX>().getEwDialogProgress(out _);
                    ewDialogProgressX.setTitle(NonTranslatableResource.ElectricalContentPortal);
                    ewDialogProgressX.setMessage(string.Format(ResourceMapping.LoadStrEwiUiRc(EwUiCommonResourceText.k_EW_STR_ECP_LOADING_DOWNLOADER), NonTranslatableResource.ECPDownloader));
                    ewDialogProgressX.setSnake(1);
                    ewDialogProgressX.setCancelEnable(0);
                    ewDialogProgressX.show(1);

                    // A process still held here, with no handle recorded yet, is not started
                    // again.
                    if (mEcpDlProcess == null)
                    {
                        ProcessStartInfo processInfo = new ProcessStartInfo()
                        {
                            FileName = mStrStartexe,
                            Arguments = arg
                        };

                        mEcpDlProcess = Process.Start(processInfo);
                        mEcpDlProcess.WaitForInputIdle();

                        DateTimeOffset now = DateTimeOffset.Now;
                        // WaitForInputIdle can return before the main window exists, so the handle
                        // is polled every 50 ms. The poll stops once mTimeOut seconds have passed,
                        // 60 by default. On a time-out the process is ended and forgotten, so a
                        // later call starts a new one.
                        while (mEcpDlProcess.MainWindowHandle == IntPtr.Zero)
                        {
                            Thread.Sleep(50);

                            if (DateTimeOffset.Now.Subtract(now).TotalSeconds > mTimeOut)
                            {
                                // The process is ended and the reference cleared before throwing,
                                // so the catch below only has to report the error.
                                mEcpDlProcess.Kill();
                                mEcpDlProcess.Dispose();
                                mEcpDlProcess = null;
                                throw new TimeoutException("Timed out");
                            }
                        }

                        // Storing the handle makes every later call take the toggle branch.
                        mnWindowHandle = (ulong)mEcpDlProcess.MainWindowHandle;
                        Add2dPan(mnWindowHandle);
                    }
                }
                else
                {

                    ShowHidePan(!IsVisible);

                }
            }
            catch(TimeoutException)
            {
                // The message shows the time-out read at that moment, and the method still returns
                // true.
                System.Windows.Forms.MessageBox.Show(string.Format(ResourceMapping.LoadStrEwiUiRc(EwUiCommonResourceText.k_EW_STR_ECP_TIME_OUT), mTimeOut, NonTranslatableResource.ECP),
                    NonTranslatableResource.ECPDownloader, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return true;
            }
            finally
            {
                // Runs on every exit path. When the method returns early because a process already
                // exists, the dialog reference is still null, so only the cursor is reset.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

                if (ewDialogProgressX != null)
                {
                    ewDialogProgressX.show(0);
                }

                if (ewDialogProgressX != null)
                {
                    Marshal.ReleaseComObject(ewDialogProgressX);
                }
            }
            return true;
        }

        /// <summary>
        /// Without the feature right, a request to show the pane closes it instead. The ribbon
        /// check is then set from the pane's actual state rather than from bShow.
        /// </summary>
        private void ShowHidePan(bool bShow)
        {
            if (GetEwDockingPaneManager() == null)
            {
                return;
            }

            if (bShow && CheckRightsForUsingECP())
            {
                mEwDockingPaneX?.show(true);
            }
            else
            {
                mEwDockingPaneX?.close();
            }

            SetCheck(IsVisible);
        }
        /// <summary>
        /// A null result is not cached, so the next call asks the application for the manager
        /// again.
        /// </summary>
        private EwDockingPaneManagerX GetEwDockingPaneManager()
        {
            if (ewDockingPaneManager != null)
            {
                return ewDockingPaneManager;
            }

            ewDockingPaneManager = AddinContainer.Get<EwApplicationX>().getEwDockingPaneManager(out EwErrorCode errCode);

            if (ewDockingPaneManager == null)
            {
                return null;
            }

            ewDockingPaneManager.setGUID(EcpDlRegistry.GetGuiId());

            return ewDockingPaneManager;
        }

        /// <summary>
        /// Keeps the ribbon button's checked state in step when the pane is closed.
        /// </summary>
        private void onCloseEwDockingPaneX()
        {
            SetCheck(false);
        }

        private void onShowEwDockingPaneX()
        {
            SetCheck(true);
        }

        /// <summary>
        /// Retrieve ECP service ticket
        /// </summary>
        private string GetEcpServiceTicket()
        {
            ESX3DExperienceConnectionAddinServiceClient? eSX3DExperienceConnectionApiClient = GenerateGRPCClientToPlatformConnectionServer();

            if (eSX3DExperienceConnectionApiClient == null)
            {
                return "";
            }

            var getEcpServiceTicketRequest = new GetEcpServiceTicketRequest();
            getEcpServiceTicketRequest.EcpUrl = Properties.Settings.Default.EcpUrl;
            return Task.Run(async () => await eSX3DExperienceConnectionApiClient.GetEcpServiceTicketAsync(getEcpServiceTicketRequest)).Result.Data;
        }

        /// <summary>
        /// Generates the gRPC client to ESX3DExperience connection server.
        /// </summary>
        /// <returns>Created gRPC client object</returns>
        private ESX3DExperienceConnectionAddinServiceClient? GenerateGRPCClientToPlatformConnectionServer()
        {
            // Counts failed attempts, each followed by a 1-second pause, so the loop stops after
            // 10 failures, roughly 10 seconds.
            int elapsedTime = 0;

            do
            {
                try
                {
                    // A missing or non-numeric variable throws here and counts as a failed
                    // attempt. A value of "50051", for example, opens a plaintext channel to
                    // localhost:50051.
                    int port = int.Parse(System.Environment.GetEnvironmentVariable(ENV_VAR_NAME_GRPC_PORT));

                    return new(new Grpc.Core.Channel("localhost", port, Grpc.Core.ChannelCredentials.Insecure));
                }
                catch
                {
                    System.Threading.Thread.Sleep(1000);
                    elapsedTime++;
                }
            }
            while (elapsedTime < TimeSpan.FromSeconds(10).TotalSeconds);

            return null;
        }

        /// <summary>
        /// The executable path stays empty until execute fills it in.
        /// </summary>
        public EcpPane()
        {
            mStrStartexe = string.Empty;
        }

        /// <summary>
        /// Starts the shared CefSharp check as unknown, so the first CanRegisterECPDll call
        /// performs the file test.
        /// </summary>
        static EcpPane()
        {
            VerifyCefSharpdll = CheckState.kUnknown;
        }
    }
}
