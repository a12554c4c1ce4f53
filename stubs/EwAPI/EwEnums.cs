// Stand-in for the enumerations of the host application's API (EwAPI): only the members the add-in uses.
// The assembly stands for the API's interop assembly, whose type library the event delegates name.
using System.Runtime.InteropServices;

[assembly: Guid("4714D4C0-5AA9-47F7-82FF-458B341E7052")]
[assembly: ImportedFromTypeLib("EwAPI")]

namespace EwAPI
{
    public enum EwErrorCode { EW_NO_ERROR, EW_UNDEFINED_ERROR, EW_BAD_INPUTS, EW_INVALID_OBJECT, EW_FILE_NOT_FOUND, EW_CANNOT_REMOVE }

    public enum EwSeSoftType { kEwSeSoftTypeElectricalSchematicDesign = 1, kEwSeSoftTypeSwElectrical2DApp = 2 }

    public enum EwRibbonMainTabType { kEwRibbonMainTabAdmin = 9 }

    public enum EwRibbonControlType { kControlButton }

    public enum EwRibbonButtonSize { kButtonSize16 }

    public enum EwIconIndex { kIconHelp }

    public enum EwDialogButtonResults { kDialogButtonResultOk = 1, kDialogButtonResultCancel = 2 }

    public enum EwApplicationFolderPathValue { kApplicationFolderTemporary }

    public enum EwApplicationSettingsValue { kLanguageCode }

    public enum AuthorizedFeatureType { kFeatureGeneralUnarchiveAnywhere }
}
