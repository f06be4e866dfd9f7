/*
 * Lets the user pick a Sedona directory, choose one of the apps under its apps folder, and start
 * or stop it through an Svm instance whose log and status events appear in a read-only console.
 * Svm_OnChange receives those events and routes every control change through UpdateUI, which
 * marshals onto the UI thread when needed. Changing the directory text rebuilds the app list, and
 * the selection together with the Svm status decides which buttons are enabled. Create opens
 * CreateDialog modally, Delete removes the selected app folder recursively, and both are followed
 * by a list refresh.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace AppsTool
{
    public class Main : Form
    {
        /// <summary>
        /// Supplies the localized captions and message strings.
        /// </summary>
        private Utils mMainUtil;
        /// <summary>
        /// Created in Main_Load before the directory text is set, because that text change
        /// refreshes the app list, which reads svm.Status.
        /// </summary>
        private Svm svm;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox mComBoxAppList;
        private System.Windows.Forms.Button mBtnStop;
        private System.Windows.Forms.Button mBtnStart;
        private System.Windows.Forms.GroupBox mOptionsGroupBox;
        private System.Windows.Forms.GroupBox mConsoleGroupBox;
        private System.Windows.Forms.Label mLabelChooseSedonaApp;
        private System.Windows.Forms.TextBox mSedonaTextBox;
        private System.Windows.Forms.Label mLabelChooseSedonaAppDir;
        private System.Windows.Forms.RichTextBox mLogRichBox;
        private System.Windows.Forms.ContextMenuStrip mConsoleCtxMenu;
        private System.Windows.Forms.ToolStripMenuItem mClearMenu;
        private System.Windows.Forms.Button mBtnDelete;
        private System.Windows.Forms.Button mBtnCreate;
        private System.Windows.Forms.Button mBtnChoose;

        public Main(string title)
        {
            InitializeComponent();

            this.Text = title;
        }

        private void Main_Load(object sender, EventArgs e)
        {
            mMainUtil = new Utils(typeof(Main));

            mOptionsGroupBox.Text = mMainUtil.GetTargetResourceSet().GetString("mOptionsGroupBox.Text");
            mLabelChooseSedonaAppDir.Text = mMainUtil.GetTargetResourceSet().GetString("mLabelChooseSedonaAppDir.Text");
            mBtnChoose.Text = mMainUtil.GetTargetResourceSet().GetString("mBtnChoose.Text");
            mLabelChooseSedonaApp.Text = mMainUtil.GetTargetResourceSet().GetString("mLabelChooseSedonaApp.Text");
            mBtnCreate.Text = mMainUtil.GetTargetResourceSet().GetString("mBtnCreate.Text");
            mBtnDelete.Text = mMainUtil.GetTargetResourceSet().GetString("mBtnDelete.Text");
            mBtnStart.Text = mMainUtil.GetTargetResourceSet().GetString("mBtnStart.Text");
            mBtnStop.Text = mMainUtil.GetTargetResourceSet().GetString("mBtnStop.Text");
            mConsoleGroupBox.Text = mMainUtil.GetTargetResourceSet().GetString("mConsoleGroupBox.Text");

            svm = new Svm();
            svm.OnChange += Svm_OnChange;

            // The saved directory is used only if it still has an apps subfolder; otherwise the
            // sedona folder under the working directory is used, and only that folder itself is
            // created here.
            string path = Properties.Settings.Default.SedonaDirectory;
            if (string.IsNullOrEmpty(path) || !Directory.Exists(Path.Combine(path, "apps")))
            {
                path = Path.Combine(Utils.GetWorkingDirectory(), "sedona");
            }
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // Assigning the text raises mSedonaTextBox_TextChanged, which fills the app list.
            mSedonaTextBox.Text = path;
        }

        private void mBtnStart_Click(object sender, EventArgs e)
        {
            // Start is enabled only while an app is selected and the VM is not running.
            string appPath = Path.Combine(mSedonaTextBox.Text, "apps", mComBoxAppList.Text);
            svm.Start(appPath);
        }

        /// <summary>
        /// Null values are ignored. Log values are appended as text, and Status values also drive
        /// the buttons. The stop banner is written only on a Running to Stopped change, judged from
        /// svm.PreviousStatus, so reaching Stopped from any other status adds no banner.
        /// </summary>
        private void Svm_OnChange(Svm.MsgType type, object value)
        {
            if (value == null)
            {
                return;
            }

            switch (type)
            {
                case Svm.MsgType.Log:
                    UpdateLogText(value.ToString());
                    break;
                case Svm.MsgType.Status:
                    Svm.SvmStatus previous = svm.PreviousStatus;
                    Svm.SvmStatus current = (Svm.SvmStatus)value;

                    UpdateUIStatus(current);
                    if (Svm.SvmStatus.Running.Equals(previous))
                    {
                        if (Svm.SvmStatus.Stopped.Equals(current))
                        {
                            UpdateLogText("");
                            UpdateLogText("***Application Stopped***");
                            UpdateLogText("");
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        private void mBtnStop_Click(object sender, EventArgs e)
        {
            svm.Stop(false);
        }

        /// <summary>
        /// While running, every control that could change the directory or app is disabled;
        /// otherwise Start and Delete also require a selected app. mBtnCreate is not changed here.
        /// </summary>
        private void UpdateUIStatus(Svm.SvmStatus status)
        {
            Action act = () =>
            {
                if (Svm.SvmStatus.Running.Equals(status))
                {
                    mComBoxAppList.Enabled = false;
                    mSedonaTextBox.Enabled = false;
                    mBtnStart.Enabled = false;
                    mBtnStop.Enabled = true;
                    mBtnDelete.Enabled = false;
                    mBtnChoose.Enabled = false;
                }
                else
                {
                    mComBoxAppList.Enabled = true;
                    mSedonaTextBox.Enabled = true;
                    mBtnStart.Enabled = !string.IsNullOrEmpty(mComBoxAppList.Text);
                    mBtnStop.Enabled = false;
                    mBtnDelete.Enabled = !string.IsNullOrEmpty(mComBoxAppList.Text);
                    mBtnChoose.Enabled = true;
                }
            };
            UpdateUI(act);
        }

        private void UpdateLogText(string log)
        {
            Action act = () =>
            {
                mLogRichBox.AppendText(log + Environment.NewLine);
                mLogRichBox.ScrollToCaret();
            };
            UpdateUI(act);
        }

        /// <summary>
        /// Invoke runs the action synchronously on the UI thread, so a caller on another thread
        /// waits until the control update finishes; on the UI thread the action runs directly.
        /// </summary>
        private void UpdateUI(Action action)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(action);
            }
            else
            {
                action();
            }
        }

        private void mComBoxAppList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Re-evaluates Start and Delete for the new selection using the current status.
            UpdateUIStatus(svm.Status);
        }

        private void mBtnChoose_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.SelectedPath = mSedonaTextBox.Text;

            if (DialogResult.OK.Equals(dialog.ShowDialog()))
            {
                // A folder is accepted only if it has an apps subfolder; it is then saved to
                // settings and set as the text, which refreshes the app list.
                if (Directory.Exists(Path.Combine(dialog.SelectedPath, "apps")))
                {
                    Properties.Settings.Default.SedonaDirectory = dialog.SelectedPath;
                    Properties.Settings.Default.Save();
                    mSedonaTextBox.Text = dialog.SelectedPath;
                }
                else
                {
                    MessageBox.Show(mMainUtil.GetTargetResourceSet().GetString("Message_NoAppFolderFound"));
                }
            }
        }

        private void mSedonaTextBox_TextChanged(object sender, EventArgs e)
        {
            UpdateAppListComBox();
        }

        private void UpdateAppListComBox()
        {
            // The old selection is read before Clear because clearing drops it.
            string current = mComBoxAppList.Text;
            mComBoxAppList.Items.Clear();

            List<string> appList = Utils.GetAppOrTemplateList(Path.Combine(mSedonaTextBox.Text, "apps"), "*");
            if (appList.Count > 0)
            {
                mComBoxAppList.Items.AddRange(appList.ToArray());
                int index = mComBoxAppList.Items.IndexOf(current);
                // The previous app stays selected only while the VM is running and the app is
                // still listed; in every other case the first entry is chosen. For example, with
                // apps a and b, and b selected while stopped, the selection resets to a.
                if (index < 0 || !Svm.SvmStatus.Running.Equals(svm.Status))
                {
                    index = 0;
                }

                // Clear left no selection, so this assignment always changes the index and raises
                // mComBoxAppList_SelectedIndexChanged, which updates the buttons.
                mComBoxAppList.SelectedIndex = index;
            }
            else
            {
                // The index is already -1 after Clear, so no change event fires and the buttons
                // are updated explicitly, disabling Start and Delete.
                mComBoxAppList.SelectedIndex = -1;
                UpdateUIStatus(svm.Status);
            }
        }

        private void Main_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Unsubscribing first keeps any event svm raises while it is disposed from reaching
            // this closing form.
            svm.OnChange -= Svm_OnChange;
            svm.Dispose();
        }

        private void mClearMenu_Click(object sender, EventArgs e)
        {
            mLogRichBox.Clear();
        }

        private void mBtnCreate_Click(object sender, EventArgs e)
        {
            // ShowDialog blocks until the dialog closes, and Close doesn't dispose a modal dialog.
            // The list is refreshed whether or not an app was created.
            using (CreateDialog dialog = new CreateDialog(mSedonaTextBox.Text))
            {
                dialog.ShowDialog();
            }

            UpdateAppListComBox();
        }

        private void mBtnDelete_Click(object sender, EventArgs e)
        {
            // Without this check, Path.Combine would ignore the empty name and the recursive
            // delete below would remove the whole apps folder.
            if (string.IsNullOrEmpty(mComBoxAppList.Text))
            {
                return;
            }

            string appDir = Path.Combine(mSedonaTextBox.Text, "apps", mComBoxAppList.Text);
            if (Directory.Exists(appDir))
            {
                // Removes the app folder and everything in it, then refreshes the list before
                // confirming.
                Directory.Delete(appDir, true);

                UpdateAppListComBox();

                string message = mMainUtil.GetTargetResourceSet().GetString("Message_Successfully");
                string title = mMainUtil.GetTargetResourceSet().GetString("Message_Title_Deleted");
                MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // Disposes the container holding the console's context menu.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls, applies localized resources, attaches the Clear context menu to
        /// the console box and wires the form and control handlers. The console box is read-only,
        /// so text only arrives through UpdateLogText.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
            this.mBtnStop = new System.Windows.Forms.Button();
            this.mBtnStart = new System.Windows.Forms.Button();
            this.mComBoxAppList = new System.Windows.Forms.ComboBox();
            this.mOptionsGroupBox = new System.Windows.Forms.GroupBox();
            this.mBtnChoose = new System.Windows.Forms.Button();
            this.mBtnDelete = new System.Windows.Forms.Button();
            this.mBtnCreate = new System.Windows.Forms.Button();
            this.mLabelChooseSedonaApp = new System.Windows.Forms.Label();
            this.mSedonaTextBox = new System.Windows.Forms.TextBox();
            this.mLabelChooseSedonaAppDir = new System.Windows.Forms.Label();
            this.mConsoleGroupBox = new System.Windows.Forms.GroupBox();
            this.mLogRichBox = new System.Windows.Forms.RichTextBox();
            this.mConsoleCtxMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mClearMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mOptionsGroupBox.SuspendLayout();
            this.mConsoleGroupBox.SuspendLayout();
            this.mConsoleCtxMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // mBtnStop
            // 
            resources.ApplyResources(this.mBtnStop, "mBtnStop");
            this.mBtnStop.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mBtnStop.ForeColor = System.Drawing.SystemColors.ControlText;
            this.mBtnStop.Name = "mBtnStop";
            this.mBtnStop.UseVisualStyleBackColor = true;
            this.mBtnStop.Click += new System.EventHandler(this.mBtnStop_Click);
            // 
            // mBtnStart
            // 
            resources.ApplyResources(this.mBtnStart, "mBtnStart");
            this.mBtnStart.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mBtnStart.ForeColor = System.Drawing.SystemColors.ControlText;
            this.mBtnStart.Name = "mBtnStart";
            this.mBtnStart.UseVisualStyleBackColor = true;
            this.mBtnStart.Click += new System.EventHandler(this.mBtnStart_Click);
            // 
            // mComBoxAppList
            // 
            resources.ApplyResources(this.mComBoxAppList, "mComBoxAppList");
            this.mComBoxAppList.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mComBoxAppList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mComBoxAppList.FormattingEnabled = true;
            this.mComBoxAppList.Name = "mComBoxAppList";
            this.mComBoxAppList.SelectedIndexChanged += new System.EventHandler(this.mComBoxAppList_SelectedIndexChanged);
            // 
            // mOptionsGroupBox
            // 
            this.mOptionsGroupBox.Controls.Add(this.mBtnChoose);
            this.mOptionsGroupBox.Controls.Add(this.mBtnDelete);
            this.mOptionsGroupBox.Controls.Add(this.mBtnCreate);
            this.mOptionsGroupBox.Controls.Add(this.mLabelChooseSedonaApp);
            this.mOptionsGroupBox.Controls.Add(this.mSedonaTextBox);
            this.mOptionsGroupBox.Controls.Add(this.mLabelChooseSedonaAppDir);
            this.mOptionsGroupBox.Controls.Add(this.mBtnStop);
            this.mOptionsGroupBox.Controls.Add(this.mComBoxAppList);
            this.mOptionsGroupBox.Controls.Add(this.mBtnStart);
            resources.ApplyResources(this.mOptionsGroupBox, "mOptionsGroupBox");
            this.mOptionsGroupBox.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.mOptionsGroupBox.Name = "mOptionsGroupBox";
            this.mOptionsGroupBox.TabStop = false;
            // 
            // mBtnChoose
            // 
            resources.ApplyResources(this.mBtnChoose, "mBtnChoose");
            this.mBtnChoose.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mBtnChoose.ForeColor = System.Drawing.SystemColors.ControlText;
            this.mBtnChoose.Name = "mBtnChoose";
            this.mBtnChoose.UseVisualStyleBackColor = true;
            this.mBtnChoose.Click += new System.EventHandler(this.mBtnChoose_Click);
            // 
            // mBtnDelete
            // 
            resources.ApplyResources(this.mBtnDelete, "mBtnDelete");
            this.mBtnDelete.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mBtnDelete.ForeColor = System.Drawing.SystemColors.ControlText;
            this.mBtnDelete.Name = "mBtnDelete";
            this.mBtnDelete.UseVisualStyleBackColor = true;
            this.mBtnDelete.Click += new System.EventHandler(this.mBtnDelete_Click);
            // 
            // mBtnCreate
            // 
            resources.ApplyResources(this.mBtnCreate, "mBtnCreate");
            this.mBtnCreate.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mBtnCreate.ForeColor = System.Drawing.SystemColors.ControlText;
            this.mBtnCreate.Name = "mBtnCreate";
            this.mBtnCreate.UseVisualStyleBackColor = true;
            this.mBtnCreate.Click += new System.EventHandler(this.mBtnCreate_Click);
            // 
            // mLabelChooseSedonaApp
            // 
            resources.ApplyResources(this.mLabelChooseSedonaApp, "mLabelChooseSedonaApp");
            this.mLabelChooseSedonaApp.Name = "mLabelChooseSedonaApp";
            // 
            // mSedonaTextBox
            // 
            resources.ApplyResources(this.mSedonaTextBox, "mSedonaTextBox");
            this.mSedonaTextBox.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.mSedonaTextBox.Name = "mSedonaTextBox";
            this.mSedonaTextBox.TextChanged += new System.EventHandler(this.mSedonaTextBox_TextChanged);
            // 
            // mLabelChooseSedonaAppDir
            // 
            resources.ApplyResources(this.mLabelChooseSedonaAppDir, "mLabelChooseSedonaAppDir");
            this.mLabelChooseSedonaAppDir.Name = "mLabelChooseSedonaAppDir";
            // 
            // mConsoleGroupBox
            // 
            this.mConsoleGroupBox.Controls.Add(this.mLogRichBox);
            resources.ApplyResources(this.mConsoleGroupBox, "mConsoleGroupBox");
            this.mConsoleGroupBox.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.mConsoleGroupBox.Name = "mConsoleGroupBox";
            this.mConsoleGroupBox.TabStop = false;
            // 
            // mLogRichBox
            // 
            this.mLogRichBox.ContextMenuStrip = this.mConsoleCtxMenu;
            this.mLogRichBox.Cursor = System.Windows.Forms.Cursors.IBeam;
            resources.ApplyResources(this.mLogRichBox, "mLogRichBox");
            this.mLogRichBox.Name = "mLogRichBox";
            this.mLogRichBox.ReadOnly = true;
            // 
            // mConsoleCtxMenu
            // 
            this.mConsoleCtxMenu.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.mConsoleCtxMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mClearMenu});
            this.mConsoleCtxMenu.Name = "mConsoleCtxMenu";
            resources.ApplyResources(this.mConsoleCtxMenu, "mConsoleCtxMenu");
            // 
            // mClearMenu
            // 
            this.mClearMenu.Name = "mClearMenu";
            resources.ApplyResources(this.mClearMenu, "mClearMenu");
            this.mClearMenu.Click += new System.EventHandler(this.mClearMenu_Click);
            // 
            // Main
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.mConsoleGroupBox);
            this.Controls.Add(this.mOptionsGroupBox);
            this.Name = "Main";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Main_FormClosing);
            this.Load += new System.EventHandler(this.Main_Load);
            this.mOptionsGroupBox.ResumeLayout(false);
            this.mOptionsGroupBox.PerformLayout();
            this.mConsoleGroupBox.ResumeLayout(false);
            this.mConsoleCtxMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
