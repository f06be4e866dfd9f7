/*
 * Drives the Main window and the Create dialog end to end inside a fresh temporary folder that is
 * made the current directory, so the program finds its templates and default sedona folder there.
 * Each test builds sedona folders with MakeSedona, copies template folders with CopyStubTemplate
 * and shows forms through Show, which keeps them for Dispose to close. Modal boxes are answered by
 * a WinForms timer whose ticks run whenever messages are pumped: in a modal loop, in Show or in
 * WaitFor. Tests run one at a time because they share the process's current directory and the
 * saved settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AppsTool.Tests
{
    /// <summary>
    /// Drives the real forms in a temporary working folder. Message boxes and the folder dialog are
    /// answered with OK by a timer, which records their caption and text.
    /// </summary>
    public class MainTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own root, which Dispose
        /// removes.
        /// </summary>
        private readonly string mRoot;
        /// <summary>
        /// Every shown form, closed in Dispose before the folder is deleted, so a running VM has
        /// ended by then.
        /// </summary>
        private readonly List<Form> mForms = new List<Form>();
        /// <summary>
        /// Entries read "caption|text"; a box without a caption gives "|text", as the Choose test
        /// expects.
        /// </summary>
        private readonly List<string> mDialogs = new List<string>();
        /// <summary>
        /// A Forms timer ticks on the UI thread, so it can reach a message box opened by
        /// PerformClick while that box's modal loop runs.
        /// </summary>
        private readonly System.Windows.Forms.Timer mDialogTimer = new System.Windows.Forms.Timer();

        public MainTests()
        {
            // The "N" format gives 32 hex digits without hyphens, so the folder name holds no
            // separators.
            mRoot = Path.Combine(Path.GetTempPath(), "appstool-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(mRoot);
            // Main resolves its default sedona folder from here, so a fresh Main over an unusable
            // saved folder uses mRoot/sedona.
            Directory.SetCurrentDirectory(mRoot);
            mDialogTimer.Interval = 100;
            mDialogTimer.Tick += AnswerDialogs;
            mDialogTimer.Start();
        }

        public void Dispose()
        {
            mDialogTimer.Dispose();
            foreach (Form form in mForms)
            {
                if (!form.IsDisposed)
                {
                    form.Close();
                }
            }
            // The process's current directory lies inside mRoot, so it is moved out first; Windows
            // will not delete a folder that is the current directory.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(mRoot, true);
        }

        [Fact]
        public void Start_ShowsResourceTexts_AndUsesSavedFolderOnlyWhenItHoldsApps()
        {
            // MakeSedona gives "saved" an empty apps subfolder, and the test expects Main to keep
            // a folder that has one.
            string saved = MakeSedona("saved");
            Main main = ShowMain(saved);

            // Reads the same culture's resources as the form, so each control text must match its
            // resource and not be empty.
            ResourceSet texts = new Utils(typeof(Main)).GetTargetResourceSet();
            foreach (string name in new string[] { "mOptionsGroupBox", "mLabelChooseSedonaAppDir", "mBtnChoose", "mLabelChooseSedonaApp", "mBtnCreate", "mBtnDelete", "mBtnStart", "mBtnStop", "mConsoleGroupBox" })
            {
                Assert.False(string.IsNullOrEmpty(texts.GetString(name + ".Text")));
                Assert.Equal(texts.GetString(name + ".Text"), Find<Control>(main, name).Text);
            }
            Assert.Equal(saved, Find<TextBox>(main, "mSedonaTextBox").Text);

            // "noapps" has no apps subfolder, so Main falls back to mRoot/sedona and creates it.
            Directory.CreateDirectory(Path.Combine(mRoot, "noapps"));
            Main fresh = ShowMain(Path.Combine(mRoot, "noapps"));
            Assert.Equal(Path.Combine(mRoot, "sedona"), Find<TextBox>(fresh, "mSedonaTextBox").Text);
            Assert.True(Directory.Exists(Path.Combine(mRoot, "sedona")));
        }

        [Fact]
        public void AppList_ListsAppsInNameOrder_AndFollowsTheTypedFolder()
        {
            // The apps are made as beta then alpha; the list must still read alpha, beta with the
            // first one selected.
            Main main = ShowMain(MakeSedona("site", "beta", "alpha"));
            ComboBox list = Find<ComboBox>(main, "mComBoxAppList");

            Assert.Equal(new object[] { "alpha", "beta" }, ItemsOf(list));
            Assert.Equal(0, list.SelectedIndex);
            Assert.True(Find<Button>(main, "mBtnStart").Enabled);
            Assert.True(Find<Button>(main, "mBtnDelete").Enabled);

            // Setting Text refreshes the list at once, with no pumping; an empty apps folder
            // clears the list and disables Start and Delete.
            Find<TextBox>(main, "mSedonaTextBox").Text = MakeSedona("empty");
            Assert.Empty(list.Items);
            Assert.False(Find<Button>(main, "mBtnStart").Enabled);
            Assert.False(Find<Button>(main, "mBtnDelete").Enabled);
        }

        [Fact]
        public void Choose_SavesAFolderWithApps_AndRefusesOneWithout()
        {
            Main main = ShowMain("");
            TextBox folder = Find<TextBox>(main, "mSedonaTextBox");
            string withApps = MakeSedona("chosen");
            string withoutApps = Path.Combine(mRoot, "plain");
            Directory.CreateDirectory(withoutApps);

            // The folder dialog opens on the box's folder, and the timer answers it with OK.
            folder.Text = withApps;
            // The folder dialog is modal; the timer presses OK, so the dialog returns the folder
            // that was typed.
            Find<Button>(main, "mBtnChoose").PerformClick();
            Assert.Equal(withApps, Properties.Settings.Default.SedonaDirectory);
            Assert.Equal(withApps, folder.Text);

            folder.Text = withoutApps;
            Find<Button>(main, "mBtnChoose").PerformClick();
            // The refusal box has no caption, and the saved setting keeps the earlier folder.
            Assert.Contains("|" + MainText("Message_NoAppFolderFound"), mDialogs);
            Assert.Equal(withApps, Properties.Settings.Default.SedonaDirectory);
        }

        [Fact]
        public void Create_ListsTemplatesByRule_CopiesOne_AndRefusesAnExistingOrPathName()
        {
            string templates = Path.Combine(mRoot, "templates");
            // Each template folder name is a prefix, "_V" and a version.
            foreach (string name in new string[] { "slct_V3.2.0", "cwe_V3.1.0", "quaratixFS_V3.0.1" })
            {
                CopyStubTemplate(name, Path.Combine(templates, name));
            }
            // A "_V3.0" marker makes an slct template EIO, as the first brand rule wins; an unknown
            // prefix is skipped.
            CopyStubTemplate("slct_V3.2.0", Path.Combine(templates, "slct_V3.0.9"));
            Directory.CreateDirectory(Path.Combine(templates, "other_V3.0.1"));
            string sedona = MakeSedona("site");

            // With type index 2 chosen, EIO comes from slct_V3.0.9 and SLC from slct_V3.2.0, while
            // other_V3.0.1 shows up in no list.
            CreateDialog dialog = Show(new CreateDialog(sedona));
            ComboBox types = Find<ComboBox>(dialog, "mControllerTypeComBox");
            Button create = Find<Button>(dialog, "mBtnCreate");
            Assert.Equal(new object[] { "FS", "FW", "FT" }, ItemsOf(types));
            Assert.False(create.Enabled);

            types.SelectedIndex = 2;
            Assert.Equal(new object[] { "EIO", "SLC" }, ItemsOf(Find<ComboBox>(dialog, "mBrandComBox")));
            Assert.Equal(new object[] { "slct_V3.0.9" }, ItemsOf(Find<ComboBox>(dialog, "mSvmComBox")));
            Find<ComboBox>(dialog, "mBrandComBox").SelectedIndex = 1;
            Assert.Equal(new object[] { "slct_V3.2.0" }, ItemsOf(Find<ComboBox>(dialog, "mSvmComBox")));

            Find<TextBox>(dialog, "mNameTextBox").Text = "plant";
            // Success closes or hides the dialog, and the app folder holds a copy of the
            // template's app.sab.
            create.PerformClick();
            string app = Path.Combine(sedona, "apps", "plant");
            Assert.Equal(File.ReadAllText(Path.Combine(templates, "slct_V3.2.0", "app.sab")), File.ReadAllText(Path.Combine(app, "app.sab")));
            Assert.True(dialog.IsDisposed || !dialog.Visible);

            CreateDialog again = Show(new CreateDialog(sedona));
            Find<TextBox>(again, "mNameTextBox").Text = "plant";
            // A name that already exists gives an error box, leaves the existing app unchanged and
            // keeps the dialog open for another try.
            Find<Button>(again, "mBtnCreate").PerformClick();
            Assert.Contains(MainText("Message_Title_Error") + "|plant " + MainText("Message_AlreadyExists"), mDialogs);
            Assert.Equal(File.ReadAllText(Path.Combine(templates, "slct_V3.2.0", "app.sab")), File.ReadAllText(Path.Combine(app, "app.sab")));
            Assert.True(again.Visible);

            // A name with a folder part would put the app outside apps/.
            Find<TextBox>(again, "mNameTextBox").Text = "../escaped";
            Find<Button>(again, "mBtnCreate").PerformClick();
            // Only checks that no folder named escaped appears beside apps.
            Assert.False(Directory.Exists(Path.Combine(sedona, "escaped")));
        }

        [Fact]
        public void Delete_RemovesTheAppFolder_AndRefreshesTheList()
        {
            string sedona = MakeSedona("site", "alpha", "beta");
            File.WriteAllText(Path.Combine(sedona, "apps", "alpha", "app.sab"), "app");
            Main main = ShowMain(sedona);

            // Delete acts on the selected app, which is alpha, the first in name order.
            Find<Button>(main, "mBtnDelete").PerformClick();

            Assert.False(Directory.Exists(Path.Combine(sedona, "apps", "alpha")));
            Assert.Equal(new object[] { "beta" }, ItemsOf(Find<ComboBox>(main, "mComBoxAppList")));
            Assert.Contains(MainText("Message_Title_Deleted") + "|" + MainText("Message_Successfully"), mDialogs);
        }

        [Fact]
        public void Clear_EmptiesTheConsole()
        {
            Main main = ShowMain("");
            RichTextBox console = Find<RichTextBox>(main, "mLogRichBox");
            console.AppendText("old output");

            // The menu item is looked up by name on the console's context menu.
            console.ContextMenuStrip.Items["mClearMenu"].PerformClick();

            Assert.Equal("", console.Text);
        }

        [Fact]
        public void StartApp_ShowsTheVmOutput_AndLocksTheControls()
        {
            Main main = StartApp(true);

            AssertLockedWhileRunning(main, true);
        }

        [Fact]
        public void StopApp_EndsTheVm_PrintsTheBanner_AndUnlocksTheControls()
        {
            Main main = StartApp(true);

            Find<Button>(main, "mBtnStop").PerformClick();

            WaitForStopBanner(main);
            AssertLockedWhileRunning(main, false);
        }

        [Fact]
        public void StartApp_ThatExitsOrCannotStart_LogsTheError()
        {
            Main main = StartApp(false);
            WaitForStopBanner(main);
            // The text before the first "***" is the output written before the stop banner, so the
            // error line must come ahead of the banner.
            Assert.Contains("cannot open app.sab", ConsoleOf(main).Split(new string[] { "***" }, StringSplitOptions.None)[0]);

            Find<RichTextBox>(main, "mLogRichBox").Clear();
            // Without svm.exe, Process.Start throws Win32Exception; Svm logs the message and never
            // reports Running.
            File.Delete(Path.Combine(Find<TextBox>(main, "mSedonaTextBox").Text, "apps", "plant", "svm.exe"));
            Find<Button>(main, "mBtnStart").PerformClick();
            // Any output at all means the start error has been logged.
            WaitFor(() => ConsoleOf(main).Length > 0);
            Assert.DoesNotContain("***Application Stopped***", ConsoleOf(main));
            // Because no stop was reported, the controls stay as they were before the failed
            // start.
            Assert.True(Find<Button>(main, "mBtnStart").Enabled);
            Assert.False(Find<Button>(main, "mBtnStop").Enabled);
        }

        [Fact]
        public void ClosingTheWindow_EndsTheRunningVm()
        {
            Main main = StartApp(true);
            // The VM's start line carries its process id as "(pid N)".
            int pid = int.Parse(Regex.Match(ConsoleOf(main), @"\(pid (\d+)\)").Groups[1].Value);

            main.Close();

            // GetProcessById throws ArgumentException when no process has that id, so this shows
            // the VM has ended.
            Assert.Throws<ArgumentException>(() => Process.GetProcessById(pid));
        }

        [Fact]
        public void StartApp_WritesTheVmOutputToTheLogFile()
        {
            StartApp(true);

            // The log file lies in the program's folder, not in mRoot, so it is not removed
            // between tests.
            string log = File.ReadAllText(Path.Combine(Utils.GetExeDirectory(), "log.txt"));
            Assert.StartsWith("=======", log);
            Assert.Contains("started: kits.scode", log);
        }

        /// <summary>
        /// Shows Main on an app copied from the stand-in VM's template, with or without its app.sab,
        /// and clicks Start; with the file it waits for the VM's start line.
        /// </summary>
        private Main StartApp(bool withApp)
        {
            string sedona = MakeSedona("site");
            string app = Path.Combine(sedona, "apps", "plant");
            // quaratixFS_V3.0.1 is the template whose VM prints the start line; without app.sab it
            // exits after printing "cannot open app.sab".
            CopyStubTemplate("quaratixFS_V3.0.1", app);
            if (!withApp)
            {
                File.Delete(Path.Combine(app, "app.sab"));
            }
            Main main = ShowMain(sedona);
            Find<Button>(main, "mBtnStart").PerformClick();
            if (withApp)
            {
                WaitFor(() => ConsoleOf(main).Contains("started: kits.scode"));
            }
            return main;
        }

        /// <summary>
        /// While a VM runs, only Stop (and Create) stay usable; once it stops, Stop is the one locked.
        /// </summary>
        private static void AssertLockedWhileRunning(Main main, bool running)
        {
            foreach (string name in new string[] { "mComBoxAppList", "mSedonaTextBox", "mBtnStart", "mBtnDelete", "mBtnChoose" })
            {
                Assert.True(Find<Control>(main, name).Enabled != running, name);
            }
            Assert.Equal(running, Find<Button>(main, "mBtnStop").Enabled);
        }

        private void CopyStubTemplate(string name, string target)
        {
            // Climbs from the build output folder until it reaches a parent that holds a stubs
            // folder.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
            {
                // Trimming the trailing separator first makes GetDirectoryName go up one level
                // instead of just dropping the separator.
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            // CopyFolder copies into an existing target, so the target is created first.
            Directory.CreateDirectory(target);
            Utils.CopyFolder(Path.Combine(dir, "stubs", "templates", name), target);
        }

        private string MakeSedona(string name, params string[] apps)
        {
            string sedona = Path.Combine(mRoot, name);
            // Creates the sedona folder and its apps subfolder in one call; folders that already
            // exist are kept.
            Directory.CreateDirectory(Path.Combine(sedona, "apps"));
            foreach (string app in apps)
            {
                Directory.CreateDirectory(Path.Combine(sedona, "apps", app));
            }
            return sedona;
        }

        private Main ShowMain(string savedFolder)
        {
            // Stored in the user settings before the form is created, so Main starts on this
            // folder.
            Properties.Settings.Default.SedonaDirectory = savedFolder;
            return Show(new Main("AppsTool"));
        }

        private T Show<T>(T form) where T : Form
        {
            mForms.Add(form);
            form.Show();
            // Lets the form's Load and first paint run before the test reads its controls.
            Application.DoEvents();
            return form;
        }

        private void AnswerDialogs(object sender, EventArgs e)
        {
            List<Form> dialogs = new List<Form>();
            foreach (Form form in Application.OpenForms)
            {
                // CreateDialog is left to the test even when it is modal; any other modal form is
                // treated as a box to answer.
                if (form.Modal && !(form is CreateDialog))
                {
                    dialogs.Add(form);
                }
            }
            foreach (Form dialog in dialogs)
            {
                // Mono's message box keeps its text in this field.
                object text = dialog.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(dialog);
                // A null field value joins as an empty string, so the entry still reads
                // "caption|".
                mDialogs.Add(dialog.Text + "|" + text);
                foreach (Control control in dialog.Controls)
                {
                    // Only a button whose text is OK is pressed, which closes the box and ends its
                    // modal loop.
                    if (control is Button && control.Text == "OK")
                    {
                        ((Button)control).PerformClick();
                    }
                }
            }
        }

        private static string MainText(string name)
        {
            // Builds the same resource lookup the forms use, so the expected texts follow the
            // current UI culture.
            return new Utils(typeof(Main)).GetTargetResourceSet().GetString(name);
        }

        private static string ConsoleOf(Main main)
        {
            return Find<RichTextBox>(main, "mLogRichBox").Text;
        }

        private static object[] ItemsOf(ComboBox box)
        {
            object[] items = new object[box.Items.Count];
            box.Items.CopyTo(items, 0);
            return items;
        }

        private static T Find<T>(Control root, string name) where T : Control
        {
            // Searches every nested control; a missing name makes the [0] index throw, failing the
            // test.
            return (T)root.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Waits for the banner's closing blank line, so the VM's end is fully reported before a
        /// test goes on and its window is closed.
        /// </summary>
        private static void WaitForStopBanner(Main main)
        {
            WaitFor(() => ConsoleOf(main).EndsWith("***Application Stopped***\n\n"));
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Allows ten seconds, then the assertion fails the test with "timed out".
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                // Runs the VM events marshalled to the UI thread and the dialog timer while the
                // test waits.
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }
    }
}
