using System;
using System.IO;

using ElectricalAddinSDK.Commands;
using ElectricalAddinSDK.General;

using EwAPI;

using EwEcpDownloaderAddin;

namespace EwEcpDownloaderAddin
{
    /// <summary>
    /// This command will clear the cache of the ECP downloader by closing the downloader process and deleting its data folder.
    /// </summary>
    public class EcpClearCacheCmd : AbstractCommand
    {
        /// <summary>
        /// This method determines where the command will be executed in the regristration/startup of the add-in.
        /// The value returned is relative to the other commands in the add-in.
        /// </summary>
        public override int CreationOrder => base.CreationOrder;

        /// <summary>
        /// Name of the command. Used internally when registering the command.
        /// This string will be permanently linked to the command for example when assigning buttons to commands in the ribbon.
        /// </summary>
        public override String CommandName
        {
            get
            {
                // This name links the ribbon button to the command, so changing it breaks existing
                // button assignments.
                return "resetecpcookies";
            }
        }

        public override EwErrorCode Register()
        {
            // Start with default registration.
            EwErrorCode errorCode = base.Register();
            if (errorCode != EwErrorCode.EW_NO_ERROR) 
            {
                return errorCode;
            }

            // Add on registration to put a button somewhere.
            return RegisterAdminButton();
        }

        /// <summary>
        /// Unregister the command and any associated UI
        /// </summary>
        /// <returns>EW_NO_ERROR or an error code</returns>
        public override EwErrorCode Unregister()
        {
            // Start with default unregistration.
            EwErrorCode errorCode = base.Unregister();
            if (errorCode != EwErrorCode.EW_NO_ERROR) 
            {
                return errorCode;
            }

            // Add on unregistration to remove the button.
            return UnregisterAdminButton();
        }

        private EwErrorCode RegisterAdminButton()
        {
            // Create a new Group in the Tools -> Admin tab
            EwErrorCode errorCode;
            EwRibbonX ribbon = AddinContainer.Get<EwApplicationX>().getEwRibbon(out errorCode);
            if (errorCode != EwErrorCode.EW_NO_ERROR) 
            { 
                return errorCode; 
            }

            // Get the Admin tab.
            EwRibbonTabX adminTab = null;
            int tabCount = ribbon.getTabCount(out _);
            for (int i = 0; i < tabCount; ++i) 
            {
                EwRibbonTabX tab = ribbon.getTabAt(i, out _);
                if (tab == null)
                {
                    continue;
                }

                int tabId = tab.getID(out _);
                // The Admin tab is found by its main tab type ID rather than by caption.
                if (tabId == Convert.ToInt32(EwRibbonMainTabType.kEwRibbonMainTabAdmin))
                {
                    adminTab = tab;
                    break;
                }
            }

            // The absence of an Admin tab is not treated as an error, so registration still
            // succeeds without a button.
            if (adminTab == null)
            {
                // Skip creating a group and button if the admin tab was not found.
                return EwErrorCode.EW_NO_ERROR;
            }

            // Find or create the ECP group on the Admin tab to add the button to
            EwRibbonGroupX group = null;
            int groupCount = adminTab.getGroupCount(out _);
            for (int i = 0; i < groupCount; ++i)
            {
                EwRibbonGroupX oneGroup = adminTab.getGroupAt(i, out _);
                // The group is matched by its fixed caption, so a second command from this add-in
                // reuses the same group instead of adding a duplicate.
                if (string.Equals(oneGroup.getCaption(out _), NonTranslatableResource.ECP))
                {
                    group = oneGroup;
                    break;
                }
            }

            if (group == null)
            {
                group = adminTab.addGroup(NonTranslatableResource.ECP, out errorCode);
            }
            // errorCode still holds the ribbon lookup result when an existing group was reused, so
            // this check only matters after addGroup.
            if (errorCode != EwErrorCode.EW_NO_ERROR) 
            { 
                return errorCode; 
            }

            // Create the button control to represent this command class
            EwRibbonControlX button = group.insertControl(-1, EwRibbonControlType.kControlButton, CommandName, out errorCode);
            // A null button with EW_NO_ERROR returns success without setting a caption.
            if (button == null || errorCode != EwErrorCode.EW_NO_ERROR) 
            { 
                return errorCode; 
            }

            button.setCaption(getDescription(out _));
            button.setToolTip("Delete cookies and other persistent files\nDelete persistent files");

            return EwErrorCode.EW_NO_ERROR;
        }

        private EwErrorCode UnregisterAdminButton()
        {
            // Get the ribbon
            EwErrorCode errorCode;
            EwRibbonX ribbon = AddinContainer.Get<EwApplicationX>().getEwRibbon(out errorCode);
            if (errorCode != EwErrorCode.EW_NO_ERROR) 
            { 
                return errorCode; 
            }

            // Get the Admin tab.
            EwRibbonTabX adminTab = null;
            int tabCount = ribbon.getTabCount(out _);
            for (int i = 0; i < tabCount; ++i) 
            {
                EwRibbonTabX tab = ribbon.getTabAt(i, out _);
                if (tab == null)
                {
                    continue;
                }

                int tabId = tab.getID(out _);
                // Unlike registration, this loop has no break, so the last matching tab wins.
                if (tabId == Convert.ToInt32(EwRibbonMainTabType.kEwRibbonMainTabAdmin))
                {
                    adminTab = tab;
                }
            }

            if (adminTab == null)
            {
                // Skip tearing down a group and button if the admin tab was not found.
                return EwErrorCode.EW_NO_ERROR;
            }

            // The group count is read again on every pass because removeGroup shrinks the list,
            // but i still advances after a removal, so a matching group directly after the removed
            // one is skipped.
            for (int i = 0; i < adminTab.getGroupCount(out _); ++i)
            {
                EwRibbonGroupX group = adminTab.getGroupAt(i, out _);
                if (string.Equals(group.getCaption(out _), NonTranslatableResource.ECP))
                {
                    group.removeAll();
                    errorCode = adminTab.removeGroup(i);
                }
            }

            // Only the result of the last group removal is returned; when no group matched, this
            // is the ribbon lookup result.
            return errorCode;
        }

        /// <summary>
        /// Will clear the cache of the ECP downloader.
        /// </summary>
        /// <param name="commandContextX">Context object of the command</param>
        /// <returns>EW_NO_ERROR or an error code</returns>
        public override EwErrorCode execute(EwCommandContextX commandContextX)
        {
            const String EcpDownloaderProcessName = NonTranslatableResource.ECPDownloaderProcess;
            EwErrorCode errorCode;

            EwDialogTaskX task = AddinContainer.Get<EwApplicationX>().getEwDialogTask(out errorCode);
            task.setInstructions(string.Format(ResourceMapping.LoadStrEwiUiRc(EwUiCommonResourceText.k_EW_STR_RESET_CACHE_OF_ECP_PAN), NonTranslatableResource.ECP));
            task.setContent(string.Format(ResourceMapping.LoadStrEwiUiRc(EwUiCommonResourceText.k_EW_STR_THIS_COMMAND_WILL_REMOVE_ALL_ECP_CACHE), NonTranslatableResource.ECP));
            task.setMainIcon(EwIconIndex.kIconHelp);
            task.addButton(string.Format(ResourceMapping.LoadStrEwiUiRc(EwUiCommonResourceText.k_EW_STR_YEW_ECP_CACHE_WILL_BE_REMOVED), NonTranslatableResource.ECP), (int)EwDialogButtonResults.kDialogButtonResultOk);
            task.addButton(ResourceMapping.LoadStrEwiUiRc(EwUiCommonResourceText.k_EW_STR_ECP_DO_NOTHING), (int)EwDialogButtonResults.kDialogButtonResultCancel);

            // Closing the dialog or choosing the second button leaves the cache untouched and
            // counts as success.
            int result = task.show(out errorCode);
            if (result != (int)EwDialogButtonResults.kDialogButtonResultOk)
            {
                return EwErrorCode.EW_NO_ERROR;
            }

            string dataDirectory = AddinContainer.Get<EwApplicationX>().getFolderPath(EwApplicationFolderPathValue.kApplicationFolderTemporary, out errorCode);

            if (errorCode != EwErrorCode.EW_NO_ERROR)
            {
                return errorCode;            
            }

            // The data folder is a sibling of the temporary folder: a temporary path of
            // C:\Data\Temp gives C:\Data\EcpDownloader. Parent is null when the temporary folder
            // is a drive root, and the resulting exception is thrown here, outside the try block.
            string dataDirPath = Path.Combine(new DirectoryInfo(dataDirectory).Parent.FullName, "EcpDownloader");

            try
            {
                // Every process with this name is ended, and waited for, before the folder is
                // deleted, because a running downloader can hold files open and make the recursive
                // delete fail with an IOException. One that has already exited is skipped.
                foreach (var process in System.Diagnostics.Process.GetProcessesByName(EcpDownloaderProcessName))
                {
                    using (process)
                    {
                        try
                        {
                            process.Kill();
                            process.WaitForExit();
                        }
                        catch (InvalidOperationException)
                        {
                        }
                    }
                }

                if (new DirectoryInfo(dataDirPath).Exists)
                {
                    Directory.Delete(dataDirPath, true);
                }
            }
            catch (ArgumentNullException)
            {
                errorCode = EwErrorCode.EW_CANNOT_REMOVE;
            }
            catch (UnauthorizedAccessException)
            {
                errorCode = EwErrorCode.EW_CANNOT_REMOVE;
            }
            catch (PathTooLongException)
            {
                errorCode = EwErrorCode.EW_CANNOT_REMOVE;
            }
            catch (ArgumentException)
            {
                errorCode = EwErrorCode.EW_CANNOT_REMOVE;
            }
            catch (DirectoryNotFoundException)
            {
                errorCode = EwErrorCode.EW_CANNOT_REMOVE;
            }
            catch (IOException)
            {
                errorCode = EwErrorCode.EW_CANNOT_REMOVE;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                errorCode = EwErrorCode.EW_CANNOT_REMOVE;
            }

            // The application is closed whether or not the removal succeeded, so an
            // EW_CANNOT_REMOVE result is returned only after the close has been requested.
            AddinContainer.Get<EwApplicationX>().close();

            return errorCode;
        }

        /// <summary>
        /// Description of the command.
        /// This is displayed to the user and shows up in the Menu options and in Quick Access.
        /// </summary>
        /// <param name="errorCode">EW_NO_ERROR or an error code</param>
        /// <returns>Description of the command</returns>
        public override String getDescription(out EwErrorCode errorCode)
        {
            errorCode = EwErrorCode.EW_NO_ERROR;
            return ResourceMapping.LoadStrEwiUiRc(EwUiCommonResourceText.k_EW_STR_RESET_CACHE_OF_ECP_PAN_TOOLTIP);
        }
    }
}
