using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VidSettingEdit
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.rtxtDes = new System.Windows.Forms.RichTextBox();
            this.lblDescr = new System.Windows.Forms.Label();
            this.dgvSettings = new System.Windows.Forms.DataGridView();
            this.btnSave = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSettings)).BeginInit();
            this.SuspendLayout();
            // 
            // rtxtDes
            // 
            this.rtxtDes.Location = new System.Drawing.Point(103, 584);
            this.rtxtDes.Margin = new System.Windows.Forms.Padding(4);
            this.rtxtDes.Name = "rtxtDes";
            this.rtxtDes.ReadOnly = true;
            this.rtxtDes.Size = new System.Drawing.Size(397, 86);
            this.rtxtDes.TabIndex = 3;
            this.rtxtDes.Text = "";
            // 
            // lblDescr
            // 
            this.lblDescr.AutoSize = true;
            this.lblDescr.Location = new System.Drawing.Point(16, 584);
            this.lblDescr.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblDescr.Name = "lblDescr";
            this.lblDescr.Size = new System.Drawing.Size(79, 16);
            this.lblDescr.TabIndex = 4;
            this.lblDescr.Text = "Description:";
            // 
            // dgvSettings
            // 
            this.dgvSettings.AllowUserToAddRows = false;
            this.dgvSettings.AllowUserToDeleteRows = false;
            this.dgvSettings.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dgvSettings.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dgvSettings.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvSettings.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvSettings.Location = new System.Drawing.Point(16, 15);
            this.dgvSettings.Margin = new System.Windows.Forms.Padding(4);
            this.dgvSettings.Name = "dgvSettings";
            this.dgvSettings.ReadOnly = true;
            this.dgvSettings.Size = new System.Drawing.Size(625, 557);
            this.dgvSettings.TabIndex = 5;
            this.dgvSettings.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvSettings_CellClick);
            this.dgvSettings.CellEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvSettings_CellEnter);
            // 
            // btnSave
            // 
            this.btnSave.Image = global::VidSettingEdit.Properties.Resources.SaveCommnets;
            this.btnSave.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnSave.Location = new System.Drawing.Point(508, 584);
            this.btnSave.Margin = new System.Windows.Forms.Padding(4);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(133, 42);
            this.btnSave.TabIndex = 0;
            this.btnSave.Text = "Save";
            this.btnSave.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(661, 684);
            this.Controls.Add(this.dgvSettings);
            this.Controls.Add(this.lblDescr);
            this.Controls.Add(this.rtxtDes);
            this.Controls.Add(this.btnSave);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Video Plus Settings 1.0.5";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.dgvSettings)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        private Button btnSave;
        private RichTextBox rtxtDes;
        private Label lblDescr;
        private DataGridView dgvSettings;
    }
}
