/*
 * Collects a new app's name, controller type, brand and template version, then creates the app by
 * copying the chosen template folder into the apps folder under the path passed in by the caller.
 * On load, every name listed under the working directory's templates folder is sorted by prefix
 * and version tag into a type, brand and name-list map. The three combo boxes cascade: a type
 * selection refills the brand list, and a brand selection refills the version list. Each change
 * re-runs UpdateUIStatus, which decides whether Create is enabled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace AppsTool
{
    public class CreateDialog : Form
    {
        /// <summary>
        /// Declaration order sets the display order because the key lists are sorted by enum value,
        /// giving FS, FW, FT rather than alphabetical order; Unknown only marks unclassified names
        /// and is never stored as a key.
        /// </summary>
        private enum ControllerType { FS, FW, FT, Unknown }
        /// <summary>
        /// Sorted the same way, so brands appear as EIO, FXE, SLC.
        /// </summary>
        private enum Brand { EIO, FXE, SLC, Unknown }

        /// <summary>
        /// Built once in CreateDialog_Load by GetTemplates; holds only type and brand keys that
        /// have at least one template name, with names in the order the listing returned them.
        /// </summary>
        Dictionary<ControllerType, Dictionary<Brand, List<string>>> Templates;

        /// <summary>
        /// Supplies the localized message and title strings used when the app folder already
        /// exists.
        /// </summary>
        private Utils mMainUtil;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label mLableAppName;
        private System.Windows.Forms.Label mLabelControllerType;
        private System.Windows.Forms.Label mLabelBrand;
        private System.Windows.Forms.Label mLabelSvmVersion;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button mBtnCancel;
        private System.Windows.Forms.Button mBtnCreate;
        private System.Windows.Forms.ComboBox mControllerTypeComBox;
        private System.Windows.Forms.TextBox mNameTextBox;
        private System.Windows.Forms.ComboBox mSvmComBox;
        private System.Windows.Forms.ComboBox mBrandComBox;

        /// <summary>
        /// Sedona root chosen in the main window; new apps are created in its apps subfolder.
        /// </summary>
        private string SedonaPath = string.Empty;

        public CreateDialog(string path)
        {
            InitializeComponent();
            SedonaPath = path;
        }

        private void CreateDialog_Load(object sender, EventArgs e)
        {
            mMainUtil = new Utils(typeof(Main));

            // Creating the folder first means a first run lists an empty folder rather than a
            // missing one; if no name is classified, all three lists stay empty and Create stays
            // disabled.
            string templatePath = Path.Combine(Utils.GetWorkingDirectory(), "templates");
            if (!Directory.Exists(templatePath))
            {
                Directory.CreateDirectory(templatePath);
            }

            Templates = GetTemplates(templatePath);

            List<ControllerType> keyList = new List<ControllerType>();
            foreach (ControllerType type in Templates.Keys)
            {
                keyList.Add(type);
            }
            keyList.Sort();

            foreach (ControllerType type in keyList)
            {
                mControllerTypeComBox.Items.Add(type.ToString());
            }

            if (mControllerTypeComBox.Items.Count > 0)
            {
                // Selecting the first type raises mControllerTypeComBox_SelectedIndexChanged,
                // which cascades into the brand and version lists.
                mControllerTypeComBox.SelectedIndex = 0;
            }

            // Needed for the case with no templates, where no selection handler runs to set the
            // button state.
            UpdateUIStatus();
        }

        private void CreateDialog_Shown(object sender, EventArgs e)
        {
            // Focus is set in Shown rather than Load because a control can only take focus once
            // the form is visible.
            mNameTextBox.Focus();
        }

        private void mControllerTypeComBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            mBrandComBox.Items.Clear();

            ControllerType type;
            // The list holds enum names, so parsing the text back recovers the key; ContainsKey
            // guards against a type that has no templates.
            if (Enum.TryParse(mControllerTypeComBox.Text, out type) && Templates.ContainsKey(type))
            {
                Dictionary<Brand, List<string>> brandDict = Templates[type];

                List<Brand> keyList = new List<Brand>();
                foreach (Brand brand in brandDict.Keys)
                {
                    keyList.Add(brand);
                }
                keyList.Sort();

                foreach (Brand brand in keyList)
                {
                    mBrandComBox.Items.Add(brand.ToString());
                }

                Brand existingBrand;
                // If the brand text still names a brand of the new type, the version list is
                // refreshed directly; otherwise selecting the first brand raises
                // mBrandComBox_SelectedIndexChanged, which fills it.
                if (Enum.TryParse(mBrandComBox.Text, out existingBrand) && brandDict.ContainsKey(existingBrand))
                {
                    UpdateSvmComBox(type, existingBrand);
                }
                else
                {
                    if (mBrandComBox.Items.Count > 0)
                    {
                        mBrandComBox.SelectedIndex = 0;
                    }
                }
            }

            UpdateUIStatus();
        }

        private void mBrandComBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            Brand brand;
            ControllerType type;
            // Both texts must parse, so while either list has no selection the version list is
            // left as it was.
            if (Enum.TryParse(mBrandComBox.Text, out brand) && Enum.TryParse(mControllerTypeComBox.Text, out type))
            {
                UpdateSvmComBox(type, brand);
            }

            UpdateUIStatus();
        }

        /// <summary>
        /// Precondition: Templates must hold type and, under it, brand, or the indexer throws
        /// KeyNotFoundException. Selecting the first version raises
        /// mSvmComBox_SelectedIndexChanged, which re-checks the Create button.
        /// </summary>
        private void UpdateSvmComBox(ControllerType type, Brand brand)
        {
            mSvmComBox.Items.Clear();
            mSvmComBox.Items.AddRange(Templates[type][brand].ToArray());

            if (mSvmComBox.Items.Count > 0)
            {
                mSvmComBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Gives each listed name a controller type from its prefix and a brand from its prefix or
        /// version tag; names that match no type or no brand are dropped. Type prefixes include
        /// their trailing underscore. Each brand test pairs a bare prefix with a tag and runs in
        /// the order EIO, FXE, SLC, so the first match wins. For example, slcs_x becomes FS and
        /// SLC, while cse_x_V3.0 becomes FS and EIO, because the _V3.0 test comes before the cse
        /// prefix test.
        /// </summary>
        private Dictionary<ControllerType, Dictionary<Brand, List<string>>> GetTemplates(string path)
        {
            Dictionary<ControllerType, Dictionary<Brand, List<string>>> result = new Dictionary<ControllerType, Dictionary<Brand, List<string>>>();

            foreach (string name in Utils.GetAppOrTemplateList(path, "*"))
            {
                ControllerType type = ControllerType.Unknown;
                Brand brand = Brand.Unknown;

                if (name.StartsWith("quaratixFG_") || name.StartsWith("quaratixFS_") || name.StartsWith("slcs_") || name.StartsWith("cse_"))
                {
                    type = ControllerType.FS;
                }
                else if (name.StartsWith("quaratixFW_") || name.StartsWith("slcw_") || name.StartsWith("cwe_"))
                {
                    type = ControllerType.FW;
                }
                else if (name.StartsWith("quaratixFT_") || name.StartsWith("slct_") || name.StartsWith("cte_"))
                {
                    type = ControllerType.FT;
                }

                if (name.StartsWith("quaratix") || name.Contains("_V3.0"))
                {
                    brand = Brand.EIO;
                }
                else if (name.StartsWith("cse") || name.StartsWith("cwe") || name.StartsWith("cte") || name.Contains("_V3.1"))
                {
                    brand = Brand.FXE;
                }
                else if (name.StartsWith("slc") || name.Contains("_V3.2"))
                {
                    brand = Brand.SLC;
                }

                if (!ControllerType.Unknown.Equals(type))
                {
                    if (!Brand.Unknown.Equals(brand))
                    {
                        // Inner maps and lists are created on first use, so every stored key ends
                        // up with at least one name.
                        if (!result.ContainsKey(type))
                        {
                            result[type] = new Dictionary<Brand, List<string>>();
                        }
                        Dictionary<Brand, List<string>> brandDict = result[type];

                        if (!brandDict.ContainsKey(brand))
                        {
                            brandDict[brand] = new List<string>();
                        }

                        brandDict[brand].Add(name);
                    }
                }
            }
            return result;
        }

        private void mSvmComBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateUIStatus();
        }

        private void mBtnCreate_Click(object sender, EventArgs e)
        {
            string appDirPath = Path.Combine(SedonaPath, "apps", mNameTextBox.Text);
            // mSvmComBox.Text is a template's listed name, used here as a folder name under the
            // templates directory.
            string templateDirPath = Path.Combine(Utils.GetWorkingDirectory(), "templates", mSvmComBox.Text);

            // An existing folder is never overwritten; the error is shown and the dialog stays
            // open so another name can be entered.
            if (Directory.Exists(appDirPath))
            {
                string message = mNameTextBox.Text + " " + mMainUtil.GetTargetResourceSet().GetString("Message_AlreadyExists");
                string title = mMainUtil.GetTargetResourceSet().GetString("Message_Title_Error");
                MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                Directory.CreateDirectory(appDirPath);
                // The empty target folder is created and then filled from the template; closing
                // ends the modal ShowDialog in Main, which then refreshes its app list.
                Utils.CopyFolder(templateDirPath, appDirPath);

                this.Close();
            }
        }

        private void mBtnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void mNameTextBox_TextChanged(object sender, EventArgs e)
        {
            UpdateUIStatus();
        }

        /// <summary>
        /// Create is enabled only when the name and all three selections have text, and the name
        /// holds no character that is invalid in a file name, such as a folder separator, so the app
        /// stays directly under apps.
        /// </summary>
        private void UpdateUIStatus()
        {
            if (string.IsNullOrEmpty(mNameTextBox.Text) || mNameTextBox.Text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || string.IsNullOrEmpty(mControllerTypeComBox.Text) || string.IsNullOrEmpty(mBrandComBox.Text) || string.IsNullOrEmpty(mSvmComBox.Text))
            {
                mBtnCreate.Enabled = false;
            }
            else
            {
                mBtnCreate.Enabled = true;
            }
        }

        /// <summary>
        /// components is never assigned in this class, so only base.Dispose does any work here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls, applies localized layout and text from the form's resources, and
        /// wires the handlers. The combo boxes use DropDownList, so their Text is either a listed
        /// item or empty, which the enum parsing and UpdateUIStatus rely on.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateDialog));
            this.mLableAppName = new System.Windows.Forms.Label();
            this.mLabelControllerType = new System.Windows.Forms.Label();
            this.mLabelBrand = new System.Windows.Forms.Label();
            this.mLabelSvmVersion = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.mSvmComBox = new System.Windows.Forms.ComboBox();
            this.mBrandComBox = new System.Windows.Forms.ComboBox();
            this.mControllerTypeComBox = new System.Windows.Forms.ComboBox();
            this.mNameTextBox = new System.Windows.Forms.TextBox();
            this.mBtnCancel = new System.Windows.Forms.Button();
            this.mBtnCreate = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mLableAppName
            // 
            resources.ApplyResources(this.mLableAppName, "mLableAppName");
            this.mLableAppName.Name = "mLableAppName";
            // 
            // mLabelControllerType
            // 
            resources.ApplyResources(this.mLabelControllerType, "mLabelControllerType");
            this.mLabelControllerType.Name = "mLabelControllerType";
            // 
            // mLabelBrand
            // 
            resources.ApplyResources(this.mLabelBrand, "mLabelBrand");
            this.mLabelBrand.Name = "mLabelBrand";
            // 
            // mLabelSvmVersion
            // 
            resources.ApplyResources(this.mLabelSvmVersion, "mLabelSvmVersion");
            this.mLabelSvmVersion.Name = "mLabelSvmVersion";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.mSvmComBox);
            this.groupBox1.Controls.Add(this.mBrandComBox);
            this.groupBox1.Controls.Add(this.mControllerTypeComBox);
            this.groupBox1.Controls.Add(this.mNameTextBox);
            this.groupBox1.Controls.Add(this.mBtnCancel);
            this.groupBox1.Controls.Add(this.mBtnCreate);
            this.groupBox1.Controls.Add(this.mLableAppName);
            this.groupBox1.Controls.Add(this.mLabelSvmVersion);
            this.groupBox1.Controls.Add(this.mLabelControllerType);
            this.groupBox1.Controls.Add(this.mLabelBrand);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // mSvmComBox
            // 
            resources.ApplyResources(this.mSvmComBox, "mSvmComBox");
            this.mSvmComBox.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mSvmComBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mSvmComBox.FormattingEnabled = true;
            this.mSvmComBox.Name = "mSvmComBox";
            this.mSvmComBox.SelectedIndexChanged += new System.EventHandler(this.mSvmComBox_SelectedIndexChanged);
            // 
            // mBrandComBox
            // 
            resources.ApplyResources(this.mBrandComBox, "mBrandComBox");
            this.mBrandComBox.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mBrandComBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mBrandComBox.FormattingEnabled = true;
            this.mBrandComBox.Name = "mBrandComBox";
            this.mBrandComBox.SelectedIndexChanged += new System.EventHandler(this.mBrandComBox_SelectedIndexChanged);
            // 
            // mControllerTypeComBox
            // 
            resources.ApplyResources(this.mControllerTypeComBox, "mControllerTypeComBox");
            this.mControllerTypeComBox.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mControllerTypeComBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mControllerTypeComBox.FormattingEnabled = true;
            this.mControllerTypeComBox.Name = "mControllerTypeComBox";
            this.mControllerTypeComBox.SelectedIndexChanged += new System.EventHandler(this.mControllerTypeComBox_SelectedIndexChanged);
            // 
            // mNameTextBox
            // 
            resources.ApplyResources(this.mNameTextBox, "mNameTextBox");
            this.mNameTextBox.Name = "mNameTextBox";
            this.mNameTextBox.TextChanged += new System.EventHandler(this.mNameTextBox_TextChanged);
            // 
            // mBtnCancel
            // 
            resources.ApplyResources(this.mBtnCancel, "mBtnCancel");
            this.mBtnCancel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.mBtnCancel.Name = "mBtnCancel";
            this.mBtnCancel.UseVisualStyleBackColor = true;
            this.mBtnCancel.Click += new System.EventHandler(this.mBtnCancel_Click);
            // 
            // mBtnCreate
            // 
            resources.ApplyResources(this.mBtnCreate, "mBtnCreate");
            this.mBtnCreate.ForeColor = System.Drawing.SystemColors.ControlText;
            this.mBtnCreate.Name = "mBtnCreate";
            this.mBtnCreate.UseVisualStyleBackColor = true;
            this.mBtnCreate.Click += new System.EventHandler(this.mBtnCreate_Click);
            // 
            // CreateDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.MaximizeBox = false;
            this.Name = "CreateDialog";
            this.Load += new System.EventHandler(this.CreateDialog_Load);
            this.Shown += new System.EventHandler(this.CreateDialog_Shown);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
