/*
 * xUnit tests drive EcpDownloaderAddin against an EwApplicationX built over a fresh temporary data
 * folder: each test loads the add-in for a soft type, then checks ribbon groups, commands, docking
 * panes, files or registry values. Private EcpPane members are reached by reflection through Call.
 * Dialog answers are supplied as lines on Console.In before a command or prompt runs. Parallel
 * runs are switched off for the assembly because tests share process-wide state: Console.In,
 * environment variables and the current user's registry.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using EwAPI;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EwEcpDownloaderAddin.Tests
{
    public class AddinTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own folder named with a
        /// 32-hex-digit GUID ("N" format). Dispose deletes it recursively, including anything the
        /// add-in wrote there.
        /// </summary>
        private readonly string dataFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ecp-tests-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly EcpDownloaderAddin addin = new();
        /// <summary>
        /// Set only by Load, so Group, Click and the ribbon properties need Load to have run first.
        /// </summary>
        private EwApplicationX application;

        public void Dispose() => Directory.Delete(dataFolder, true);

        private EwApplicationX Load(EwSeSoftType softType)
        {
            application = new EwApplicationX(dataFolder, softType);
            // A failed load stops the test here, before any ribbon or command check runs.
            Assert.Equal(EwErrorCode.EW_NO_ERROR, addin.onLoadAddin(application));
            return application;
        }

        /// <summary>
        /// The command registered under "launchEcpPane" is the pane itself; the cast throws if the
        /// add-in registered some other object.
        /// </summary>
        private EcpPane LoadPane() => (EcpPane)Load(EwSeSoftType.kEwSeSoftTypeElectricalSchematicDesign).Commands["launchEcpPane"];

        /// <summary>
        /// Single throws when no tab, or more than one, has the ID. SingleOrDefault yields null for
        /// an absent group, which the unregistered-state check relies on for the ECP group.
        /// </summary>
        private EwRibbonGroupX Group(int tabID, string caption) =>
            application.Ribbon.Tabs.Single(tab => tab.ID == tabID).Groups.SingleOrDefault(group => group.Caption == caption);

        private EwRibbonGroupX WindowsGroup => Group(3, "Windows");
        private EwRibbonGroupX EcpGroup => Group((int)EwRibbonMainTabType.kEwRibbonMainTabAdmin, "ECP");

        private EwErrorCode Click(string commandName, string answers)
        {
            // Execute reads its answers from Console.In; an empty string means input ends at once.
            Console.SetIn(new StringReader(answers));
            return application.Commands[commandName].execute(new EwCommandContextX());
        }

        /// <summary>
        /// Only non-public instance methods are found. An exception thrown inside the invoked
        /// method arrives wrapped in TargetInvocationException.
        /// </summary>
        private static object Call(EcpPane pane, string method, params object[] arguments) =>
            typeof(EcpPane).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pane, arguments);

        private void AssertNoCommandIsRegistered()
        {
            // The Windows group must still exist after unload; only command-bearing controls must
            // be gone from it.
            Assert.Empty(application.Commands);
            Assert.Null(EcpGroup);
            Assert.DoesNotContain(WindowsGroup.Controls, control => control.CommandName != null);
        }

        /// <summary>
        /// The offset is how far the pane button sits after the properties browser control. If the
        /// browser is at index 4, the schematic button is expected at 7 and the 2D button at 5.
        /// </summary>
        [Theory]
        [InlineData(EwSeSoftType.kEwSeSoftTypeElectricalSchematicDesign, 3, "Electrical Content Portal")]
        [InlineData(EwSeSoftType.kEwSeSoftTypeSwElectrical2DApp, 1, "")]
        public void Load_PutsTheResetButtonInTheEcpGroupAndThePaneButtonAfterThePropertiesBrowser(EwSeSoftType softType, int offset, string caption)
        {
            Load(softType);

            EwRibbonControlX resetButton = EcpGroup.Controls.Single();
            // Tuple equality compares command name, caption and tooltip element by element in one
            // assertion.
            Assert.Equal(("resetecpcookies", "Reset ECP cache", "Delete cookies and other persistent files\nDelete persistent files"),
                (resetButton.CommandName, resetButton.Caption, resetButton.ToolTip));

            int propertiesBrowser = WindowsGroup.Controls.FindIndex(control => control.ID == EcpPane.SidePanel_ID_VIEW_DIALOG_PROPERTIES_BROWSER);
            EwRibbonControlX paneButton = WindowsGroup.Controls[propertiesBrowser + offset];
            Assert.Equal(("launchEcpPane", caption, "Electrical Content Portal", "Display the side panel of Electrical Content Portal Downloader"),
                (paneButton.CommandName, paneButton.Caption, paneButton.ToolTip, paneButton.Description));
            Assert.True(File.Exists(paneButton.ImagePath));
        }

        [Fact]
        public void Load_InAnotherSoftType_RegistersNothing()
        {
            // The literal 0 converts implicitly to the enum and gives a soft type other than the
            // two loaded above.
            Load(0);

            AssertNoCommandIsRegistered();
        }

        [Fact]
        public void Unload_RemovesBothCommandsAndTheEcpGroup()
        {
            Load(EwSeSoftType.kEwSeSoftTypeElectricalSchematicDesign);

            Assert.Equal(EwErrorCode.EW_NO_ERROR, addin.onUnloadAddin());

            AssertNoCommandIsRegistered();
        }

        /// <summary>
        /// Only "1" resets. "2" and empty input, where no line can be read, both leave the folder
        /// and the application untouched.
        /// </summary>
        [Theory]
        [InlineData("1\n", true)]
        [InlineData("2\n", false)]
        [InlineData("", false)]
        public void ResetEcpCache_OnlyOkDeletesTheDownloaderFolderAndClosesTheApplication(string answers, bool reset)
        {
            Load(EwSeSoftType.kEwSeSoftTypeElectricalSchematicDesign);
            // The Cache subfolder makes the downloader folder non-empty, so the reset must delete
            // recursively for it to disappear.
            string downloaderFolder = Directory.CreateDirectory(Path.Combine(dataFolder, "EcpDownloader", "Cache")).Parent.FullName;

            Assert.Equal(EwErrorCode.EW_NO_ERROR, Click("resetecpcookies", answers));

            Assert.Equal(reset, !Directory.Exists(downloaderFolder));
            Assert.Equal(reset, application.IsClosed);
        }

        [Fact]
        public void LaunchEcpPane_SharesTheCommonTextsWithTheDownloader()
        {
            Load(EwSeSoftType.kEwSeSoftTypeElectricalSchematicDesign);

            // Under Mono, execute stops where it first needs WPF.
            Exception exception = Record.Exception(() => Click("launchEcpPane", ""));
            // Any exception other than TypeLoadException fails the test, with its full text shown.
            Assert.True(exception == null || exception is TypeLoadException, exception?.ToString());

            string[] lines = File.ReadAllLines(Path.Combine(dataFolder, "Temp", "ECP", "CommonResources.ecpres"));
            Assert.Equal(new[] { "k_EW_STR_ECP_DELETE_DOWNLOADED_ARCHIVE", "Delete the downloaded archive" }, lines.Take(2));
            // The first two lines are a key followed by its text; the file must hold six lines in
            // all.
            Assert.Equal(6, lines.Length);
        }

        [Fact]
        public void Pane_IsShownOnlyWithTheRightAndTheButtonCheckFollowsIt()
        {
            EcpPane pane = LoadPane();
            EwRibbonControlX paneButton = WindowsGroup.Controls.Single(control => control.CommandName == "launchEcpPane");

            // 42 is an arbitrary handle; the single docking pane must carry it back.
            Call(pane, "Add2dPan", 42UL);
            EwDockingPaneX dockingPane = application.DockingPaneManager.Panes.Single();
            Assert.Equal((42UL, "Electrical Content Portal", true, true), (dockingPane.WindowHandle, dockingPane.Caption, pane.IsVisible, paneButton.Check));

            // With no features left, showing the pane is refused, so it stays hidden and the
            // button unchecked.
            application.RightsManager.Features.Clear();
            Call(pane, "ShowHidePan", true);
            Assert.Equal((false, false), (pane.IsVisible, paneButton.Check));
        }

        [Fact]
        public void EcpServiceTicket_IsAskedOfTheConnectionServerAtTheEnvironmentsPort()
        {
            EcpPane pane = LoadPane();
            using Process server = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConnectionServer.exe")) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            Environment.SetEnvironmentVariable(EcpPane.ENV_VAR_NAME_GRPC_PORT, server.StandardOutput.ReadLine());
            try
            {
                var tickets = new[] { (string)Call(pane, "GetEcpServiceTicket"), (string)Call(pane, "GetEcpServiceTicket") };
                // Each ticket must be 32 lowercase hex digits, and the two calls must return
                // different tickets.
                Assert.All(tickets, ticket => Assert.Matches("^[0-9a-f]{32}$", ticket));
                Assert.NotEqual(tickets[0], tickets[1]);
            }
            finally
            {
                // The variable is cleared even when an assertion fails. The server is then sent a
                // line on its input and waited on.
                Environment.SetEnvironmentVariable(EcpPane.ENV_VAR_NAME_GRPC_PORT, null);
                server.StandardInput.WriteLine();
                server.WaitForExit();
            }
        }

        [Theory]
        [InlineData(".tewzipShow", true)]
        [InlineData(".tewzipHide", true)]
        [InlineData(".tewzipPart", false)]
        public void DownloadedArchive_IsRenamedBackToTewzipOnlyWhenMarkedShowOrHide(string extension, bool unarchived)
        {
            // The archive lands in the pane's own download folder, where the rename handler looks
            // for it.
            EcpPane pane = LoadPane();
            string archive = Path.Combine(pane.GetECPTewzipDownloadFolderPath(), "parts" + extension);
            File.WriteAllText(archive, "");

            // Unarchiving itself needs Dispatcher.Invoke(Action), which Mono's WindowsBase lacks.
            Record.Exception(() => Call(pane, "OnRenamed", null, new RenamedEventArgs(WatcherChangeTypes.Renamed, Path.GetDirectoryName(archive), Path.GetFileName(archive), "parts.tewzip")));

            // ChangeExtension turns "parts.tewzipShow" into "parts.tewzip". Exactly one of the two
            // names must exist afterwards.
            Assert.Equal((unarchived, !unarchived), (File.Exists(Path.ChangeExtension(archive, ".tewzip")), File.Exists(archive)));
        }

        [Fact]
        public void DownloadedArchive_TheDoNotShowAgainBoxMutesTheQuestionOnlyWhenAccepted()
        {
            EcpPane pane = LoadPane();

            // Each prompt reads two lines. "2" refuses and "1" accepts, and Peek returning -1
            // shows both lines were consumed. The third call returns true with no input, because
            // the acceptance was remembered.
            Console.SetIn(new StringReader("x\n2\n"));
            Assert.False((bool)Call(pane, "AskForUnarchiveWithoutInterface"));
            Console.SetIn(new StringReader("x\n1\n"));
            Assert.True((bool)Call(pane, "AskForUnarchiveWithoutInterface"));
            Assert.Equal(-1, Console.In.Peek());
            Console.SetIn(new StringReader(""));
            Assert.True((bool)Call(pane, "AskForUnarchiveWithoutInterface"));
        }

        [Fact]
        public void RequestFile_ClosesTheApplication()
        {
            EcpPane pane = LoadPane();
            // The watcher must be running before the request file appears, or its creation goes
            // unnoticed.
            Call(pane, "InitECPRequestFileWatcher");

            File.WriteAllText(Path.Combine(dataFolder, "Temp", "ECP", "ECPRequest.ecpreq"), "");

            // The watcher reacts asynchronously, so this polls at most 100 times at 100 ms, about
            // ten seconds in all.
            for (int wait = 0; wait < 100 && !application.IsClosed; ++wait)
            {
                Thread.Sleep(100);
            }
            Assert.True(application.IsClosed);
        }

        [Fact]
        public void TimeOut_IsReadFromTheRegistryWithSixtySecondsByDefault()
        {
            EcpPane pane = LoadPane();
            // The property is read afresh on each access, so a value written to the registry later
            // shows up on the next read.
            PropertyInfo timeOut = typeof(EcpPane).GetProperty("mTimeOut", BindingFlags.Instance | BindingFlags.NonPublic);
            string keyName = EcpDlRegistry.GetRegistryKeyName(application.getCompanyName(out _), application.getSoftwareName(out _));
            // Passing false lets the delete succeed when the key is absent, which gives the
            // default of 60.
            Registry.CurrentUser.DeleteSubKeyTree(keyName, false);

            Assert.Equal(60, timeOut.GetValue(pane));

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyName))
            {
                // The value is stored as the string "5" but read back as the integer 5.
                key.SetValue("TimeOut", "5");
            }
            Assert.Equal(5, timeOut.GetValue(pane));
            Registry.CurrentUser.DeleteSubKeyTree(keyName);
        }
    }
}
