// Stand-in for the host application's ribbon (EwAPI.EwRibbonX and its tabs, groups and controls), kept in
// memory: an Admin tab, and tab 3 whose group 30 holds the properties browser among other controls.
using System.Collections.Generic;

namespace EwAPI
{
    public class EwRibbonX
    {
        /// <summary>Control id of the properties browser (the add-in's SidePanel_ID_VIEW_DIALOG_PROPERTIES_BROWSER).</summary>
        public const int PropertiesBrowserControlID = 33100;

        public List<EwRibbonTabX> Tabs { get; } = new()
        {
            new EwRibbonTabX(3, "View", new EwRibbonGroupX(30, "Windows", new(301, "Explorer"), new(PropertiesBrowserControlID, "Properties"),
                new(302, "Output"), new(303, "Components"), new(304, "Libraries"))),
            new EwRibbonTabX((int)EwRibbonMainTabType.kEwRibbonMainTabAdmin, "Admin", new EwRibbonGroupX(91, "Tools", new EwRibbonControlX(911, "Options"))),
        };

        public int getTabCount(out EwErrorCode errorCode) => EwApplicationX.NoError(Tabs.Count, out errorCode);

        public EwRibbonTabX getTabAt(int index, out EwErrorCode errorCode) => EwApplicationX.NoError(Tabs[index], out errorCode);
    }

    public class EwRibbonTabX
    {
        public EwRibbonTabX(int id, string caption, params EwRibbonGroupX[] groups)
        {
            ID = id;
            Caption = caption;
            Groups.AddRange(groups);
        }

        public int ID { get; }
        public string Caption { get; }
        public List<EwRibbonGroupX> Groups { get; } = new();

        public int getID(out EwErrorCode errorCode) => EwApplicationX.NoError(ID, out errorCode);

        public int getGroupCount(out EwErrorCode errorCode) => EwApplicationX.NoError(Groups.Count, out errorCode);

        public EwRibbonGroupX getGroupAt(int index, out EwErrorCode errorCode) => EwApplicationX.NoError(Groups[index], out errorCode);

        public EwRibbonGroupX addGroup(string caption, out EwErrorCode errorCode)
        {
            errorCode = EwErrorCode.EW_NO_ERROR;
            var group = new EwRibbonGroupX(0, caption);
            Groups.Add(group);
            return group;
        }

        public EwErrorCode removeGroup(int index)
        {
            Groups.RemoveAt(index);
            return EwErrorCode.EW_NO_ERROR;
        }
    }

    public class EwRibbonGroupX
    {
        public EwRibbonGroupX(int id, string caption, params EwRibbonControlX[] controls)
        {
            ID = id;
            Caption = caption;
            Controls.AddRange(controls);
        }

        public int ID { get; }
        public string Caption { get; }
        public List<EwRibbonControlX> Controls { get; } = new();

        public string getCaption(out EwErrorCode errorCode) => EwApplicationX.NoError(Caption, out errorCode);

        /// <summary>A negative position appends the control.</summary>
        public EwRibbonControlX insertControl(int position, EwRibbonControlType type, string commandName, out EwErrorCode errorCode)
        {
            errorCode = EwErrorCode.EW_NO_ERROR;
            var control = new EwRibbonControlX(0, null) { CommandName = commandName };
            Controls.Insert(position < 0 ? Controls.Count : position, control);
            return control;
        }

        public void removeAll() => Controls.Clear();
    }

    public class EwRibbonControlX
    {
        public EwRibbonControlX(int id, string caption)
        {
            ID = id;
            Caption = caption;
        }

        public int ID { get; }
        public string CommandName { get; set; }
        public string Caption { get; private set; }
        public string ToolTip { get; private set; }
        public string Description { get; private set; }
        public string ImagePath { get; private set; }
        public bool Check { get; private set; }

        public void setCaption(string caption) => Caption = caption;
        public void setToolTip(string toolTip) => ToolTip = toolTip;
        public void setDescription(string description) => Description = description;
        public void setImage(string imagePath) => ImagePath = imagePath;
        public void setSize(EwRibbonButtonSize size) { }
        public void setCheck(bool check) => Check = check;
    }
}
