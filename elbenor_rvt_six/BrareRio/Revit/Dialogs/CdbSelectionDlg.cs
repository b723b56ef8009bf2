/*
 * A Windows Forms dialog that lets the user pick one .cdb file from the related systems of a
 * CdbSelectionData, or browse for another file. The combo box shows only file names, while
 * m_itemPaths holds the full path at the same index. Both lists must always be appended together,
 * or the index lookup in getCdbPath returns the wrong path. Browsing also adds the chosen file to
 * the data object's external list, so later reads of RelatedSystems include it. After the dialog
 * closes, callers read the choice through getCurrentCdbPath, which also records the selected name
 * in the shared static CdbSelectionData.m_currentCdb.
 */
namespace BrareRio.Revit.Dialogs
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Windows.Forms;
    using Autodesk.Revit.DB;

    public class CdbSelectionDlg : System.Windows.Forms.Form
    {
        #region region resource

        private Autodesk.Revit.DB.Document m_RevitDocument;

        #endregion
#region Windows-Forms components

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Button button4;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;

        #region Dispose -----------------------------------------------

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Dispose
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CdbSelectionDlg));
            groupBox1 = new System.Windows.Forms.GroupBox();
            button4 = new System.Windows.Forms.Button();
            comboBox1 = new System.Windows.Forms.ComboBox();
            label1 = new System.Windows.Forms.Label();
            button1 = new System.Windows.Forms.Button();
            button2 = new System.Windows.Forms.Button();
            button3 = new System.Windows.Forms.Button();
            openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            groupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(button4);
            groupBox1.Controls.Add(comboBox1);
            groupBox1.Controls.Add(label1);
            resources.ApplyResources(groupBox1, "groupBox1");
            groupBox1.Name = "groupBox1";
            groupBox1.TabStop = false;
            // 
            // button4
            // 
            resources.ApplyResources(button4, "button4");
            button4.Name = "button4";
            button4.UseVisualStyleBackColor = true;
            button4.Click += new System.EventHandler(button4_Click);
            // 
            // comboBox1
            // 
            comboBox1.FormattingEnabled = true;
            resources.ApplyResources(comboBox1, "comboBox1");
            comboBox1.Name = "comboBox1";
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // button1
            // 
            button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(button1, "button1");
            button1.Name = "button1";
            button1.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(button2, "button2");
            button2.Name = "button2";
            button2.UseVisualStyleBackColor = true;
            // 
            // button3
            // 
            resources.ApplyResources(button3, "button3");
            button3.Name = "button3";
            button3.UseVisualStyleBackColor = true;
            // 
            // openFileDialog1
            // 
            resources.ApplyResources(openFileDialog1, "openFileDialog1");
            // 
            // CdbSelectionDlg
            // 
            AcceptButton = button1;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = button2;
            Controls.Add(button3);
            Controls.Add(button2);
            Controls.Add(button1);
            Controls.Add(groupBox1);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            Name = "CdbSelectionDlg";
            SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
        }

        #endregion Windows Form Designer generated code
#endregion

        #region Propertys
        /// <summary>
        /// Owned by the caller; files chosen by browsing are written into it, so the caller sees
        /// them after the dialog closes.
        /// </summary>
        public CdbSelectionData m_dlgData;
        /// <summary>
        /// Kept parallel to comboBox1.Items: entry i is the full path of item i.
        /// </summary>
        private System.Collections.Generic.List<string> m_itemPaths = new System.Collections.Generic.List<string>();
        #endregion

        #region Constructor

        public CdbSelectionDlg(BrareRio.ResourceProvider rm, Document revitDoc, CdbSelectionData selectionData)
        {
            m_RevitDocument = revitDoc;
            m_dlgData = selectionData;
            BrareRio.ResourceHelper.applyCulture(rm.getCultureInfo(), this);
            InitializeComponent();
            BrareRio.ResourceHelper.applyCulture(rm.getCultureInfo(), this);

            // DropDownList blocks free text, so any selection is one of the added items.
            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;

            // Only file names are shown. The full path of each entry is kept in m_itemPaths at the
            // same index, so getCdbPath resolves the selected entry to its own path.
            foreach (string cdbPath in m_dlgData.RelatedSystems)
            {
                String fileName = Path.GetFileName(cdbPath);
                m_itemPaths.Add(cdbPath);
                comboBox1.Items.Add(fileName);
            }

            if (comboBox1.Items.Count > 0)
            {
                // Preselects the last entry. With RelatedSystems ordered subsystems, main,
                // external, column design, this is the last column design file if any exist, else
                // the last external file, else the main system when present.
                comboBox1.SelectedItem = comboBox1.Items[comboBox1.Items.Count - 1];
            }
        }

        public string getCurrentCdbPath()
        {
            // With no items, both the returned path and the shared name are cleared to empty.
            if (comboBox1.Items.Count != 0)
            {
                CdbSelectionData.m_currentCdb = comboBox1.SelectedItem.ToString();
            }
            else
            {
                CdbSelectionData.m_currentCdb = "";
                return "";
            }

            // getCdbPath returns the marker NotFound when nothing matches; it is turned into an
            // empty string here, so callers only test for empty.
            var itemPath = getCdbPath(CdbSelectionData.m_currentCdb);
            if (itemPath != "NotFound")
            {
                return itemPath;
            }
            else
            {
                return "";
            }
        }

        #endregion Constructor

        #region button Evt1

        private void button4_Click(object sender, EventArgs e)
        {
            openFileDialog();
        }

        #endregion

        #region methants of dialog
        private void openFileDialog()
        {
            // The file dialog opens in the folder of the selected entry. If none resolves, it
            // falls back to the main system's folder, and if that path is invalid the dialog keeps
            // its own default.
            var itemPath = "NotFound";
            if (comboBox1.Items.Count != 0)
            {
                itemPath = getCdbPath(comboBox1.SelectedItem.ToString());
            }

            if (itemPath != "NotFound")
            {
                this.openFileDialog1.InitialDirectory = Path.GetDirectoryName(itemPath);
            }
            else
            {
                var panelpath = BrareRio.Application.Instance.MainSystemPathName(m_RevitDocument);
                if (!BrareRio.Application.IsInvalidPathName(panelpath))
                {
                    this.openFileDialog1.InitialDirectory = Path.GetDirectoryName(panelpath);
                }
            }

            DialogResult dlgResult = openFileDialog1.ShowDialog();
            if (dlgResult == DialogResult.OK)
            {
                // addExternCdb ignores a path already listed, but the combo still gets a new
                // entry, so choosing the same file twice shows it twice and both entries resolve
                // to that path.
                m_dlgData.addExternCdb(this.openFileDialog1.FileName);
                // Appending the path and the name together keeps the item index equal to the path
                // index.
                m_itemPaths.Add(this.openFileDialog1.FileName);
                int index = comboBox1.Items.Add(Path.GetFileName(this.openFileDialog1.FileName));
                comboBox1.SelectedItem = comboBox1.Items[index];
            }
        }

        /// <summary>
        /// Returns the path of the selected entry if its name matches, otherwise the first related
        /// path whose file name matches exactly (case-sensitive), or "NotFound".
        /// </summary>
        private string getCdbPath(string cdbName)
        {
            // Resolving by selected index tells apart two entries with the same file name from
            // different folders.
            int selIndex = comboBox1.SelectedIndex;
            if (selIndex >= 0 && selIndex < m_itemPaths.Count
                && comboBox1.Items[selIndex].ToString() == cdbName)
            {
                return m_itemPaths[selIndex];
            }
            // Fallback when the name does not match the selection: RelatedSystems is rebuilt on
            // each read, so this scan queries the model and disk again and returns the first path
            // whose file name matches exactly.
            foreach (string cdbPath in m_dlgData.RelatedSystems)
            {
                String fileName = Path.GetFileName(cdbPath);
                if (fileName == cdbName)
                {
                    return cdbPath;
                }
            }
            return "NotFound";
        }
        #endregion methants of dialog
    }
}
