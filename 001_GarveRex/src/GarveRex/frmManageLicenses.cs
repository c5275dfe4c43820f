/*
 * Lets the user add rows of license details (license key, database name, API username, API
 * password), checks them, verifies each key with a remote service, and saves the verified ones to
 * an encrypted registry value and into each client's database. Each click of the add button builds
 * a bordered row panel inside pnlLicenses, named with a running serial number, plus a number label
 * beside it. The validate handler reads those rows back by their name prefixes, rejects partial or
 * duplicate entries, compares them with licenses already stored in the registry, and checks that
 * every database exists on the SQL Server. It then verifies each key and asks before saving, and
 * ClearPanels resets the rows and the counter after a successful save. The add handler, the
 * validate handler and ClearPanels share tempSerialNumber and the control naming scheme, so any
 * change to the names must be made in all three.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TelreVo.Common;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Data.SqlClient;

namespace GarveRex
{
    public partial class frmManageLicenses : Form
    {
        /// <summary>
        /// Number of license rows added since the form opened or since the last ClearPanels. It
        /// sets each row's name suffix and vertical position, so it must stay in step with the rows
        /// actually in pnlLicenses.
        /// </summary>
        int tempSerialNumber = 0;
        /// <summary>
        /// Holds the adapter address read by FetchMacId during validation. It is sent with every
        /// license key in that run.
        /// </summary>
        private string _macId = string.Empty;
        public frmManageLicenses()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs when the form loads. An exception from ApplicationVariables.Init is only logged, so
        /// the form still opens and the later handlers run against whatever state Init left.
        /// </summary>
        private void frmManageLicenses_Load(object sender, EventArgs e)
        {
            try
            {
                ApplicationVariables.Init();
            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageLicenses", "frmManageLicenses_Load", ex.ToString(), "");
            }
        }
        #region FetchMacId
        /// <summary>
        /// Returns the physical address of the first network interface whose status is Up, in the
        /// order GetAllNetworkInterfaces lists them. PhysicalAddress.ToString gives hex digits with
        /// no separators. If no interface is up, or enumeration throws, the result is an empty
        /// string and the error is logged.
        /// </summary>
        public static string FetchMacId()
        {
            string _macID = "";
            try
            {
                NetworkInterface[] nic = NetworkInterface.GetAllNetworkInterfaces();
                for (int i = 0; i < nic.Length; i++)
                {
                    var tmpNic = nic[i];
                    if (tmpNic.OperationalStatus == OperationalStatus.Up)
                    {
                        _macID = tmpNic.GetPhysicalAddress().ToString();
                        // Stops at the first interface that is up, so a machine with several
                        // active adapters always reports the one listed first.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageLicenses", "FetchMacId", ex.ToString(), "");
            }
            return _macID;
        }
        #endregion
        #region CheckDatabaseExists
        /// <summary>
        /// Tells whether a database with the given name is listed in sys.databases on the server
        /// reached through ApplicationVariables.ConnectionString. A null name is sent as an empty
        /// string. A missing row, a non-numeric result or any exception (logged) all give false.
        /// </summary>
        private bool CheckDatabaseExists(string databaseName)
        {
            string sqlCreateDBQuery;
            bool result = false;
            try
            {
                using (SqlConnection con = new SqlConnection(ApplicationVariables.ConnectionString))
                {
                    sqlCreateDBQuery = "SELECT database_id FROM sys.databases WHERE Name = @Name";

                    using (SqlCommand sqlCmd = new SqlCommand(sqlCreateDBQuery, con))
                    {
                        // The name is sent as a parameter rather than joined into the SQL text, so
                        // quotes in a typed database name cannot change the query.
                        sqlCmd.Parameters.AddWithValue("@Name", databaseName ?? string.Empty);
                        con.Open();
                        object resultObj = sqlCmd.ExecuteScalar();

                        int databaseID = 0;
                        if (resultObj != null)
                        {
                            // ExecuteScalar returns null when no row matches. databaseID then
                            // stays 0, and the check below reports false.
                            int.TryParse(resultObj.ToString(), out databaseID);
                        }
                        con.Close();

                        result = (databaseID > 0);
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageLicenses", "CheckDatabaseExists", ex.ToString(), "");
                result = false;
            }
            return result;
        }
        #endregion
        #region DisableButtons()
        /// <summary>
        /// Turns off every action button except View Licenses. The validate handler calls it first
        /// so the buttons cannot be pressed again while the network and database calls block the
        /// form.
        /// </summary>
        private void DisableButtons()
        {
            try
            {
                btnGoToManageDatabases.Enabled = false;
                btnAddNewLicense.Enabled = false;
                btnValidateLicenses.Enabled = false;
                btnClose.Enabled = false;
            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageLicenses", "DisableButtons", ex.ToString(), "");
            }
        }
        #endregion
        #region EnableButtons()
        /// <summary>
        /// Turns the four buttons back on. Each exit path of the validate handler calls it, and so
        /// does its final line, so the buttons are usable again after any message box.
        /// </summary>
        private void EnableButtons()
        {
            try
            {
                btnGoToManageDatabases.Enabled = true;
                btnAddNewLicense.Enabled = true;
                btnValidateLicenses.Enabled = true;
                btnClose.Enabled = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageLicenses", "EnableButtons", ex.ToString(), "");
            }
        }
        #endregion
        /// <summary>
        /// Validates and saves the license rows in stages, and each stage can stop with a message.
        /// First it collects rows: a row with some boxes filled and some blank is reported by
        /// number, an all-blank row is skipped, and a fully filled row is kept. Next it rejects
        /// duplicate database names or keys, both within the list and against the registry. Then it
        /// checks that each database exists on the server and verifies each key remotely. Finally
        /// it asks whether to save the verified rows to the registry and to each database.
        /// </summary>
        private void bntValidateLicenses_Click(object sender, EventArgs e)
        {
            try
            {
                DisableButtons();
                List<ApplicationVariables.LicenseDetails> objListLicenseDetails = new List<ApplicationVariables.LicenseDetails>();
                List<string> objListBlankSrno = new List<string>();
                // The form's only direct Panel child is pnlLicenses. The row panels are nested
                // inside it, so this loop body runs once and searches the rows as grandchildren.
                foreach (Panel pnl in this.Controls.OfType<Panel>())
                {
                    List<Panel> tempPanel = pnl.Controls.OfType<Panel>().Where(c => c.Name.StartsWith("pnlTemp_")).ToList();
                    foreach (Panel item in tempPanel)
                    {
                        bool blnTextboxNotBlank = false, blnIsNeedToAlert = false;
                        // "pnlTemp_" is 8 characters long, so the serial number is the rest of the
                        // name. For example, "pnlTemp_3" gives "3".
                        string srno = item.Name.Substring(8, item.Name.Length - 8);
                        ApplicationVariables.LicenseDetails objLicense = new ApplicationVariables.LicenseDetails();
                        // The flags record whether any box in the row had text and whether any was
                        // blank. A row with both set is only partly filled.
                        foreach (TextBox txt in item.Controls.OfType<TextBox>())
                        {
                            if (!string.IsNullOrEmpty(txt.Text.Trim()))
                            {
                                blnTextboxNotBlank = true;
                                // The license key is kept with hyphens removed, so "AB-CD" and
                                // "ABCD" count as the same key in the duplicate checks and are
                                // stored without hyphens.
                                if (txt.Name.StartsWith("txtLicenseKey_"))
                                    objLicense.LicenseKey = txt.Text.Replace("-", "").Trim();
                                else if (txt.Name.StartsWith("txtDatabaseName_"))
                                    objLicense.DatabaseName = txt.Text.Trim();
                                else if (txt.Name.StartsWith("txtApiUsername_"))
                                    objLicense.ApiUsername = txt.Text.Trim();
                                else if (txt.Name.StartsWith("txtApiPassword_"))
                                    objLicense.ApiPassword = txt.Text.Trim();
                            }
                            else
                            {
                                blnIsNeedToAlert = true;
                            }
                        }
                        // A partly filled row goes to the error list. Any other row reaches the
                        // else branch, but only a row with all four values set is added, so an
                        // all-blank row is dropped without a message.
                        if (blnIsNeedToAlert == true && blnTextboxNotBlank == true)
                        {
                            objListBlankSrno.Add(srno);
                        }
                        else
                        {
                            objLicense.SrNo = srno;
                            if (!string.IsNullOrWhiteSpace(objLicense.LicenseKey) && !string.IsNullOrWhiteSpace(objLicense.DatabaseName) && !string.IsNullOrWhiteSpace(objLicense.ApiUsername) && !string.IsNullOrWhiteSpace(objLicense.ApiPassword))
                                objListLicenseDetails.Add(objLicense);
                        }
                    }
                    // Partly filled rows take priority. If there are any, their numbers are shown
                    // comma-separated (for example "2, 5") and nothing is verified or saved.
                    if (objListBlankSrno != null && objListBlankSrno.Count > 0)
                    {
                        StringBuilder sbBlankSrno = new StringBuilder();
                        foreach (string srNo in objListBlankSrno)
                        {
                            // Comparing with Last() leaves out the trailing comma after the final
                            // number.
                            if (srNo != objListBlankSrno.Last())
                                sbBlankSrno.Append(srNo.ToString()).Append(',').Append(' ');
                            else
                                sbBlankSrno.Append(srNo.ToString());
                        }
                        MessageBox.Show("Enter all details for Clients Number:" + Environment.NewLine + sbBlankSrno.ToString(), ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        if (objListLicenseDetails != null && objListLicenseDetails.Count > 0)
                        {
                            bool duplicateDatabases = false;
                            // Grouping by name finds the same database entered on two rows. The
                            // comparison is the default ordinal string match, so "Sales" and
                            // "sales" count as different names.
                            duplicateDatabases = objListLicenseDetails.GroupBy(n => n.DatabaseName).Any(g => g.Count() > 1);
                            if (duplicateDatabases != false)
                            {
                                MessageBox.Show("Enter unique names for databases.", ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                EnableButtons();
                                return;
                            }
                            bool duplicateLicenses = false;
                            // Uses the same grouping test for license keys, already without
                            // hyphens, so two rows cannot claim one key.
                            duplicateLicenses = objListLicenseDetails.GroupBy(n => n.LicenseKey).Any(g => g.Count() > 1);
                            if (duplicateLicenses != false)
                            {
                                MessageBox.Show("Enter unique licenses keys.", ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                EnableButtons();
                                return;
                            }
                            if (duplicateDatabases == false)
                            {
                                // Opens the application's key under HKEY_CURRENT_USER\SOFTWARE for
                                // writing. If the key or its MultiLicenseKey value is absent, the
                                // registry comparisons are skipped.
                                RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\SelviNix", true);
                                if (regKey != null)
                                {
                                    // The registry checks compare new rows with licenses saved by
                                    // earlier runs. A database name or key that is already stored
                                    // is refused before any server or network call is made.
                                    if (Registry.GetValue(regKey.Name, "MultiLicenseKey", null) != null)
                                    {
                                        // Check if currenty entered database name already exists in system registry if yes then ask to re-enter at a time...
                                        HashSet<string> sameDatabases = new HashSet<string>(objListLicenseDetails.Select(s => s.DatabaseName));
                                        // The stored value is encrypted. Once decrypted it holds
                                        // records separated by "###", and each record holds client
                                        // name, department name, license key and database name
                                        // separated by "~~~", in that order. The save code below
                                        // writes the same format.
                                        string decryptfromRegClient = SecurityHandler.Decrypt(regKey.GetValue("MultiLicenseKey").ToString().Trim());
                                        List<ApplicationVariables.LicenseDetails> objListLicenses = new List<ApplicationVariables.LicenseDetails>();
                                        if (!string.IsNullOrWhiteSpace(decryptfromRegClient))
                                        {
                                            string[] strArrLicense = decryptfromRegClient.Split(new[] { "###" }, StringSplitOptions.None);
                                            foreach (string lic in strArrLicense)
                                            {
                                                string[] strArrTemp = lic.Split(new[] { "~~~" }, StringSplitOptions.None);
                                                ApplicationVariables.LicenseDetails objLicense = new ApplicationVariables.LicenseDetails();
                                                // Fields are read by position, so the order within a
                                                // record must match the order used when saving.
                                                if (!string.IsNullOrWhiteSpace(strArrTemp[0])) objLicense.ClientName = strArrTemp[0].Trim();
                                                if (!string.IsNullOrWhiteSpace(strArrTemp[1])) objLicense.DepartmentName = strArrTemp[1].Trim();
                                                if (!string.IsNullOrWhiteSpace(strArrTemp[2])) objLicense.LicenseKey = strArrTemp[2].Trim();
                                                if (!string.IsNullOrWhiteSpace(strArrTemp[3])) objLicense.DatabaseName = strArrTemp[3].Trim();
                                                objListLicenses.Add(objLicense);
                                            }
                                        }
                                        // Lists every stored record whose database name matches
                                        // one being entered. The names are shown one per line and
                                        // the user must choose different ones.
                                        var dupDatabases = objListLicenses.Where(m => sameDatabases.Contains(m.DatabaseName)).ToList();
                                        if (dupDatabases != null && dupDatabases.Count > 0)
                                        {
                                            StringBuilder sbdupDatabases = new StringBuilder();
                                            foreach (ApplicationVariables.LicenseDetails lic in dupDatabases)
                                            {
                                                ApplicationVariables.LicenseDetails _tempObjLic = lic;
                                                sbdupDatabases.AppendLine().Append(_tempObjLic.DatabaseName);
                                            }
                                            MessageBox.Show("Following database(s) already exists in system registry settings, please choose different: " + Environment.NewLine + sbdupDatabases.ToString(), ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            EnableButtons();
                                            return;
                                        }
                                        // Check if currenty entered license key already exists in system registry if yes then ask to re-enter at a time...
                                        HashSet<string> sameLicenseKsys = new HashSet<string>(objListLicenseDetails.Select(s => s.LicenseKey));
                                        // Does the same check for license keys. The new keys were
                                        // stripped of hyphens when read, so they match stored keys
                                        // only if those were saved in the same form.
                                        var dupLicenseKeys = objListLicenses.Where(m => sameLicenseKsys.Contains(m.LicenseKey)).ToList();
                                        if (dupLicenseKeys != null && dupLicenseKeys.Count > 0)
                                        {
                                            StringBuilder sbdupDatabases = new StringBuilder();
                                            foreach (ApplicationVariables.LicenseDetails lic in dupLicenseKeys)
                                            {
                                                ApplicationVariables.LicenseDetails _tempObjLic = lic;
                                                sbdupDatabases.AppendLine().Append(_tempObjLic.LicenseKey);
                                            }
                                            MessageBox.Show("Following license key(s) already exists in system registry settings, please choose different: " + Environment.NewLine + sbdupDatabases.ToString(), ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            EnableButtons();
                                            return;
                                        }
                                    }
                                }
                            }
                            // Checks every row against the server before stopping, so one message
                            // lists all missing database names instead of only the first.
                            StringBuilder sbNonExists = new StringBuilder();
                            bool allDBExists = true;
                            for (int i = 0; i < objListLicenseDetails.Count; i++)
                            {
                                if (CheckDatabaseExists(objListLicenseDetails[i].DatabaseName) == false)
                                {
                                    sbNonExists.AppendLine().Append(objListLicenseDetails[i].DatabaseName);
                                    allDBExists = false;
                                }
                            }
                            if (!allDBExists)
                            {
                                MessageBox.Show("Following database(s) doesn't exist in SQL Server express. Please enter proper database name(s): " + Environment.NewLine + sbNonExists.ToString(), ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                EnableButtons();
                                return;
                            }
                            // The address is read once and sent with every key in this run.
                            _macId = FetchMacId().Trim();
                            for (int m = 0; m < objListLicenseDetails.Count; m++)
                            {
                                // GetAccessToken is called before each verification, using that
                                // row's API credentials. The verify call then reads
                                // ApplicationVariables.AccessToken, so this order ties each
                                // request to its own row's token.
                                ApplicationVariables.GetAccessToken(objListLicenseDetails[m].ApiUsername, objListLicenseDetails[m].ApiPassword);
                                TelreVo.DTO.LicenseResponseClass licenseInfo = new TelreVo.DTO.LicenseResponseClass();
                                licenseInfo = ApplicationVariables._syncClass.VerifyMultiLicense(objListLicenseDetails[m].LicenseKey, _macId, ApplicationVariables.ApiUrl, ApplicationVariables.ApiHeaderName, ApplicationVariables.ApiHeaderValuePrefix, ApplicationVariables.AccessToken);
                                if (licenseInfo != null)
                                {
                                    // A successful status marks the row verified and copies the
                                    // client and department names from the response. Those names
                                    // are written into the registry record on save.
                                    if (licenseInfo.status)
                                    {
                                        objListLicenseDetails[m].IsVerified = true;
                                        objListLicenseDetails[m].ClientName = licenseInfo.clientName;
                                        objListLicenseDetails[m].DepartmentName = licenseInfo.departmentName;
                                    }
                                    else
                                    {
                                        string strMessage = string.Empty;
                                        if (licenseInfo.message != null)
                                        {
                                            // Each pass assigns rather than appends, so strMessage
                                            // ends as the last message plus a newline.
                                            foreach (string str in licenseInfo.message)
                                            {
                                                strMessage = str + Environment.NewLine;
                                            }
                                        }
                                        objListLicenseDetails[m].IsVerified = false;
                                        // If the service gave no usable message, a generic text
                                        // about the key or credentials is stored for the summary.
                                        objListLicenseDetails[m].LicenseResponseMessages = (!string.IsNullOrWhiteSpace(strMessage) ? strMessage : "License key OR API credentials seems to be wrong.");
                                    }
                                }
                                else
                                {
                                    // A null response marks the row unverified and leaves its
                                    // message empty, so its summary block shows only the NOT
                                    // VERIFIED status.
                                    objListLicenseDetails[m].IsVerified = false;
                                }
                            }
                            // Builds one block per row: the serial number and key, then VERIFIED
                            // or NOT VERIFIED, and for failures the stored message.
                            StringBuilder result = new StringBuilder();
                            foreach (ApplicationVariables.LicenseDetails objLic in objListLicenseDetails)
                            {
                                if (objLic.IsVerified)
                                    result.AppendLine().Append(objLic.SrNo.ToString() + ": " + objLic.LicenseKey).AppendLine().Append("License Status: VERIFIED").AppendLine();
                                else
                                    result.AppendLine().Append(objLic.SrNo.ToString() + ": " + objLic.LicenseKey).AppendLine().Append("License Status: NOT VERIFIED").AppendLine().Append(objLic.LicenseResponseMessages).AppendLine();
                            }

                            // Saving is offered only if at least one row verified. Unverified rows
                            // are removed from the list first, so only verified ones reach the
                            // registry and the databases.
                            if (objListLicenseDetails.Any(c => c.IsVerified == true))
                            {
                                objListLicenseDetails.RemoveAll(x => x.IsVerified == false);
                                DialogResult result1 = MessageBox.Show(result.AppendLine().AppendLine().ToString() + "Do you want to save verified licenses?", "Licenses Confirmation", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                                // Only Yes saves. No and Cancel both just re-enable the buttons
                                // and leave the rows in place so they can be edited.
                                if (result1 == DialogResult.Yes)
                                {
                                    // save registry...
                                    RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\SelviNix", true);
                                    // There are three save paths. If the key and value exist, new
                                    // records are appended. If the key exists without the value,
                                    // the value is written fresh. If the key is missing, it is
                                    // created with all three values.
                                    if (regKey != null)
                                    {
                                        if (Registry.GetValue(regKey.Name, "MultiLicenseKey", null) != null)
                                        {
                                            string decryptfromRegClient = SecurityHandler.Decrypt(regKey.GetValue("MultiLicenseKey").ToString().Trim());
                                            for (int i = 0; i < objListLicenseDetails.Count; i++)
                                            {
                                                // A key already found anywhere in the decrypted text
                                                // is skipped. Otherwise the record is appended with
                                                // a leading "###" separator, so the existing records
                                                // are kept.
                                                if (decryptfromRegClient.Contains(objListLicenseDetails[i].LicenseKey))
                                                    continue;
                                                else
                                                    decryptfromRegClient = decryptfromRegClient + "###" + objListLicenseDetails[i].ClientName + "~~~" + objListLicenseDetails[i].DepartmentName + "~~~" + objListLicenseDetails[i].LicenseKey + "~~~" + objListLicenseDetails[i].DatabaseName;
                                            }
                                            regKey.SetValue("MultiLicenseKey", SecurityHandler.Encrypt(decryptfromRegClient));
                                        }
                                        else
                                        {
                                            string encryptfromRegClient = string.Empty;
                                            for (int i = 0; i < objListLicenseDetails.Count; i++)
                                            {
                                                // Appends "###" after every record except the last.
                                                // For example, two rows give
                                                // "A~~~D~~~K1~~~DB1###B~~~E~~~K2~~~DB2".
                                                if (objListLicenseDetails[i] == objListLicenseDetails.Last())
                                                    encryptfromRegClient = encryptfromRegClient + objListLicenseDetails[i].ClientName + "~~~" + objListLicenseDetails[i].DepartmentName + "~~~" + objListLicenseDetails[i].LicenseKey + "~~~" + objListLicenseDetails[i].DatabaseName;
                                                else
                                                    encryptfromRegClient = encryptfromRegClient + objListLicenseDetails[i].ClientName + "~~~" + objListLicenseDetails[i].DepartmentName + "~~~" + objListLicenseDetails[i].LicenseKey + "~~~" + objListLicenseDetails[i].DatabaseName + "###";
                                            }
                                            regKey.SetValue("MultiLicenseKey", SecurityHandler.Encrypt(encryptfromRegClient));
                                        }

                                        // The offline counter and date are reset only if an
                                        // OfflineDate value already exists. On first creation, the
                                        // branch below writes both.
                                        if (Registry.GetValue(regKey.Name, "OfflineDate", null) != null)
                                        {
                                            regKey.SetValue("OfflineCounter", SecurityHandler.Encrypt("0".ToString()));
                                            regKey.SetValue("OfflineDate", SecurityHandler.Encrypt(DateTime.Now.ToString("dd-MMM-yyyy HH:mm")));
                                        }

                                        regKey.Close();
                                    }
                                    else
                                    {
                                        var encryptfromRegClient = string.Empty;
                                        for (int i = 0; i < objListLicenseDetails.Count; i++)
                                        {
                                            if (objListLicenseDetails[i] == objListLicenseDetails.Last())
                                                encryptfromRegClient = encryptfromRegClient + objListLicenseDetails[i].ClientName + "~~~" + objListLicenseDetails[i].DepartmentName + "~~~" + objListLicenseDetails[i].LicenseKey + "~~~" + objListLicenseDetails[i].DatabaseName;
                                            else
                                                encryptfromRegClient = encryptfromRegClient + objListLicenseDetails[i].ClientName + "~~~" + objListLicenseDetails[i].DepartmentName + "~~~" + objListLicenseDetails[i].LicenseKey + "~~~" + objListLicenseDetails[i].DatabaseName + "###";
                                        }
                                        // The key did not exist, so it is created here with the
                                        // license list, a zero offline counter and the current
                                        // time.
                                        RegistryKey regKeySoftware = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\SelviNix", true);
                                        regKeySoftware.SetValue("MultiLicenseKey", SecurityHandler.Encrypt(encryptfromRegClient));
                                        regKeySoftware.SetValue("OfflineCounter", SecurityHandler.Encrypt("0".ToString()));
                                        // The date is stored as text in the "dd-MMM-yyyy HH:mm"
                                        // pattern. Any code that reads OfflineDate back must parse
                                        // that pattern.
                                        regKeySoftware.SetValue("OfflineDate", SecurityHandler.Encrypt(DateTime.Now.ToString("dd-MMM-yyyy HH:mm")));

                                        regKeySoftware.Close();
                                    }
                                    //Save credentials in database...
                                    SaveAPICredentialsInDatabase(objListLicenseDetails);
                                    // This message shows after the database step even if some
                                    // databases failed to update, because
                                    // SaveAPICredentialsInDatabase logs its errors instead of
                                    // throwing them.
                                    MessageBox.Show("License(s) saved successfully.", ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                    // Removes the saved rows so the next add starts again at
                                    // number 1 at the top of the panel.
                                    ClearPanels();
                                }
                                else if (result1 == DialogResult.No)
                                    EnableButtons();
                                else
                                    EnableButtons();
                            }
                            else
                            {
                                MessageBox.Show(result.AppendLine().AppendLine().ToString() + "No license is verified." + Environment.NewLine + "Enter proper license details.", ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                EnableButtons();
                            }
                        }
                        else
                        {
                            MessageBox.Show("Please enter at least one license details", ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            EnableButtons();
                        }
                    }
                }
                // Reached after every path that does not return early, including a successful
                // save, so the buttons are usable again. If an exception reaches the catch below,
                // this line is skipped.
                EnableButtons();
            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageLicenses", "bntValidateLicenses_Click", ex.ToString(), "");
                MessageBox.Show("Error in add validate/save license.", ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Removes every row panel and number label from pnlLicenses and sets the counter back to
        /// zero. Both kinds of control must go, because the number labels sit directly in
        /// pnlLicenses beside the row panels.
        /// </summary>
        private void ClearPanels()
        {
            try
            {
                // The lists are copied with ToList before removing, since removing from Controls
                // while enumerating it would change the collection during the loop.
                List<Panel> allPanel = this.pnlLicenses.Controls.OfType<Panel>().Where(c => c.Name.StartsWith("pnlTemp_")).ToList();
                foreach (Panel tempPanel in allPanel)
                {
                    pnlLicenses.Controls.Remove(tempPanel);
                }
                List<Label> allLabels = this.pnlLicenses.Controls.OfType<Label>().Where(c => c.Name.StartsWith("lblSrNo_")).ToList();
                foreach (Label tempLabel in allLabels)
                {
                    pnlLicenses.Controls.Remove(tempLabel);
                }
                tempSerialNumber = 0;
            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageLicenses", "ClearPanels", ex.ToString(), "");
            }
        }

        /// <summary>
        /// Writes each verified row's API username and password, encrypted, into the APIDetails
        /// table of that row's own database. The connection string is built from the shared host
        /// with either Windows or SQL login, depending on ApplicationVariables.IntegratedSecurity.
        /// </summary>
        private void SaveAPICredentialsInDatabase(List<ApplicationVariables.LicenseDetails> objListLicenseDetails)
        {
            try
            {
                if (objListLicenseDetails != null && objListLicenseDetails.Count > 0)
                {
                    for (int i = 0; i < objListLicenseDetails.Count; i++)
                    {
                        // The per-row try means an SqlException for one database is logged and the
                        // loop moves on to the next. Any other exception escapes to the outer
                        // catch and ends the loop.
                        try
                        {
                            string strConnectionString = string.Empty;
                            if (ApplicationVariables.IntegratedSecurity)
                            {
                                strConnectionString = @"Data Source=" + ApplicationVariables.DBHost + ";Initial Catalog=" + objListLicenseDetails[i].DatabaseName + ";Integrated Security=true;";
                            }
                            else
                            {
                                strConnectionString = @"Data Source=" + ApplicationVariables.DBHost + ";Initial Catalog=" + objListLicenseDetails[i].DatabaseName + ";User id=" + ApplicationVariables.DBUser + ";Password=" + ApplicationVariables.DBPassword + ";";
                            }
                            using (SqlConnection _connection = new SqlConnection(strConnectionString))
                            {
                                _connection.Open();
                                // The UPDATE has no WHERE clause, so it sets these two columns on
                                // every row already in APIDetails. It inserts nothing, so an empty
                                // table stays empty.
                                using (SqlCommand _command = new SqlCommand(@"UPDATE APIDetails SET ApiUsername=@ApiUsername, ApiPassword=@ApiPassword", _connection))
                                {
                                    _command.Parameters.AddWithValue("@ApiUsername", SecurityHandler.Encrypt(objListLicenseDetails[i].ApiUsername));
                                    _command.Parameters.AddWithValue("@ApiPassword", SecurityHandler.Encrypt(objListLicenseDetails[i].ApiPassword));
                                    _command.ExecuteNonQuery();
                                }
                            }
                        }
                        catch (SqlException sqlEx)
                        {
                            AppLog.Error("frmManageLicenses", "SaveAPICredentialsInDatabase(1)", sqlEx.ToString(), "");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageLicenses", "SaveAPICredentialsInDatabase(2)", ex.ToString(), "");
            }
        }
        /// <summary>
        /// Opens the license list form and hides this one instead of closing it, so the form and
        /// any rows typed into it stay in memory.
        /// </summary>
        private void btnViewLicenses_Click(object sender, EventArgs e)
        {
            try
            {
                frmViewLicenses frmViewLicensesObj = new frmViewLicenses();
                frmViewLicensesObj.Show();
                frmViewLicensesObj.Activate();
                this.Hide();
            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageLicenses", "btnViewLicenses_Click", ex.ToString(), "");
            }
        }
        /// <summary>
        /// Switches to the database management form. Like the view handler, it hides this form
        /// rather than closing it.
        /// </summary>
        private void btnGoToManageDatabases_Click(object sender, EventArgs e)
        {
            try
            {
                frmManageDatabases frmManageDatabasesObj = new frmManageDatabases();
                frmManageDatabasesObj.Show();
                frmManageDatabasesObj.Activate();
                this.Hide();
            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageLicenses", "btnGoToManageDatabases_Click", ex.ToString(), "");
            }
        }
        /// <summary>
        /// Adds one license row, with its controls positioned by arithmetic on the control counts.
        /// The row panel is 65 high and placed at 70 × the current count + 2, so the first row sits
        /// at y 2 and the second at y 72. Inside the panel, the key and database pairs go at y 5.
        /// The username and password pairs go at y 33, because the adjusted counts there give 25 ×
        /// 1 + 8.
        /// </summary>
        private void btnAddNewLicense_Click(object sender, EventArgs e)
        {
            try
            {
                Panel tempPanel = new Panel();
                tempPanel.Location = new Point(30, (70 * tempSerialNumber) + 2);
                tempPanel.Size = new Size(750, 65);
                // The name suffix is the count plus one, taken before the increment, so rows are
                // numbered from 1 and the validate handler reads that number back from the name.
                tempPanel.Name = "pnlTemp_" + (tempSerialNumber + 1);
                tempPanel.BorderStyle = BorderStyle.FixedSingle;

                tempSerialNumber++;

                Font txtFont = new Font("Microsoft Sans Serif", 10);
                Font lblFont = new Font("Microsoft Sans Serif", 10);

                Label tempLicenseKeyLabel = new Label();
                // No labels exist yet, so count is 0 and the license key label sits at y 5. The
                // following counts include the controls just added, which is why later positions
                // subtract 1 or 2.
                int count = tempPanel.Controls.OfType<Label>().ToList().Count;
                tempLicenseKeyLabel.Location = new Point(10, (25 * count) + 5);
                tempLicenseKeyLabel.Size = new Size(110, 20);
                tempLicenseKeyLabel.Name = "lblLicenseKey_" + tempSerialNumber;
                tempLicenseKeyLabel.Text = "License Key:";
                tempLicenseKeyLabel.Font = lblFont;
                tempPanel.Controls.Add(tempLicenseKeyLabel);

                TextBox tempLicenseKeyText = new TextBox();
                count = tempPanel.Controls.OfType<TextBox>().ToList().Count;
                tempLicenseKeyText.Location = new Point(120, (25 * count) + 5);
                tempLicenseKeyText.Size = new Size(250, 20);
                tempLicenseKeyText.Font = txtFont;
                tempLicenseKeyText.MaxLength = 50;
                tempLicenseKeyText.Name = "txtLicenseKey_" + tempSerialNumber;
                tempLicenseKeyText.Focus();
                tempPanel.Controls.Add(tempLicenseKeyText);

                Label tempDBNameLabel = new Label();
                count = tempPanel.Controls.OfType<Label>().ToList().Count;
                // One label now exists, so count − 1 is 0 and the database label shares the first
                // line at x 380.
                tempDBNameLabel.Location = new Point(380, (25 * (count - 1)) + 5);
                tempDBNameLabel.Size = new Size(110, 20);
                tempDBNameLabel.Name = "lblDatabaseName_" + tempSerialNumber;
                tempDBNameLabel.Text = "Database Name:";
                tempDBNameLabel.Font = lblFont;
                tempPanel.Controls.Add(tempDBNameLabel);

                TextBox tempDBNameText = new TextBox();
                count = tempPanel.Controls.OfType<TextBox>().ToList().Count;
                tempDBNameText.Location = new Point(490, (25 * (count - 1)) + 5);
                tempDBNameText.Size = new Size(250, 20);
                tempDBNameText.Name = "txtDatabaseName_" + tempSerialNumber;
                tempDBNameText.Font = txtFont;
                tempDBNameText.MaxLength = 50;
                tempPanel.Controls.Add(tempDBNameText);

                Label tempApiUsernameLabel = new Label();
                // With two labels present, count is 1, which puts the username label on the second
                // line at y 33.
                count = tempPanel.Controls.OfType<Label>().ToList().Count - 1;
                tempApiUsernameLabel.Location = new Point(10, (25 * count) + 8);
                tempApiUsernameLabel.Size = new Size(110, 20);
                tempApiUsernameLabel.Name = "lblApiUsername_" + tempSerialNumber;
                tempApiUsernameLabel.Text = "API Username:";
                tempApiUsernameLabel.Font = lblFont;
                tempPanel.Controls.Add(tempApiUsernameLabel);

                TextBox tempApiUsernameText = new TextBox();
                count = tempPanel.Controls.OfType<TextBox>().ToList().Count - 1;
                tempApiUsernameText.Location = new Point(120, (25 * count) + 8);
                tempApiUsernameText.Size = new Size(250, 20);
                tempApiUsernameText.Name = "txtApiUsername_" + tempSerialNumber;
                tempApiUsernameText.Font = txtFont;
                tempApiUsernameText.MaxLength = 50;
                tempPanel.Controls.Add(tempApiUsernameText);

                Label tempApiPasswordLabel = new Label();
                count = tempPanel.Controls.OfType<Label>().ToList().Count - 1;
                // With three labels present, count is 2 and count − 1 is 1, so the password label
                // also lands at y 33 beside the username.
                tempApiPasswordLabel.Location = new Point(380, (25 * (count - 1)) + 8);
                tempApiPasswordLabel.Size = new Size(110, 20);
                tempApiPasswordLabel.Name = "lblApiPassword_" + tempSerialNumber;
                tempApiPasswordLabel.Text = "API Password:";
                tempApiPasswordLabel.Font = lblFont;
                tempPanel.Controls.Add(tempApiPasswordLabel);

                TextBox tempApiPasswordText = new TextBox();
                count = tempPanel.Controls.OfType<TextBox>().ToList().Count - 1;
                tempApiPasswordText.Location = new Point(490, (25 * (count - 1)) + 8);
                tempApiPasswordText.Size = new Size(250, 20);
                tempApiPasswordText.Name = "txtApiPassword_" + tempSerialNumber;
                tempApiPasswordText.Font = txtFont;
                tempApiPasswordText.MaxLength = 50;
                tempPanel.Controls.Add(tempApiPasswordText);

                Label lblSrNo = new Label();
                // The number label goes directly in pnlLicenses at x 0, left of the row panel, at
                // 70 × (serial − 1) + 20. The first row's number is therefore at y 20, level with
                // the middle of its panel.
                lblSrNo.Location = new Point(0, (70 * (tempSerialNumber - 1)) + 20);
                lblSrNo.Size = new Size(30, 30);
                lblSrNo.Name = "lblSrNo_" + tempSerialNumber;
                lblSrNo.Text = tempSerialNumber.ToString();
                lblSrNo.Font = new Font(lblSrNo.Font.FontFamily.Name, 14f);
                pnlLicenses.Controls.Add(lblSrNo);

                pnlLicenses.Controls.Add(tempPanel);

                // The designer starts the validate button disabled. It is turned on once at least
                // one row exists.
                btnValidateLicenses.Enabled = true;

                // Searches all child controls for the new key box by name and focuses it. The
                // Focus call made before the box was added to the form had no visible effect.
                Control[] ctrlContainer = this.Controls.Find("txtLicenseKey_" + tempSerialNumber, true);
                ctrlContainer[0].Focus();
            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageLicenses", "btnAddNewLicense_Click", ex.ToString(), "");
                MessageBox.Show("Error in add new license.", ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Closes this form and then ends the whole application, so Close here quits the program
        /// rather than returning to another form.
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
                AppLog.Error("frmManageLicenses", "btnClose_Click", ex.ToString(), "");
            }
        }
    }
}
