namespace GarveRex
{
    partial class frmViewLicenses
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

        private void InitializeComponent()
        {
            this.pnlLicenses = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnGoToManageDatabases = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // pnlLicenses
            // 
            this.pnlLicenses.AutoScroll = true;
            this.pnlLicenses.Location = new System.Drawing.Point(92, 72);
            this.pnlLicenses.Name = "pnlLicenses";
            this.pnlLicenses.Size = new System.Drawing.Size(800, 560);
            this.pnlLicenses.TabIndex = 2;
            this.pnlLicenses.Tag = "";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic | System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, 0);
            this.label1.ForeColor = System.Drawing.Color.FromArgb(26, 157, 210);
            this.label1.Location = new System.Drawing.Point(116, 28);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(390, 25);
            this.label1.TabIndex = 4;
            this.label1.Text = "License(s) already registered in system";
            // 
            // btnClose
            // 
            this.btnClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.btnClose.Location = new System.Drawing.Point(342, 651);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(250, 42);
            this.btnClose.TabIndex = 3;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnGoToManageDatabases
            // 
            this.btnGoToManageDatabases.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.btnGoToManageDatabases.Location = new System.Drawing.Point(625, 15);
            this.btnGoToManageDatabases.Name = "btnGoToManageDatabases";
            this.btnGoToManageDatabases.Size = new System.Drawing.Size(250, 42);
            this.btnGoToManageDatabases.TabIndex = 5;
            this.btnGoToManageDatabases.Text = "Go to manage database(s)";
            this.btnGoToManageDatabases.UseVisualStyleBackColor = true;
            this.btnGoToManageDatabases.Click += new System.EventHandler(this.btnGoToManageDatabases_Click);
            // 
            // frmViewLicenses
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(984, 705);
            this.ControlBox = false;
            this.Controls.Add(this.btnGoToManageDatabases);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pnlLicenses);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmViewLicenses";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Multi Clients - View License(s)";
            this.Load += new System.EventHandler(this.frmViewLicenses_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Panel pnlLicenses;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnGoToManageDatabases;
    }
}
