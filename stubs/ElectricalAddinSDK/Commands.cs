// Stand-in for the add-in SDK's commands (ElectricalAddinSDK.Commands): a command enters the host stand-in
// under its name when registered; a ribbon command also puts its control in the group it selects.
using System.Linq;
using ElectricalAddinSDK.General;
using EwAPI;

namespace ElectricalAddinSDK.Commands
{
    public abstract class AbstractCommand : EwCommandX
    {
        public virtual int CreationOrder => 0;
        public abstract string CommandName { get; }

        public abstract EwErrorCode execute(EwCommandContextX commandContextX);
        public abstract string getDescription(out EwErrorCode errorCode);

        public virtual int getFlags(out EwErrorCode errorCode)
        {
            errorCode = EwErrorCode.EW_NO_ERROR;
            return 0;
        }

        public virtual EwErrorCode Register()
        {
            AddinContainer.Get<EwApplicationX>().Commands[CommandName] = this;
            return EwErrorCode.EW_NO_ERROR;
        }

        public virtual EwErrorCode Unregister()
        {
            AddinContainer.Get<EwApplicationX>().Commands.Remove(CommandName);
            return EwErrorCode.EW_NO_ERROR;
        }
    }

    public abstract class AbstractRibbonCommand : AbstractCommand
    {
        /// <summary>ID of the tab, as text.</summary>
        protected abstract string RibbonTabSelector { get; }
        /// <summary>ID of the group in that tab, as text.</summary>
        protected abstract string RibbonGroupSelector { get; }
        protected abstract string ControlCaption { get; }
        protected abstract string ControlImagePath { get; }
        protected abstract EwRibbonControlType RibbonControlType { get; }
        protected abstract EwRibbonButtonSize RibbonButtonSize { get; }
        protected abstract string Tooltip { get; }

        /// <summary>A negative position appends the control to the group.</summary>
        protected virtual int GetPositionToInsertCtrl() => -1;

        public override EwErrorCode Register()
        {
            EwRibbonGroupX group = FindGroup();
            if (group == null)
            {
                return EwErrorCode.EW_INVALID_OBJECT;
            }

            EwErrorCode errorCode = base.Register();
            if (errorCode != EwErrorCode.EW_NO_ERROR)
            {
                return errorCode;
            }

            EwRibbonControlX control = group.insertControl(GetPositionToInsertCtrl(), RibbonControlType, CommandName, out errorCode);
            return errorCode != EwErrorCode.EW_NO_ERROR ? errorCode : DefineControlProperties(control);
        }

        public override EwErrorCode Unregister()
        {
            FindGroup()?.Controls.RemoveAll(control => control.CommandName == CommandName);
            return base.Unregister();
        }

        protected virtual EwErrorCode DefineControlProperties(EwRibbonControlX currentControl)
        {
            currentControl.setCaption(ControlCaption);
            currentControl.setImage(ControlImagePath);
            currentControl.setToolTip(Tooltip);
            currentControl.setSize(RibbonButtonSize);
            return EwErrorCode.EW_NO_ERROR;
        }

        /// <summary>Position of the control in the selected group, -1 when it is not there.</summary>
        protected int GetCtrlIDPosition(int controlID)
        {
            return FindGroup()?.Controls.FindIndex(control => control.ID == controlID) ?? -1;
        }

        private EwRibbonGroupX FindGroup()
        {
            EwRibbonTabX tab = AddinContainer.Get<EwApplicationX>().getEwRibbon(out _).Tabs.FirstOrDefault(t => t.ID.ToString() == RibbonTabSelector);
            return tab?.Groups.FirstOrDefault(group => group.ID.ToString() == RibbonGroupSelector);
        }
    }
}
