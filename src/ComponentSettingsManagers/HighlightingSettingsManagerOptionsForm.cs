/*
 * A Windows Forms dialog that edits two highlighting flags. Assigning Options copies a
 * HighlightingSettingsManagerOptions into the two check boxes, or loads defaults (code analysis
 * on, solution-wide off) when the value is null. Pressing OK builds a new options object from the
 * boxes and closes with DialogResult.OK. Cancel closes and leaves Options as it was last set.
 */
using System;
using System.Windows.Forms;
using JetBrains.Annotations;
using JetBrains.ReSharper.Daemon;
using JetBrains.Util;

namespace SettingsManager.ComponentSettingsManagers
{
    public sealed class HighlightingSettingsManagerOptionsForm : SettingsManagerOptionsForm
    {
        private System.ComponentModel.IContainer components;
        private Button _okButton;
        private Button _cancelButton;

        private CheckBox _forceEnableCodeAnalysisCheckBox;

        private HighlightingSettingsManagerOptions _options;

        private CheckBox _forceEnableSolutionWideAnalysisCheckBox;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            _okButton = new Button();
            _cancelButton = new Button();
            _forceEnableCodeAnalysisCheckBox = new CheckBox();
            _forceEnableSolutionWideAnalysisCheckBox = new CheckBox();
            SuspendLayout();
            // 
            // _okButton
            // 
            _okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _okButton.Location = new System.Drawing.Point(238, 83);
            _okButton.Name = "_okButton";
            _okButton.Size = new System.Drawing.Size(75, 23);
            _okButton.TabIndex = 5;
            _okButton.Text = "&Ok";
            _okButton.UseVisualStyleBackColor = true;
            _okButton.Click += OnOkButtonClick;
            // 
            // _cancelButton
            // 
            _cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _cancelButton.DialogResult = DialogResult.Cancel;
            _cancelButton.Location = new System.Drawing.Point(319, 83);
            _cancelButton.Name = "_cancelButton";
            _cancelButton.Size = new System.Drawing.Size(75, 23);
            _cancelButton.TabIndex = 4;
            _cancelButton.Text = "&Cancel";
            _cancelButton.UseVisualStyleBackColor = true;
            // 
            // _forceEnableCodeAnalysisCheckBox
            // 
            _forceEnableCodeAnalysisCheckBox.AutoSize = true;
            _forceEnableCodeAnalysisCheckBox.Checked = true;
            _forceEnableCodeAnalysisCheckBox.CheckState = CheckState.Checked;
            _forceEnableCodeAnalysisCheckBox.Location = new System.Drawing.Point(13, 13);
            _forceEnableCodeAnalysisCheckBox.Name = "_forceEnableCodeAnalysisCheckBox";
            _forceEnableCodeAnalysisCheckBox.Size = new System.Drawing.Size(155, 17);
            _forceEnableCodeAnalysisCheckBox.TabIndex = 6;
            _forceEnableCodeAnalysisCheckBox.Text = "Force enable code analysis";
            _forceEnableCodeAnalysisCheckBox.UseVisualStyleBackColor = true;
            // 
            // _forceEnableSolutionWideAnalysisCheckBox
            // 
            _forceEnableSolutionWideAnalysisCheckBox.AutoSize = true;
            _forceEnableSolutionWideAnalysisCheckBox.Location = new System.Drawing.Point(13, 36);
            _forceEnableSolutionWideAnalysisCheckBox.Name = "_forceEnableSolutionWideAnalysisCheckBox";
            _forceEnableSolutionWideAnalysisCheckBox.Size = new System.Drawing.Size(192, 17);
            _forceEnableSolutionWideAnalysisCheckBox.TabIndex = 7;
            _forceEnableSolutionWideAnalysisCheckBox.Text = "Force enable solution-wide analysis";
            _forceEnableSolutionWideAnalysisCheckBox.UseVisualStyleBackColor = true;
            // 
            // HighlightingSettingsManagerOptionsForm
            // 
            AcceptButton = _okButton;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = _cancelButton;
            ClientSize = new System.Drawing.Size(406, 118);
            Controls.Add(_forceEnableSolutionWideAnalysisCheckBox);
            Controls.Add(_forceEnableCodeAnalysisCheckBox);
            Controls.Add(_okButton);
            Controls.Add(_cancelButton);
            Name = "HighlightingSettingsManagerOptionsForm";
            Text = "Highlighting Settings Configuration";
            ResumeLayout(false);
            PerformLayout();

        }

        public HighlightingSettingsManagerOptionsForm()
        {
            InitializeComponent();
        }

        public override object Options
        {
            get { return _options; }
            set
            {
                // The "as" cast turns a value of any other type into null, which UpdateControls
                // treats the same as null and loads the defaults.
                _options = value as HighlightingSettingsManagerOptions;
                UpdateControls();
            }
        }

        private void OnOkButtonClick([NotNull] object sender, [NotNull] EventArgs e)
        {
            // A new instance is built, so an object passed in through Options is not modified by
            // this dialog.
            _options = new HighlightingSettingsManagerOptions
            {
                ForceEnableCodeAnalysis = _forceEnableCodeAnalysisCheckBox.Checked,
                ForceEnableSolutionWideAnalysis = _forceEnableSolutionWideAnalysisCheckBox.Checked
            };

            // Assigning through the property re-runs UpdateControls, which writes the same values
            // back into the check boxes.
            Options = _options;
            // The OK button has no DialogResult of its own, so this assignment is what closes a
            // modal dialog on OK.
            DialogResult = DialogResult.OK;
        }

        private void UpdateControls()
        {
            if (_options != null)
            {
                _forceEnableCodeAnalysisCheckBox.Checked = _options.ForceEnableCodeAnalysis;
                _forceEnableSolutionWideAnalysisCheckBox.Checked = _options.ForceEnableSolutionWideAnalysis;
            }
            else
            {
                _forceEnableCodeAnalysisCheckBox.Checked = true;
                _forceEnableSolutionWideAnalysisCheckBox.Checked = false;
            }
        }
    }
}
