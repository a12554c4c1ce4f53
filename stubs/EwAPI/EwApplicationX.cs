// Stand-in for the host application's object (EwAPI.EwApplicationX): keeps the ribbon, the registered
// commands, the user profile and the application's folders (below one data folder) in memory.
using System.Collections.Generic;
using System.IO;

namespace EwAPI
{
    /// <summary>Command as the host runs it when its button is clicked.</summary>
    public interface EwCommandX
    {
        EwErrorCode execute(EwCommandContextX commandContextX);
    }

    public class EwCommandContextX
    {
    }

    public class EwApplicationX
    {
        private readonly string dataFolder;
        private readonly Dictionary<string, string> userProfile = new();

        public EwApplicationX(string dataFolder, EwSeSoftType softType)
        {
            this.dataFolder = dataFolder;
            SoftType = softType;
        }

        public EwSeSoftType SoftType { get; set; }
        public bool IsClosed { get; private set; }
        public Dictionary<string, EwCommandX> Commands { get; } = new();
        public EwRibbonX Ribbon { get; } = new();
        public EwRightsManagerX RightsManager { get; } = new();
        public EwEnvironmentX Environment { get; } = new();
        public EwDockingPaneManagerX DockingPaneManager { get; } = new();

        internal static T NoError<T>(T value, out EwErrorCode errorCode)
        {
            errorCode = EwErrorCode.EW_NO_ERROR;
            return value;
        }

        public EwSeSoftType getSoftType(out EwErrorCode errorCode) => NoError(SoftType, out errorCode);
        public EwRibbonX getEwRibbon(out EwErrorCode errorCode) => NoError(Ribbon, out errorCode);
        public EwRightsManagerX getEwRightsManager(out EwErrorCode errorCode) => NoError(RightsManager, out errorCode);
        public EwEnvironmentX getEwEnvironment(out EwErrorCode errorCode) => NoError(Environment, out errorCode);
        public EwDockingPaneManagerX getEwDockingPaneManager(out EwErrorCode errorCode) => NoError(DockingPaneManager, out errorCode);
        public EwDialogTaskX getEwDialogTask(out EwErrorCode errorCode) => NoError(new EwDialogTaskX(), out errorCode);
        public EwDialogProgressX getEwDialogProgress(out EwErrorCode errorCode) => NoError(new EwDialogProgressX(), out errorCode);
        public EwApplicationSettingsX getEwApplicationSettings(out EwErrorCode errorCode) => NoError(new EwApplicationSettingsX(), out errorCode);
        public string getCompanyName(out EwErrorCode errorCode) => NoError("EwCompany", out errorCode);
        public string getSoftwareName(out EwErrorCode errorCode) => NoError("EwElectrical", out errorCode);
        public string getApplicationVersion() => "1.0";

        /// <summary>Only the temporary folder is asked for: Temp below the data folder.</summary>
        public string getFolderPath(EwApplicationFolderPathValue folder, out EwErrorCode errorCode)
        {
            return NoError(Directory.CreateDirectory(Path.Combine(dataFolder, "Temp")).FullName, out errorCode);
        }

        public string readUserProfile(string id, string defaultValue, out EwErrorCode errorCode)
        {
            return NoError(userProfile.TryGetValue(id, out string value) ? value : defaultValue, out errorCode);
        }

        public void writeUserProfile(string id, string value) => userProfile[id] = value;

        public void close() => IsClosed = true;
    }

    public class EwApplicationSettingsX
    {
        public string getValue(EwApplicationSettingsValue value, out EwErrorCode errorCode) => EwApplicationX.NoError("en-US", out errorCode);
    }

    /// <summary>Stands for the user's rights: grants the features it holds.</summary>
    public class EwRightsManagerX
    {
        public HashSet<AuthorizedFeatureType> Features { get; } = new() { AuthorizedFeatureType.kFeatureGeneralUnarchiveAnywhere };

        public bool canUseFeature(AuthorizedFeatureType feature, bool showMessage) => Features.Contains(feature);
    }

    /// <summary>Records the archives it is asked to unarchive, with or without the wizard.</summary>
    public class EwEnvironmentX
    {
        public List<string> Unarchived { get; } = new();

        public EwDialogUnarchiveEnvironnementX getEwUnArchiveWizard(out EwErrorCode errorCode) => EwApplicationX.NoError(new EwDialogUnarchiveEnvironnementX(this), out errorCode);

        public void unarchiveEnvironment(ref string archiveFilePath) => Unarchived.Add(archiveFilePath);
    }

    public class EwDialogUnarchiveEnvironnementX
    {
        private readonly EwEnvironmentX environment;
        private string archiveFilePath;

        internal EwDialogUnarchiveEnvironnementX(EwEnvironmentX environment) => this.environment = environment;

        public void setArchiveFilePath(string path) => archiveFilePath = path;

        public void show() => environment.Unarchived.Add("wizard: " + archiveFilePath);
    }
}
