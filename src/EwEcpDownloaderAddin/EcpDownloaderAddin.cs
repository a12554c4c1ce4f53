using ElectricalAddinSDK.General;

namespace EwEcpDownloaderAddin
{
    /// <summary>
    /// Entry class that the host application creates to load the add-in; its commands are
    /// registered only for the software types that can use the ECP.
    /// </summary>
    public class EcpDownloaderAddin : AbstractAddin
    {
        protected override bool CanRegisterCommands() => EcpPane.CanRegisterECPFromSoftType();
    }
}
