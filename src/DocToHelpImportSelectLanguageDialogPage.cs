/*
 * Shows languages in a one-column grid so one can be chosen, bolding those that have a spell check
 * dictionary and optionally hiding the others. OnDialogInit configures the grid and adds the
 * "Language" column, then LoadTable fills it. Each cell shows the language name and keeps its code
 * in Tag. Toggling the hide check box rebuilds the table and restores the previous selection.
 * Activation routes Next to "FinishD2H" and reloads control values from the root property bag.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.AppKit.AdvSplitter;
using TELTATRO.CoreKit;
using TELTATRO.CoreKit.FileSystem;
using TELTATRO.CoreKit.UA;
using TELTATRO.LexiconKit;
using TELTATRO.XmlKit;
using TELTATRO.HtmlKit;

namespace TELTATRO.CatapultD2HImportKit
{
    public class DocToHelpImportSelectLanguageDialogPage : Dialog
    {
        #region Visual Designer Code

        private IContainer components;
        private Label mLanguageLabel;
        private CheckBox mHide;
        private DataGridView sync_attribute_Language;
        private TableLayoutPanel tableLayoutPanel1;
        /// <summary>
        /// Stays null until LoadTable first needs a bold cell.
        /// </summary>
        private Font mBoldFont;

        public override void InitLocalizedStrings()
        {
            base.InitLocalizedStrings();
            Text = S.Get(24, "DocToHelpImportSelectLanguageDialogPage");
            mHide.Text = S.Get(23, "Hide languages with no spell check dictionary");
            mLanguageLabel.Text = S.Get(22, "Languages with installed spell check dictionaries are displayed in bold.");
        }

        #endregion

        #region Constructor
        public DocToHelpImportSelectLanguageDialogPage()
        {
            //Warning! This method will be removed if the dialog is edited using the visual designer!
            InitializeComponent();
            SetControlProperty(mHide, "savevalue", true);
        }
        #endregion

        #region Implementation

        /// <summary>
        /// A language is listed if it has SSCE dictionaries, has a dictionary with spell check, has
        /// code "none", or hiding is off. The first three conditions also make it bold, so with
        /// hiding on every listed row is bold. With hiding off, a language lacking all three
        /// appears in normal weight.
        /// </summary>
        protected void LoadTable()
        {
            // Clearing first keeps rows from doubling when the table is rebuilt after mHide is
            // toggled.
            sync_attribute_Language.Rows.Clear();

            XmlLanguageManager languages = XmlLanguageManager.Shared; // Catapult's xml languages
            DictionaryController dict = DictionaryController.GetInstance(); // Flare's dictionaries controller
            // The increment here and the decrement after the loop must stay paired around the
            // rebuild.
            InSetControl++;
            foreach (XmlLanguage lang in languages)
            {
                if (lang.SSCEDictionaries.Count != 0 || dict.GetDictionary(lang.Code) != null && dict.GetDictionary(lang.Code).HasSpellCheck || lang.Code == "none" || !mHide.Checked)
                {
                    // The row count before Add is the new row's index, because AllowUserToAddRows
                    // is off and no placeholder row sits at the end.
                    int rowIndex = sync_attribute_Language.RowCount;
                    sync_attribute_Language.Rows.Add();

                    // The cell is found by the column name set in OnDialogInit, so LoadTable must
                    // not run before that column exists.
                    DataGridViewTextBoxCell cell = sync_attribute_Language.Rows[rowIndex].Cells["Language"] as DataGridViewTextBoxCell;
                    cell.Value = lang.Language;
                    cell.Tag = lang.Code; // store the Code for retrieval at later time

                    // Mark languages with SSCE dictionaries as bold
                    if (lang.SSCEDictionaries.Count > 0 || lang.Code == "none" || (dict.GetDictionary(lang.Code) != null && dict.GetDictionary(lang.Code).HasSpellCheck))
                    {
                        // Each bold cell gets its own style object, which leaves the column's
                        // default style unchanged.
                        cell.Style = new DataGridViewCellStyle();
                        // One bold font serves every rebuild, and is disposed with the page.
                        cell.Style.Font = mBoldFont ?? (mBoldFont = new Font(this.Font, FontStyle.Bold));
                    }
                }
            }
            InSetControl--;
        }
        #endregion

        #region Event Handlers

        protected override void OnDialogInit(EventArgs e)
        {
            base.OnDialogInit(e);

            // Settings are applied before the column is added and LoadTable runs, which
            // LoadTable's row indexing relies on.
            sync_attribute_Language.MultiSelect = false;
            sync_attribute_Language.AllowUserToAddRows = false;
            sync_attribute_Language.AllowUserToDeleteRows = false;
            sync_attribute_Language.AllowUserToResizeRows = false;
            sync_attribute_Language.BackgroundColor = Color.White;
            sync_attribute_Language.RowHeadersVisible = false;
            sync_attribute_Language.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            sync_attribute_Language.GridColor = Color.White;
           
            // Add columns
            DataGridViewTextBoxColumn column1 = new DataGridViewTextBoxColumn();
            // "Language" is the key LoadTable uses to look up each row's cell.
            column1.Name = "Language";
            column1.HeaderText = S.Get(20, "Language");
            column1.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            column1.ReadOnly = true;
            column1.DefaultCellStyle = new DataGridViewCellStyle();
            sync_attribute_Language.Columns.Add(column1);
            sync_attribute_Language.ColumnHeadersVisible = false;
            // The first fill uses whatever state mHide has at init.
            LoadTable();
        }
        protected override void OnDialogVisible(EventArgs e)
        {
            base.OnDialogVisible(e);
        }
        protected override void OnDialogActivated(EventArgs e)
        {
            base.OnDialogActivated(e);
            if (!PreviewMode)
            {
                WizardDialog.ParentWizard.WizardSubheading = S.Get(21, "Select the Flare project language...");
                WizardDialog.ParentWizard.SetNextPage("FinishD2H");

                // Control values are reloaded from the root property bag on every activation,
                // after the next page is set.
                LoadFromPropertyBag(RootDialog.PropertyBag);
            }

        }

        /// <summary>
        /// Every selection change on the language grid is swallowed, whether from a rebuild or from
        /// the user. Other controls pass through to the base.
        /// </summary>
        protected override void OnSelectedIndexChanged(Control c)
        {
            // do not fire when rebinding the Language table in SetControl
            if (object.ReferenceEquals(c, sync_attribute_Language))
            {
                return;
            }
            base.OnSelectedIndexChanged(c);
        }

        protected override bool OnControlClicked(Control c)
        {
            if (object.ReferenceEquals(mHide, c))
            {
                // The current selection is read before LoadTable clears the rows, then passed back
                // through SetControl so the choice can carry across the reload.
                string oldValue = GetControlString(sync_attribute_Language); // retain the original selected language before reload
                LoadTable();
                SetControl(sync_attribute_Language, oldValue);
                return true;
            }
            return base.OnControlClicked(c);
        }
        protected override void OnUpdateUI(Control c)
        {
            base.OnUpdateUI(c);
        }
        protected override void OnValidateInput(System.ComponentModel.CancelEventArgs e)
        {
            // Both branches end in the base call, so this page adds no checks of its own.
            if (WizardDialog.IsGoingBack)
            {
                base.OnValidateInput(e);
                return;
            }
            else
            {
                base.OnValidateInput(e);
            }

        }


        #endregion

        #region Visual Designer Methods


        /// <summary>
        /// Also disposes the bold font, which the grid's cell styles only point to.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
                if (mBoldFont != null)
                    mBoldFont.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mLanguageLabel = new System.Windows.Forms.Label();
            this.mHide = new System.Windows.Forms.CheckBox();
            this.sync_attribute_Language = new TELTATRO.AppKit.DataGridViewEx();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.sync_attribute_Language)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mLanguageLabel
            // 
            this.mLanguageLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.mLanguageLabel.AutoSize = true;
            this.mLanguageLabel.Location = new System.Drawing.Point(3, 3);
            this.mLanguageLabel.Margin = new System.Windows.Forms.Padding(3);
            this.mLanguageLabel.Name = "mLanguageLabel";
            this.mLanguageLabel.Size = new System.Drawing.Size(338, 13);
            this.mLanguageLabel.TabIndex = 0;
            this.mLanguageLabel.Text = "Languages with installed spell check dictionaries are displayed in bold.";
            // 
            // mHide
            // 
            this.mHide.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.mHide.AutoSize = true;
            this.mHide.Location = new System.Drawing.Point(3, 286);
            this.mHide.Name = "mHide";
            this.mHide.Size = new System.Drawing.Size(242, 17);
            this.mHide.TabIndex = 2;
            this.mHide.Text = "Hide languages with no spell check dictionary";
            this.mHide.UseVisualStyleBackColor = true;
            // 
            // sync_attribute_Language
            // 
            this.sync_attribute_Language.ColumnHeadersVisible = false;
            this.sync_attribute_Language.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sync_attribute_Language.EnableHeadersVisualStyles = false;
            this.sync_attribute_Language.Location = new System.Drawing.Point(3, 22);
            this.sync_attribute_Language.Name = "sync_attribute_Language";
            this.sync_attribute_Language.RowHeadersVisible = false;
            this.sync_attribute_Language.RowTemplate.DefaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.sync_attribute_Language.Size = new System.Drawing.Size(477, 258);
            this.sync_attribute_Language.TabIndex = 3;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.mLanguageLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.mHide, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.sync_attribute_Language, 0, 1);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(12, 12);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(483, 306);
            this.tableLayoutPanel1.TabIndex = 4;
            // 
            // DocToHelpImportSelectLanguageDialogPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(591, 369);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "DocToHelpImportSelectLanguageDialogPage";
            this.Text = "DocToHelpImportSelectLanguageDialogPage";
            ((System.ComponentModel.ISupportInitialize)(this.sync_attribute_Language)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

    }

}
