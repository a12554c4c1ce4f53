// Stand-in for the host application's dialogs (EwAPI.EwDialogTaskX, EwDialogProgressX) and docking panes
// (EwAPI.EwDockingPaneManagerX, EwDockingPaneX). The task dialog prints its texts and numbered buttons and
// reads the chosen button's number from standard input ("x" ticks its check box); end of input closes it
// without a button (0).
using System;
using System.Collections.Generic;

namespace EwAPI
{
    public class EwDialogTaskX
    {
        private readonly Dictionary<int, string> buttons = new();
        private string instructions, content, checkText;
        private bool checkState;

        public void setInstructions(string text) => instructions = text;
        public void setContent(string text) => content = text;
        public void setMainIcon(EwIconIndex icon) { }
        public void addButton(string text, int id) => buttons[id] = text;

        public void setCheck(string text, bool check)
        {
            checkText = text;
            checkState = check;
        }

        public bool getCheckState() => checkState;

        public int show(out EwErrorCode errorCode)
        {
            errorCode = EwErrorCode.EW_NO_ERROR;
            Console.WriteLine(instructions);
            Console.WriteLine(content);
            if (checkText != null)
            {
                Console.WriteLine($"[{(checkState ? "x" : " ")}] {checkText} (x to tick)");
            }
            foreach (var button in buttons)
            {
                Console.WriteLine($"  {button.Key}: {button.Value}");
            }

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "x")
                {
                    checkState = !checkState;
                }
                else if (int.TryParse(line, out int id) && buttons.ContainsKey(id))
                {
                    return id;
                }
            }
            return 0;
        }
    }

    public class EwDialogProgressX
    {
        private string title, message;

        public void setTitle(string text) => title = text;
        public void setMessage(string text) => message = text;
        public void setSnake(int snake) { }
        public void setCancelEnable(int enable) { }

        public void show(int show)
        {
            if (show != 0)
            {
                Console.WriteLine($"{title}: {message}");
            }
        }
    }

    public class EwDockingPaneManagerX
    {
        private string guid;

        public List<EwDockingPaneX> Panes { get; } = new();

        public void setGUID(string guid) => this.guid = guid;

        public EwDockingPaneX createPane(string caption, out EwErrorCode errorCode)
        {
            errorCode = EwErrorCode.EW_NO_ERROR;
            var pane = new EwDockingPaneX { Caption = caption };
            Panes.Add(pane);
            return pane;
        }
    }

    // The API's event delegates, as its interop assembly defines them: src/EwAPI/EwAPI.cs holds the add-in's
    // embedded copies (TypeIdentifier), which the compiler matches to these by type library and name.
    public delegate void _IEwDockingPaneXEvents_onClosePaneEventHandler();
    public delegate void _IEwDockingPaneXEvents_onShowWindowEventHandler();

    /// <summary>A new pane is closed until shown; show and close raise the pane's events.</summary>
    public class EwDockingPaneX
    {
        private bool closed = true;

        public string Caption { get; set; }
        public ulong WindowHandle { get; private set; }

        public event _IEwDockingPaneXEvents_onClosePaneEventHandler onClosePane;
        public event _IEwDockingPaneXEvents_onShowWindowEventHandler onShowWindow;

        public void attach(ulong windowHandle) => WindowHandle = windowHandle;

        public bool isClosed(out EwErrorCode errorCode) => EwApplicationX.NoError(closed, out errorCode);

        public bool isHidden(out EwErrorCode errorCode) => EwApplicationX.NoError(false, out errorCode);

        public void show(bool activate)
        {
            closed = false;
            onShowWindow?.Invoke();
        }

        public void close()
        {
            closed = true;
            onClosePane?.Invoke();
        }
    }
}
