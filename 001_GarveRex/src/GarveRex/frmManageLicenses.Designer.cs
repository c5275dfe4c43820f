namespace GarveRex
{
    partial class frmManageLicenses
    {
        private System.ComponentModel.IContainer components = null;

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
            this.btnValidateLicenses = new System.Windows.Forms.Button();
            this.pnlLicenses = new System.Windows.Forms.Panel();
            this.btnAddNewLicense = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnGoToManageDatabases = new System.Windows.Forms.Button();
            this.btnViewLicenses = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnValidateLicenses
            // 
            this.btnValidateLicenses.Enabled = false;
            this.btnValidateLicenses.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnValidateLicenses.Location = new System.Drawing.Point(278, 651);
            this.btnValidateLicenses.Name = "btnValidateLicenses";
            this.btnValidateLicenses.Size = new System.Drawing.Size(250, 42);
            this.btnValidateLicenses.TabIndex = 1;
            this.btnValidateLicenses.Text = "Validate/Save License(s)";
            this.btnValidateLicenses.UseVisualStyleBackColor = true;
            this.btnValidateLicenses.Click += new System.EventHandler(this.bntValidateLicenses_Click);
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
            // btnAddNewLicense
            // 
            this.btnAddNewLicense.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnAddNewLicense.Location = new System.Drawing.Point(89, 651);
            this.btnAddNewLicense.Name = "btnAddNewLicense";
            this.btnAddNewLicense.Size = new System.Drawing.Size(174, 42);
            this.btnAddNewLicense.TabIndex = 0;
            this.btnAddNewLicense.Text = "Add New License";
            this.btnAddNewLicense.UseVisualStyleBackColor = true;
            this.btnAddNewLicense.Click += new System.EventHandler(this.btnAddNewLicense_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F, ((System.Drawing.FontStyle)(((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic) | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.FromArgb(26, 157, 210);
            this.label1.Location = new System.Drawing.Point(112, 28);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(487, 25);
            this.label1.TabIndex = 4;
            this.label1.Text = "Please enter proper license and database details.";
            // 
            // btnClose
            // 
            this.btnClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnClose.Location = new System.Drawing.Point(543, 651);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(110, 42);
            this.btnClose.TabIndex = 3;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnGoToManageDatabases
            // 
            this.btnGoToManageDatabases.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnGoToManageDatabases.Location = new System.Drawing.Point(625, 15);
            this.btnGoToManageDatabases.Name = "btnGoToManageDatabases";
            this.btnGoToManageDatabases.Size = new System.Drawing.Size(250, 42);
            this.btnGoToManageDatabases.TabIndex = 5;
            this.btnGoToManageDatabases.Text = "Go to manage database(s)";
            this.btnGoToManageDatabases.UseVisualStyleBackColor = true;
            this.btnGoToManageDatabases.Click += new System.EventHandler(this.btnGoToManageDatabases_Click);
            // 
            // btnViewLicenses
            // 
            this.btnViewLicenses.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnViewLicenses.Location = new System.Drawing.Point(668, 651);
            this.btnViewLicenses.Name = "btnViewLicenses";
            this.btnViewLicenses.Size = new System.Drawing.Size(222, 42);
            this.btnViewLicenses.TabIndex = 6;
            this.btnViewLicenses.Text = "View Licenses";
            this.btnViewLicenses.UseVisualStyleBackColor = true;
            this.btnViewLicenses.Click += new System.EventHandler(this.btnViewLicenses_Click);
            // 
            // frmManageLicenses
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(984, 705);
            this.ControlBox = false;
            this.Controls.Add(this.btnViewLicenses);
            this.Controls.Add(this.btnGoToManageDatabases);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnAddNewLicense);
            this.Controls.Add(this.pnlLicenses);
            this.Controls.Add(this.btnValidateLicenses);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmManageLicenses";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Multi Clients - Manage License(s)";
            this.Load += new System.EventHandler(this.frmManageLicenses_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button btnValidateLicenses;
        private System.Windows.Forms.Panel pnlLicenses;
        private System.Windows.Forms.Button btnAddNewLicense;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnGoToManageDatabases;
        private System.Windows.Forms.Button btnViewLicenses;
    }
}
