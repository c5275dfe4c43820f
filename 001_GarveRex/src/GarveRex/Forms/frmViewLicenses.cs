/*
 * Shows every license held in the multi-license text as a bordered row inside the scrolling panel,
 * and lets the user delete one license along with, optionally, its database. BindLicenseDetails
 * reloads the license state and splits the text into records on "###" and fields on "~~~". It then
 * builds one row per record. Each row's remove button carries a LicenseDetails in its Tag and the
 * raw record text in its click closure. RemoveLicensesHandler_Click uses both to prompt the user
 * and to cut that record out of the text. It writes the result back to the registry and then calls
 * BindLicenseDetails again to redraw. The form has no control box, so the Close button, which also
 * exits the application, and the manage-databases button are the only ways to leave it.
 */
#pragma warning disable 1591

namespace GarveRex
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using Microsoft.SqlServer.Management.Smo;
    using TelreVo.Common;
    using GarveRex.Properties;

    /// <summary>
    /// View and remove license(s)
    /// </summary>
    public partial class frmViewLicenses : Form
    {
        /// <summary>
        /// Row counter for the current bind. It is reset to 0 at the start of each rebuild, drives
        /// each row's vertical position, and after its increment gives the 1-based number used in
        /// control names and the serial label.
        /// </summary>
        private int tempSerialNumber = 0;

        public frmViewLicenses()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the rows when the form first loads. Any failure is only logged, which leaves the
        /// panel empty or partly filled.
        /// </summary>
        private void frmViewLicenses_Load(object sender, EventArgs e)
        {
            try
            {
                this.BindLicenseDetails();
            }
            catch (Exception ex)
            {
                AppLog.Error(this.Name, "frmViewLicenses_Load", ex.ToString(), string.Empty);
            }
        }

        /// <summary>
        /// Remove database
        /// </summary>
        /// <param name="databaseName"></param>
        /// <returns></returns>
        private bool RemoveDatabase(string databaseName)
        {
            try
            {
                // Script template with one database name in two places: a quoted string literal in
                // the existence check and a bracketed identifier in the DROP. The IF EXISTS guard
                // makes the drop a no-op when no such database exists.
                string dropScript = "USE [master]\r\nGO\r\nIF EXISTS ( SELECT [name] FROM sys.databases WHERE [name] = 'SelviNix' )\r\nDROP DATABASE [SelviNix]\r\nGO";
                // A null name becomes empty. Each placeholder is then replaced with escaping that
                // fits its context. Single quotes are doubled inside the literal, so O'Neil
                // becomes 'O''Neil'. Closing brackets are doubled inside the identifier, so a]b
                // becomes [a]]b].
                string safeName = databaseName ?? string.Empty;
                string query = dropScript.Replace("'SelviNix'", "'" + safeName.Replace("'", "''") + "'")
                                  .Replace("[SelviNix]", "[" + safeName.Replace("]", "]]") + "]");
                // The script runs through an SMO ServerConnection built from the application
                // connection string. Any connection or SQL error lands in the catch, which reports
                // false so the caller keeps the license.
                Microsoft.SqlServer.Management.Common.ServerConnection serverConnection = new Microsoft.SqlServer.Management.Common.ServerConnection();
                serverConnection.ConnectionString = ApplicationVariables.ConnectionString;
                serverConnection.ExecuteNonQuery(query);
                return true;
            }
            catch (Exception ex)
            {
                AppLog.Error(this.Name, "RemoveDatabase", ex.ToString(), string.Empty);
                MessageBox.Show("Error in remove database details.", ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Bind license details
        /// </summary>
        private void BindLicenseDetails()
        {
            try
            {
                // Reloads the license state first, so every rebuild reflects the current stored
                // text rather than the text seen when the form opened.
                ApplicationVariables.LicenseInit();

                if (ApplicationVariables.IsMultiLicenseExist == true)
                {
                    // Old rows are cleared so that a rebuild after a removal does not stack new
                    // rows on top of the previous ones.
                    if (pnlLicenses.Controls.Count > 0)
                    {
                        pnlLicenses.Controls.Clear();
                    }
                    tempSerialNumber = 0;
                    if (!string.IsNullOrWhiteSpace(ApplicationVariables.MultiLicensePlainText))
                    {
                        #region bind controls
                        // Both fonts are created once per rebuild and shared by all value and
                        // caption labels in it.
                        var font10Regular = new Font("Microsoft Sans Serif", 10F);
                        var font12Regular = new Font("Microsoft Sans Serif", 12);

                        var splitString = ApplicationVariables.MultiLicensePlainText;

                        // Records are separated by "###". Inside each record, fields are split on
                        // "~~~" in the order client name, department, license key, database name.
                        // A record with fewer than four fields throws on indexing. The catch below
                        // then logs it, and the rows added before that record stay on screen.
                        string[] subItem = splitString.Split(new[] { "###" }, StringSplitOptions.None); ;
                        foreach (string item in subItem)
                        {
                            string[] license = null;
                            license = item.Split(new[] { "~~~" }, StringSplitOptions.None);

                            // Each row is 65 px tall on a 70 px pitch, so rows 0, 1 and 2 sit at y
                            // = 2, 72 and 142. The counter is incremented after positioning, so
                            // names and the serial label are 1-based.
                            Panel pnlTable = new Panel();
                            pnlTable.Location = new Point(30, 70 * tempSerialNumber + 2);
                            pnlTable.Size = new Size(750, 65);
                            pnlTable.Name = "pnlTemp_" + (tempSerialNumber + 1);
                            pnlTable.BorderStyle = BorderStyle.FixedSingle;
                            tempSerialNumber++;
                            
                            var lblLicenseKey = new Label();
                            // The new panel has no labels yet, so this is always 0 and the first
                            // line of fields sits at y = 5.
                            int counterAccordingToLocation = pnlTable.Controls.OfType<Label>().ToList().Count;
                            lblLicenseKey.Location = new Point(10, 25 * counterAccordingToLocation + 5);
                            lblLicenseKey.Size = new Size(110, 20);
                            lblLicenseKey.Name = "lblLicenseKey_" + tempSerialNumber;
                            lblLicenseKey.Text = "License Key:";
                            lblLicenseKey.Font = font10Regular;
                            pnlTable.Controls.Add(lblLicenseKey);

                            var txtLicenseKey = new Label();
                            txtLicenseKey.Location = new Point(120, 25 * counterAccordingToLocation + 5);
                            txtLicenseKey.Size = new Size(250, 20);
                            txtLicenseKey.Font = font12Regular;
                            txtLicenseKey.Text = license[2].Trim();
                            pnlTable.Controls.Add(txtLicenseKey);

                            var lblDatabaseName = new Label();
                            lblDatabaseName.Location = new Point(380, 25 * counterAccordingToLocation + 5);
                            lblDatabaseName.Size = new Size(110, 20);
                            lblDatabaseName.Name = "lblDatabaseName_" + tempSerialNumber;
                            lblDatabaseName.Text = "Database:";
                            lblDatabaseName.Font = font10Regular;
                            pnlTable.Controls.Add(lblDatabaseName);

                            var txtDatabaseName = new Label();
                            txtDatabaseName.Location = new Point(490, 25 * counterAccordingToLocation + 5);
                            txtDatabaseName.Size = new Size(220, 20);
                            txtDatabaseName.Font = font12Regular;
                            txtDatabaseName.Text = license[3].Trim();
                            pnlTable.Controls.Add(txtDatabaseName);

                            // The second line of fields uses 1, which gives y = 25 + 8 = 33 within
                            // the 65 px row.
                            counterAccordingToLocation = 1;

                            var lblClientName = new Label();
                            lblClientName.Location = new Point(10, (25 * counterAccordingToLocation) + 8);
                            lblClientName.Size = new Size(110, 20);
                            lblClientName.Name = "lblClientName_" + tempSerialNumber;
                            lblClientName.Text = "Client Name:";
                            lblClientName.Font = font10Regular;
                            pnlTable.Controls.Add(lblClientName);

                            var txtClientName = new Label();
                            txtClientName.Location = new Point(120, (25 * counterAccordingToLocation) + 8);
                            txtClientName.Size = new Size(250, 20);
                            txtClientName.Font = font12Regular;
                            txtClientName.Text = license[0].Trim();
                            pnlTable.Controls.Add(txtClientName);

                            var lblDepartmentName = new Label();
                            lblDepartmentName.Location = new Point(380, (25 * counterAccordingToLocation) + 8);
                            lblDepartmentName.Size = new Size(110, 20);
                            lblDepartmentName.Name = "lblDepartmentName_" + tempSerialNumber;
                            lblDepartmentName.Text = "Department:";
                            lblDepartmentName.Font = font10Regular;
                            pnlTable.Controls.Add(lblDepartmentName);

                            var txtDepartmentName = new Label();
                            txtDepartmentName.Location = new Point(490, (25 * counterAccordingToLocation) + 8);
                            txtDepartmentName.Size = new Size(220, 20);
                            txtDepartmentName.Font = font12Regular;
                            txtDepartmentName.Text = license[1].Trim();
                            pnlTable.Controls.Add(txtDepartmentName);

                            // Copies only non-blank fields, trimmed, into the object the remove
                            // button carries. The handler uses it for the key and database names
                            // in its prompts and for the database to drop.
                            ApplicationVariables.LicenseDetails licenseDetails = new ApplicationVariables.LicenseDetails();
                            if (!string.IsNullOrWhiteSpace(license[0]))
                                licenseDetails.ClientName = license[0].Trim();
                            if (!string.IsNullOrWhiteSpace(license[1]))
                                licenseDetails.DepartmentName = license[1].Trim();
                            if (!string.IsNullOrWhiteSpace(license[2]))
                                licenseDetails.LicenseKey = license[2].Trim();
                            if (!string.IsNullOrWhiteSpace(license[3]))
                                licenseDetails.DatabaseName = license[3].Trim();

                            Button remBtn = new Button();
                            remBtn.Name = "Button_" + tempSerialNumber;
                            // With the counter now at 1, the 32 px button sits at (710, 15),
                            // roughly centred vertically in the row.
                            remBtn.Location = new System.Drawing.Point(710, 15 * counterAccordingToLocation);
                            remBtn.Width = 32;
                            remBtn.Height = 32;
                            remBtn.Image = Resources.remove_icon;
                            remBtn.Tag = licenseDetails;
                            // The closure captures this iteration's untrimmed record text. The
                            // handler matches that exact text against the stored records to find
                            // which one to cut out.
                            remBtn.Click += (sender2, e2) => this.RemoveLicensesHandler_Click(sender2, e2, item);
                            pnlTable.Controls.Add(remBtn);

                            var lblSrNo = new Label();
                            // The serial number sits in the parent panel, left of its row, and is
                            // offset 18 px below the row's top. Row 3's row starts at y = 142, so
                            // its number is at y = 160.
                            lblSrNo.Location = new Point(0, 70 * (tempSerialNumber - 1) + 20);
                            lblSrNo.Size = new Size(30, 30);
                            lblSrNo.Name = "lblSrNo_" + tempSerialNumber;
                            lblSrNo.Text = tempSerialNumber.ToString();
                            lblSrNo.Font = new Font(lblSrNo.Font.FontFamily.Name, 14);
                            pnlLicenses.Controls.Add(lblSrNo);
                            pnlLicenses.Controls.Add(pnlTable);
                        }
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(this.Name, "BindLicenseDetails", ex.ToString(), string.Empty);
            }
        }

        /// <summary>
        /// Remove license details
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="splitString"></param>
        private void RemoveLicensesHandler_Click(object sender, EventArgs e, string splitString)
        {
            try
            {
                // The button's Tag holds the LicenseDetails set when the row was built. The
                // splitString argument is the raw record text captured for that row.
                Button btn = sender as Button;
                ApplicationVariables.LicenseDetails licenseDetails = (ApplicationVariables.LicenseDetails)btn.Tag;

                // Two confirmations follow. The first decides whether anything happens at all. The
                // second only decides whether the attached database is dropped before the license
                // is removed.
                DialogResult dialogResult = MessageBox.Show("Are you sure to remove license " + licenseDetails.LicenseKey + " details from machine registry?",
                    "Confirm License Details Remove!", MessageBoxButtons.YesNo);
                if (dialogResult == DialogResult.Yes)
                {
                    bool removeDB = false;
                    DialogResult databaseRemoveDialogResult = MessageBox.Show("Database " + licenseDetails.DatabaseName + " is attached to license " + licenseDetails.LicenseKey + ". Do you want to remove database also?",
                        "Confirm Database Remove!", MessageBoxButtons.YesNo);
                    if (databaseRemoveDialogResult == DialogResult.Yes)
                    {
                        removeDB = true;
                    }

                    // Reloads the license text so the removal works on the current stored value
                    // rather than on the one shown when the rows were built.
                    ApplicationVariables.LicenseInit();

                    if (ApplicationVariables.IsMultiLicenseExist == true)
                    {
                        List<ApplicationVariables.LicenseDetails> licenses = new List<ApplicationVariables.LicenseDetails>();
                        if (!string.IsNullOrWhiteSpace(ApplicationVariables.MultiLicensePlainText))
                        {
                            bool allowToRemoveLicense = true;
                            // When the user asked for the database to be dropped and that fails,
                            // the license is kept and an error is shown. This keeps a license from
                            // being removed while its database remains.
                            if (removeDB)
                                allowToRemoveLicense = RemoveDatabase(licenseDetails.DatabaseName);

                            if (allowToRemoveLicense == true)
                            {
                                string splitString1 = ApplicationVariables.MultiLicensePlainText;
                                string[] subItem1 = splitString1.Split(new[] { "###" }, StringSplitOptions.None);
                                foreach (string subitem in subItem1)
                                {
                                    // Records are compared case-insensitively with the captured
                                    // row text.
                                    if (subitem.ToLower() == splitString.ToLower())
                                    {
                                        // The separator removed with the record depends on its
                                        // position. Take "A###B###C" as an example. Removing C,
                                        // the last record, deletes "###C" and leaves "A###B".
                                        // Removing A deletes "A###" and leaves "B###C". A lone
                                        // record is removed without any separator, leaving an
                                        // empty text.
                                        if (subItem1.LastOrDefault().Equals(subitem))
                                        {
                                            ApplicationVariables.MultiLicensePlainText = ApplicationVariables.MultiLicensePlainText.ToLower().Replace(((subItem1.Length > 1 ? "###" : "") + splitString).ToLower(), string.Empty);
                                        }
                                        else
                                        {
                                            ApplicationVariables.MultiLicensePlainText = ApplicationVariables.MultiLicensePlainText.ToLower().Replace((splitString + "###").ToLower(), string.Empty);
                                        }
                                        // The updated text is encrypted and written back under the
                                        // current user's key only if that key already exists.
                                        // Otherwise only the in-memory value changes.
                                        Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\SelviNix", true);
                                        if (regKey != null)
                                        {
                                            regKey.SetValue("MultiLicenseKey", SecurityHandler.Encrypt(ApplicationVariables.MultiLicensePlainText));
                                        }
                                        // Rebinding reloads the license state and redraws the
                                        // rows, so the removed license disappears from the list.
                                        this.BindLicenseDetails();
                                        MessageBox.Show("License removed successfully.", ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    }
                                }
                            }
                            else
                            {
                                MessageBox.Show("Error in remove license details.", ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(this.Name, "RemoveLicensesHandler_Click", ex.ToString(), string.Empty);
                MessageBox.Show("Error in remove license details.", ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens the manage-databases form and only hides this one. The form stays alive and is not
        /// closed.
        /// </summary>
        private void btnGoToManageDatabases_Click(object sender, EventArgs e)
        {
            try
            {
                frmManageDatabases frmManageDatabases = new frmManageDatabases();
                frmManageDatabases.Show();
                frmManageDatabases.Activate();
                this.Hide();
            }
            catch (Exception ex)
            {
                AppLog.Error(this.Name, "btnGoToManageDatabases_Click", ex.ToString(), string.Empty);
            }
        }

        /// <summary>
        /// Closing this form also ends the whole application, because this button is the only close
        /// path on a form without a control box.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            try
            {
                this.Close();
                Application.Exit();
            }
            catch (Exception ex)
            {
                AppLog.Error(this.Name, "btnClose_Click", ex.ToString(), string.Empty);
            }
        }
    }
}
#pragma warning restore 1591
