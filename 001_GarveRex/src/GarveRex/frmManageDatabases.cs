/*
 * Windows Forms screen that lists the user databases on the SQL Server instance named by the
 * application connection string, drops them on request, and creates new ones by running a loaded
 * SQL script once per entered name. On load it builds a lower-cased list of database names from
 * the decrypted multi-license text, opens an SMO Server and draws one row per database, marking
 * rows whose name is in that list. Creating goes browse (read script), add rows, then validate and
 * run; dropping may also cut the matching entry out of the license text and write it back,
 * encrypted, to the current user's registry key. After any change the screen redraws by calling
 * RefreshLicenseDetails, InitializeServer and BindDatabases in that order, because binding reads
 * the license list and the Server those two set. The same registry key also holds an encrypted
 * multi-client flag that one button toggles.
 */
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using TelreVo.Common;

namespace GarveRex
{
    public class frmManageDatabases : Form
    {
        /// <summary>
        /// SMO view of the instance; rebuilt by InitializeServer before each redraw and enumerated
        /// by BindDatabases, so it is null until the first successful build.
        /// </summary>
        Server sqlServer;
        /// <summary>
        /// Database names taken from field index 3 of each license entry, lower-cased and trimmed,
        /// so lookups must lower-case the name being tested.
        /// </summary>
        List<string> listLicenseDatabases = new List<string>();
        /// <summary>
        /// Count of rows drawn in pnlViewDatabases; sets each row's vertical position and serial
        /// number and is reset to 0 at the start of every BindDatabases.
        /// </summary>
        int tempSerialNumberView = 0;
        /// <summary>
        /// Count of input rows added to pnlCreateDatabases; grows with each Add click and goes back
        /// to 0 only in ClearPanels.
        /// </summary>
        int tempSerialNumber = 0;
        /// <summary>
        /// Whole text of the script file chosen with Browse; it stays empty until a file is read,
        /// and a failed read keeps the previous text.
        /// </summary>
        string strDatabaseScript = string.Empty;
        /// <summary>
        /// In-memory copy of the registry flag, set by SetMultiClientLabel and read by the toggle
        /// button to decide which way to switch.
        /// </summary>
        bool IsMultiClient = false;

        public frmManageDatabases()
        {
            InitializeComponent();
        }


        /// <summary>
        /// The order matters: Init comes first so the connection string and license data exist, the
        /// license list and Server must be ready before BindDatabases reads them. Each called
        /// method catches its own errors, so a failed step is logged and the later steps still run.
        /// </summary>
        private void frmManageDatabases_Load(object sender, EventArgs e)
        {
            try
            {
                ApplicationVariables.Init();
                RefreshLicenseDetails();
                InitializeServer();
                BindDatabases();
                SetMultiClientLabel();
            }
            catch(Exception ex)
            {
                AppLog.Error("frmManageDatabases", "frmManageDatabases_Load", ex.ToString(), "");
            }
        }

        /// <summary>
        /// A new Server is built over a new connection on every call, so each rebind enumerates a
        /// fresh object rather than one made before a drop or create. If construction throws,
        /// sqlServer keeps its old value (null on first load) and BindDatabases will fail on it and
        /// log.
        /// </summary>
        private void InitializeServer()
        {
            try
            {
                SqlConnection conn = new SqlConnection(ApplicationVariables.ConnectionString);
                ServerConnection serverConnection = new ServerConnection(conn);
                sqlServer = new Server(serverConnection);
            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageDatabases", "InitializeServer", ex.ToString(), "");
            }
        }

        /// <summary>
        /// License text is split on "###" into entries and each entry on "~~~" into fields; for
        /// example "x~~~y~~~z~~~Sales###..." adds "sales". An entry with fewer than four fields
        /// throws at index 3, which is logged and leaves the list holding only the entries read
        /// before it.
        /// </summary>
        private void RefreshLicenseDetails()
        {
            try
            {
                // Cleared before reloading so names of removed licenses do not linger after a
                // refresh.
                listLicenseDatabases.Clear();
                ApplicationVariables.LicenseInit();
                if (ApplicationVariables.IsMultiLicenseExist)
                {
                    if (!string.IsNullOrWhiteSpace(ApplicationVariables.MultiLicensePlainText))
                    {
                        var licenseKeys = ApplicationVariables.MultiLicensePlainText.Split(new[] { "###" }, StringSplitOptions.None);
                        foreach (var licenseKey in licenseKeys)
                        {
                            string[] dbDetails = licenseKey.Split(new[] { "~~~" }, StringSplitOptions.None);
                            listLicenseDatabases.Add(dbDetails[3].ToLower().Trim());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageDatabases", "RefreshLicenseDetails", ex.ToString(), "");
            }
        }

        /// <summary>
        /// Rebuilds the right-hand list from scratch: every control in pnlViewDatabases is removed,
        /// then each non-system database gets a bordered row panel plus a serial-number label
        /// placed beside it. Row n (1-based) sits at y = 40*(n-1)+2 and its number label at y =
        /// 40*(n-1)+10, so the label lines up 8 pixels lower inside the same 40-pixel band.
        /// </summary>
        private void BindDatabases()
        {
            try
            {
                tempSerialNumberView = 0;
                pnlViewDatabases.Controls.Clear();

                Font font = new Font("Microsoft Sans Serif", 10);
                Font boldFont = new Font("Microsoft Sans Serif", 12);
                // System and reporting databases are hidden; the match ignores case, so "MASTER"
                // or "ReportServer" are skipped too.
                string[] defaultDatabases = new string[] { "master", "tempdb", "model", "msdb", "Resource", "distribution", "reportserver", "reportservertempdb" };
                foreach (Database database in sqlServer.Databases)
                {
                    if (!defaultDatabases.Contains(database.Name, StringComparer.OrdinalIgnoreCase))
                    {
                        Panel pnlDB = new Panel();
                        pnlDB.Location = new Point(30, (40 * tempSerialNumberView) + 2);
                        pnlDB.Size = new Size(400, 35);
                        pnlDB.Name = "pnlTemp_" + (tempSerialNumberView + 1);
                        pnlDB.BorderStyle = BorderStyle.FixedSingle;
                        // Incremented before the child controls are named, so names and the serial
                        // label use the 1-based row number.
                        tempSerialNumberView++;

                        //database label
                        Label lblDBName = new Label();
                        // The panel is new and empty here, so this count is 0 and the controls sit
                        // on the first line of the row.
                        int panelLevel = pnlDB.Controls.OfType<Label>().ToList().Count;
                        lblDBName.Location = new Point(10, (25 * panelLevel) + 5);
                        lblDBName.Size = new Size(120, 20);
                        lblDBName.Name = "lblDatabaseName_" + tempSerialNumberView;
                        lblDBName.Text = "Database Name:";
                        lblDBName.Font = font;
                        pnlDB.Controls.Add(lblDBName);

                        //database name
                        Label lblDBValue = new Label();
                        lblDBValue.Location = new Point(130, (25 * panelLevel) + 5);
                        lblDBValue.Size = new Size(200, 20);
                        lblDBValue.Font = boldFont;
                        lblDBValue.Text = database.Name;
                        pnlDB.Controls.Add(lblDBValue);

                        bool isLicenseAttached = false;
                        // Database names are lower-cased to match how listLicenseDatabases was
                        // filled; a row found there gets the extra key-icon button.
                        if (listLicenseDatabases.Contains(database.Name.ToLower()))
                        {
                            isLicenseAttached = true;
                        }

                        if (isLicenseAttached)
                        {
                            //info button
                            Button btnInfo = new Button();
                            btnInfo.Name = "Button_" + tempSerialNumberView;
                            btnInfo.Location = new Point(330, (25 * panelLevel));
                            btnInfo.Width = 32;
                            btnInfo.Height = 32;
                            btnInfo.Image = GarveRex.Properties.Resources.key_icon;
                            pnlDB.Controls.Add(btnInfo);
                        }

                        //remove button
                        Button btnRemove = new Button();
                        btnRemove.Name = "Button_" + tempSerialNumberView;
                        btnRemove.Location = new Point(360, (25 * panelLevel));
                        btnRemove.Width = 32;
                        btnRemove.Height = 32;
                        btnRemove.Image = GarveRex.Properties.Resources.remove_icon;
                        // The database name travels in Tag so the shared handler knows which
                        // database the clicked button belongs to.
                        btnRemove.Tag = database.Name;
                        // isLicenseAttached is declared inside the loop, so each lambda captures
                        // its own row's value rather than the last one.
                        btnRemove.Click += (sender2, e2) =>
                        {
                            RemoveDatabaseHandler(sender2, e2, isLicenseAttached);
                        };
                        pnlDB.Controls.Add(btnRemove);

                        //serial number
                        Label lblSerialNo = new Label();
                        // Uses tempSerialNumberView after the increment, so subtracting 1 returns
                        // to this row's 0-based band.
                        lblSerialNo.Location = new Point(0, (40 * (tempSerialNumberView - 1)) + 10);
                        lblSerialNo.Size = new Size(30, 30);
                        lblSerialNo.Name = "lblSrNo_" + tempSerialNumberView;
                        lblSerialNo.Text = tempSerialNumberView.ToString();
                        lblSerialNo.Font = new Font(lblSerialNo.Font.FontFamily.Name, 14);
                        pnlViewDatabases.Controls.Add(lblSerialNo);

                        pnlViewDatabases.Controls.Add(pnlDB);

                    }
                }

            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageDatabases", "BindDatabases", ex.ToString(), "");
            }

        }

        /// <summary>
        /// Asks for confirmation, and for licensed databases a second question about the registry
        /// entry, then drops the database, redraws the list and, if asked, removes the license
        /// entry. Answering No to the first question does nothing; any exception is logged and
        /// reported in a message box.
        /// </summary>
        private void RemoveDatabaseHandler(object sender, EventArgs e, bool isLicenseAttached)
        {
            try
            {
                Button button = sender as Button;
                string databaseName = (string)button.Tag;
                DialogResult dialogResult = MessageBox.Show("Are you sure to remove " + databaseName + " database?", "Confirm Database Remove!", MessageBoxButtons.YesNo);
                if (dialogResult == DialogResult.Yes)
                {
                    bool removeFromRegistry = false;
                    if (isLicenseAttached)
                    {
                        dialogResult = MessageBox.Show("Database " + databaseName + " is attached to license. Do you want to remove license details also from registry? ", "Confirm License Remove!", MessageBoxButtons.YesNo);
                        if (dialogResult == DialogResult.Yes)
                        {
                            removeFromRegistry = true;
                        }
                    }

                    // The script switches to master, drops the database only if sys.databases has
                    // it, and uses GO separators between batches.
                    string strDropDBScript = @"USE [master]
GO
IF EXISTS ( SELECT [name] FROM sys.databases WHERE [name] = 'SelviNix' )
DROP DATABASE [SelviNix]
GO";
                    // The quoted form doubles single quotes and the bracketed form doubles closing
                    // brackets, so a name such as Bob's]DB becomes 'Bob''s]DB' in the lookup and
                    // [Bob's]]DB] in the DROP.
                    strDropDBScript = strDropDBScript.Replace("'SelviNix'", "'" + databaseName.Replace("'", "''") + "'").Replace("[SelviNix]", "[" + databaseName.Replace("]", "]]") + "]");

                    ServerConnection serverConnection = new ServerConnection();
                    serverConnection.ConnectionString = ApplicationVariables.ConnectionString;
                    serverConnection.ExecuteNonQuery(strDropDBScript);

                    // The list is redrawn before the registry text is edited, so the license list
                    // used for the key icons is the one read at this point.
                    RefreshLicenseDetails();
                    InitializeServer();
                    BindDatabases();

                    // Each entry whose field 3 equals the dropped name (ignoring case) is cut out
                    // of the plain text, the text is encrypted and stored as MultiLicenseKey, and
                    // a success message is shown per entry written.
                    if (removeFromRegistry)
                    {
                        ApplicationVariables.LicenseInit();
                        if (ApplicationVariables.IsMultiLicenseExist)
                        {
                            if (!string.IsNullOrWhiteSpace(ApplicationVariables.MultiLicensePlainText))
                            {
                                var licenseKeys = ApplicationVariables.MultiLicensePlainText.Split(new[] { "###" }, StringSplitOptions.None);
                                foreach (var licenseKey in licenseKeys)
                                {
                                    string[] dbDetails = licenseKey.Split(new[] { "~~~" }, StringSplitOptions.None);
                                    if (dbDetails[3].ToLower() == databaseName.ToLower())
                                    {
                                        string strToBeReplaced = "";
                                        // The separator around the removed entry must go too: with
                                        // "A###B###C", removing C cuts "###C" to leave "A###B",
                                        // while removing A cuts "A###" to leave "B###C". A
                                        // single-entry text has no separator, so only the entry is
                                        // removed and the text becomes empty.
                                        if (licenseKeys.LastOrDefault().Equals(licenseKey))
                                        {
                                            strToBeReplaced = (licenseKeys.Length > 1 ? "###" : "") + licenseKey;
                                            // Both sides are lower-cased for the match, so the
                                            // stored plain text is lower-cased as a whole when an
                                            // entry is cut out.
                                            ApplicationVariables.MultiLicensePlainText = ApplicationVariables.MultiLicensePlainText.ToLower().Replace(strToBeReplaced.ToLower(), string.Empty);
                                        }
                                        else
                                        {
                                            strToBeReplaced = licenseKey + "###";
                                            ApplicationVariables.MultiLicensePlainText = ApplicationVariables.MultiLicensePlainText.ToLower().Replace(strToBeReplaced.ToLower(), string.Empty);
                                        }

                                        // Opened for write under HKEY_CURRENT_USER; if the key is
                                        // absent nothing is written and no success message
                                        // appears.
                                        RegistryKey rkSelviNix = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\SelviNix", true);//open the key for write
                                        if (rkSelviNix != null)//just to make sure the key actually exists
                                        {
                                            rkSelviNix.SetValue("MultiLicenseKey", SecurityHandler.Encrypt(ApplicationVariables.MultiLicensePlainText));
                                            MessageBox.Show("License removed successfully.", ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    //ignore
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageDatabases", "RemoveDatabaseHandler", ex.ToString(), "");
                MessageBox.Show("Error in remove database.", ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Asks sys.databases for the id of the given name through a parameter, so the name is
        /// never spliced into the SQL. A missing row gives a null result, the id stays 0 and the
        /// answer is false; any error is logged and also answers false.
        /// </summary>
        private bool CheckDatabaseExists(string databaseName)
        {
            string strQuery;
            bool isExists = false;
            try
            {
                SqlConnection connection = new SqlConnection(ApplicationVariables.ConnectionString);
                strQuery = "SELECT database_id FROM sys.databases WHERE Name = @name";

                // The using blocks dispose the command and connection even if ExecuteScalar
                // throws.
                using (connection)
                using (SqlCommand sqlCommand = new SqlCommand(strQuery, connection))
                {
                    sqlCommand.Parameters.AddWithValue("@name", (object)databaseName ?? DBNull.Value);
                    connection.Open();
                    object resultObj = sqlCommand.ExecuteScalar();
                    int databaseID = 0;
                    if (resultObj != null)
                    {
                        int.TryParse(resultObj.ToString(), out databaseID);
                    }
                    connection.Close();
                    isExists = (databaseID > 0);
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageDatabases", "CheckDatabaseExists", ex.ToString(), "");
                isExists = false;
            }
            return isExists;
        }

        /// <summary>
        /// Used while creation runs so the user cannot start another action; every exit from
        /// btnCreateDatabases_Click that returns early calls EnableButtons first.
        /// </summary>
        private void DisableButtons()
        {
            try
            {
                btnBrowse.Enabled = false;
                btnGoToManageLicenses.Enabled = false;
                btnAddNewDatabase.Enabled = false;
                btnCreateDatabases.Enabled = false;
                btnClose.Enabled = false;
            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageDatabases", "DisableButtons", ex.ToString(), "");
            }
        }

        /// <summary>
        /// Re-enables the same five buttons; the caller may disable the create button again
        /// afterwards.
        /// </summary>
        private void EnableButtons()
        {
            try
            {
                btnBrowse.Enabled = true;
                btnGoToManageLicenses.Enabled = true;
                btnAddNewDatabase.Enabled = true;
                btnCreateDatabases.Enabled = true;
                btnClose.Enabled = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageDatabases", "EnableButtons", ex.ToString(), "");
            }
        }

        /// <summary>
        /// Removes only the dynamic rows and their number labels from the create panel, picked by
        /// name prefix, then resets the row counter so the next added row starts at the top.
        /// </summary>
        private void ClearPanels()
        {
            try
            {
                // The matches are copied into a list first, because removing controls while
                // enumerating the Controls collection would change it mid-loop.
                List<Panel> panels = pnlCreateDatabases.Controls.OfType<Panel>().Where(c => c.Name.StartsWith("pnlTemp_")).ToList();
                foreach (Panel item in panels)
                {
                    pnlCreateDatabases.Controls.Remove(item);
                }
                List<Label> labels = pnlCreateDatabases.Controls.OfType<Label>().Where(c => c.Name.StartsWith("lblSrNo_")).ToList();
                foreach (Label item in labels)
                {
                    pnlCreateDatabases.Controls.Remove(item);
                }
                tempSerialNumber = 0;
            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageDatabases", "ClearPanels", ex.ToString(), "");
            }
        }

        /// <summary>
        /// Runs the loaded script once per name, each time with a new ServerConnection. The first
        /// SqlException stops the loop and returns false, leaving databases created by earlier
        /// names in place; a null or empty list returns true without running anything.
        /// </summary>
        private bool CreateDatabases(List<string> objListDatabaseNames)
        {
            try
            {
                if (objListDatabaseNames != null && objListDatabaseNames.Count > 0)
                {
                    for (int i = 0; i < objListDatabaseNames.Count; i++)
                    {
                        try
                        {
                            string tempScript = BuildDatabaseScript(strDatabaseScript, objListDatabaseNames[i]);
                            ServerConnection serverConnection = new ServerConnection();
                            serverConnection.ConnectionString = ApplicationVariables.ConnectionString;
                            serverConnection.ExecuteNonQuery(tempScript);
                        }
                        catch (SqlException)
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageDatabases", "CreateDatabases", ex.ToString(), "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills in a script for one database: each "[SelviNix]" becomes the bracketed name with ]
        /// doubled, and each bare "SelviNix" becomes the name with ' and ] doubled. For O'Neil]X
        /// that gives [O'Neil]]X] and O''Neil]]X. The bracketed alternative is listed first, so at
        /// a "[" the regex takes the whole bracketed token; the match is case-sensitive.
        /// </summary>
        private static string BuildDatabaseScript(string script, string databaseName)
        {
            string bracketed = "[" + databaseName.Replace("]", "]]") + "]";
            string embedded = databaseName.Replace("'", "''").Replace("]", "]]");
            return Regex.Replace(script, @"\[SelviNix\]|SelviNix", m => m.Value.StartsWith("[") ? bracketed : embedded);
        }

        /// <summary>
        /// Lets the user pick a script file, shows its path, enables adding rows and reads the full
        /// text into strDatabaseScript for CreateDatabases.
        /// </summary>
        private void btnBrowse_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.InitialDirectory = "C:\\";
                openFileDialog.Title = "Browse Text Files";
                openFileDialog.CheckFileExists = true;
                openFileDialog.CheckPathExists = true;
                openFileDialog.DefaultExt = "txt";
                openFileDialog.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
                // Filter indexes are 1-based, so 2 preselects "All files (*.*)".
                openFileDialog.FilterIndex = 2;
                openFileDialog.RestoreDirectory = true;
                openFileDialog.ReadOnlyChecked = true;
                openFileDialog.ShowReadOnly = true;
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    textBox1.Text = openFileDialog.FileName;
                    // The add button is enabled as soon as a file is chosen, before the read
                    // below, so it is enabled even when the read fails.
                    btnAddNewDatabase.Enabled = true;

                    string filePath = openFileDialog.FileName;
                    try
                    {
                        strDatabaseScript = File.ReadAllText(filePath);
                    }
                    catch (IOException ioEx)
                    {
                        AppLog.Error("frmManageDatabases", "btnBrowse_Click(1)", ioEx.ToString(), "");
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageDatabases", "btnBrowse_Click(2)", ex.ToString(), "");
            }
        }

        /// <summary>
        /// Appends one input row to the create panel: a caption, a name box limited to 50
        /// characters and a serial label, laid out on the same 40-pixel bands as the database list.
        /// The name box is found by name afterwards and focused, and the create button is enabled.
        /// </summary>
        private void btnAddNewDatabase_Click(object sender, EventArgs e)
        {
            try
            {
                Panel pnlDB = new Panel();
                pnlDB.Location = new Point(30, (40 * tempSerialNumber) + 2);
                pnlDB.Size = new Size(390, 35);
                pnlDB.Name = "pnlTemp_" + (tempSerialNumber + 1);
                pnlDB.BorderStyle = BorderStyle.FixedSingle;
                // After this increment tempSerialNumber is the 1-based number used in the control
                // names that btnCreateDatabases_Click and ClearPanels match on.
                tempSerialNumber++;

                //label
                Font font = new Font("Microsoft Sans Serif", 10);
                Font lblFont = new Font("Microsoft Sans Serif", 10);
                Label lblDBName = new Label();
                int panelLevel = pnlDB.Controls.OfType<Label>().ToList().Count;
                lblDBName.Location = new Point(10, (25 * panelLevel) + 5);
                lblDBName.Size = new Size(120, 20);
                lblDBName.Name = "lblDatabaseName_" + tempSerialNumber;
                lblDBName.Text = "Database Name:";
                lblDBName.Font = lblFont;
                pnlDB.Controls.Add(lblDBName);

                //textbox
                TextBox txtDBName = new TextBox();
                // The panel holds no text box yet, so this count is 0 and the box sits on the
                // first line beside the caption.
                panelLevel = pnlDB.Controls.OfType<TextBox>().ToList().Count;
                txtDBName.Location = new Point(130, (25 * panelLevel) + 5);
                txtDBName.Size = new Size(250, 20);
                txtDBName.Font = font;
                txtDBName.MaxLength = 50;
                txtDBName.Name = "txtDatabaseName_" + tempSerialNumber;
                txtDBName.Focus();
                pnlDB.Controls.Add(txtDBName);

                //serial no label
                Label lblSrNo = new Label();
                lblSrNo.Location = new Point(0, (40 * (tempSerialNumber - 1)) + 10);
                lblSrNo.Size = new Size(30, 30);
                lblSrNo.Name = "lblSrNo_" + tempSerialNumber;
                lblSrNo.Text = tempSerialNumber.ToString();
                lblSrNo.Font = new Font(lblSrNo.Font.FontFamily.Name, 14);
                pnlCreateDatabases.Controls.Add(lblSrNo);

                //panel to be added
                pnlCreateDatabases.Controls.Add(pnlDB);

                //enable create database button
                btnCreateDatabases.Enabled = true;

                //set focus
                Control[] tempControls = this.Controls.Find("txtDatabaseName_" + tempSerialNumber, true);
                // Controls.Find searches child controls recursively, so it reaches the text box
                // inside the new row panel.
                tempControls[0].Focus();
            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageDatabases", "btnAddNewDatabase_Click", ex.ToString(), "");
                MessageBox.Show("Error in add new database.", ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Collects the non-blank names from the dynamic rows and checks them in order: no repeats
        /// (ignoring case), none already named in the registry license details, none already on the
        /// server. Each failed check shows a message, re-enables the buttons and returns. Only
        /// after the user answers Yes are the databases created, the rows cleared and the list
        /// redrawn.
        /// </summary>
        private void btnCreateDatabases_Click(object sender, EventArgs e)
        {
            try
            {
                DisableButtons();
                List<string> objListDatabaseNames = new List<string>();
                bool allowToEnable = true;
                // Only the designer panel named pnlCreateDatabases matches this prefix, so the
                // body runs once for it.
                foreach (Panel pnlCreateDatabasesPanel in this.Controls.OfType<Panel>().Where(c => c.Name.StartsWith("pnlCreateDatabases")))
                {
                    List<Panel> collectPanels = pnlCreateDatabasesPanel.Controls.OfType<Panel>().Where(c => c.Name.StartsWith("pnlTemp_")).ToList();
                    foreach (Panel pnlCreateDB in collectPanels)
                    {
                        foreach (TextBox textBox in pnlCreateDB.Controls.OfType<TextBox>())
                        {
                            if (!string.IsNullOrEmpty(textBox.Text.Trim()))
                            {
                                if (textBox.Name.StartsWith("txtDatabaseName_"))
                                    objListDatabaseNames.Add(textBox.Text.Trim());
                            }
                        }
                    }

                    if (objListDatabaseNames != null && objListDatabaseNames.Count > 0)
                    {
                        // Case-insensitive grouping treats "Sales" and "sales" as the same name,
                        // matching how SQL Server compares names under a case-insensitive
                        // collation.
                        bool duplicateExists = objListDatabaseNames.GroupBy(n => n, StringComparer.OrdinalIgnoreCase).Any(g => g.Count() > 1);
                        if (duplicateExists)
                        {
                            MessageBox.Show("Enter unique names for database(s).", ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            EnableButtons();
                            return;
                        }

                        if (!duplicateExists)
                        {
                            ApplicationVariables.LicenseInit();
                            if (ApplicationVariables.IsMultiLicenseExist)
                            {
                                HashSet<string> sameDatabases = new HashSet<string>(objListDatabaseNames, StringComparer.OrdinalIgnoreCase);
                                // Any license detail whose database name is in the entered set
                                // blocks creation, so a new database cannot take a name already
                                // tied to a registry license.
                                List<ApplicationVariables.LicenseDetails> sameDatabaseInKey = ApplicationVariables.ListLicenseDetails.Where(m => sameDatabases.Contains(m.DatabaseName)).ToList();
                                if (sameDatabaseInKey != null && sameDatabaseInKey.Count > 0)
                                {
                                    StringBuilder sb = new StringBuilder();
                                    foreach (var item in sameDatabaseInKey)
                                    {
                                        sb.AppendLine().Append(item.DatabaseName);
                                    }
                                    MessageBox.Show("Following database(s) already exists in system registry settings, please choose different: " + Environment.NewLine + sb.ToString(), ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    EnableButtons();
                                    return;
                                }
                            }
                        }

                        StringBuilder sbExists = new StringBuilder();
                        bool hasDuplicates = false;
                        // Every name is checked so that the message lists all clashes at once
                        // rather than just the first.
                        for (int i = 0; i < objListDatabaseNames.Count; i++)
                        {
                            if (CheckDatabaseExists(objListDatabaseNames[i]))
                            {
                                sbExists.AppendLine().Append(objListDatabaseNames[i]);
                                hasDuplicates = true;
                            }
                        }

                        if (hasDuplicates)
                        {
                            MessageBox.Show("Following database(s) already exist in SQL Server express. Please enter proper database name(s): " + Environment.NewLine + sbExists.ToString(), ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            EnableButtons();
                            return;
                        }

                        DialogResult dialogResult = MessageBox.Show("Do you want to create database(s)?", "Create Database(s) Confirmation", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                        if (dialogResult == DialogResult.Yes)
                        {
                            // The outcome shows only as one success or one error message; a
                            // failure part way keeps any databases already created, and the
                            // entered rows stay on screen.
                            bool isSuccess = CreateDatabases(objListDatabaseNames);
                            if (isSuccess)
                            {
                                MessageBox.Show("Database(s) created successfully.", ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                ClearPanels();
                                RefreshLicenseDetails();
                                InitializeServer();
                                BindDatabases();
                            }
                            else
                                MessageBox.Show("Error occurred while creating database(s).", ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else if (dialogResult == DialogResult.No)
                        {
                            // No and Cancel both leave allowToEnable false, so the create button
                            // stays enabled and the same names can be submitted again.
                            allowToEnable = false;
                        }
                        else
                        {
                            //do nothing
                            allowToEnable = false;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Please enter at least one database details", ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                // Reached after a Yes, No or Cancel answer or when no names were entered; it is
                // skipped by the early returns above.
                EnableButtons();
                // After a Yes answer or an empty submission the create button is turned off again
                // until a new row is added.
                if (allowToEnable)
                    btnCreateDatabases.Enabled = false;
            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageDatabases", "btnCreateDatabases_Click", ex.ToString(), "");
                MessageBox.Show("Error in create new database.", ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Closes the form and ends the whole application; the designer turns off the control box,
        /// so this button is the way out of the screen.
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
                AppLog.Error("frmManageDatabases", "btnClose_Click", ex.ToString(), "");
            }
        }

        /// <summary>
        /// The license screen is shown and this form is only hidden, so it keeps its state and is
        /// not disposed.
        /// </summary>
        private void btnGoToManageLicenses_Click(object sender, EventArgs e)
        {
            try
            {
                frmManageLicenses objFrm = new frmManageLicenses();
                objFrm.Show();
                objFrm.Activate();
                this.Hide();
            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageDatabases", "btnGoToManageLicenses_Click", ex.ToString(), "");
            }
        }

        /// <summary>
        /// Flips the encrypted IsMultiClient registry value between "1" and "0" based on the
        /// in-memory flag, after the user confirms. Then the label is redrawn from the registry, so
        /// the button text and color follow what was stored.
        /// </summary>
        private void btnSetMultiClientMode_Click(object sender, EventArgs e)
        {
            try
            {
                RegistryKey rkSelviNix = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\SelviNix", true);//open the key for write
                if (rkSelviNix != null)//just to make sure the key actually exists
                {
                    DialogResult result;
                    if (IsMultiClient)
                    {
                        result = MessageBox.Show("Are you sure you want to set Multi Client Mode to OFF?", "Set Multi Client Mode!", MessageBoxButtons.YesNo);
                        if (result == DialogResult.Yes)
                        {
                            rkSelviNix.SetValue("IsMultiClient", SecurityHandler.Encrypt("0"));
                            IsMultiClient = false;
                        }
                    }
                    else
                    {
                        result = MessageBox.Show("Are you sure you want to set Multi Client Mode to ON?", "Set Multi Client Mode!", MessageBoxButtons.YesNo);
                        if (result == DialogResult.Yes)
                        {
                            rkSelviNix.SetValue("IsMultiClient", SecurityHandler.Encrypt("1"));
                            IsMultiClient = true;
                        }
                    }
                    // The key handle is closed on both branches, whatever the user answered.
                    rkSelviNix.Close();
                }
                else
                {
                    MessageBox.Show("No Installation key found.", ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                SetMultiClientLabel();
            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageDatabases", "btnSetMultiClientMode_Click", ex.ToString(), "");
                MessageBox.Show("Error in set multi client flag.", ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Reads the encrypted IsMultiClient value and sets the button caption, the in-memory flag
        /// and the text color to match. A missing key, a missing value or any decrypted value other
        /// than "1" all count as OFF (red); only "1" counts as ON (green).
        /// </summary>
        private void SetMultiClientLabel()
        {
            try
            {
                string strMultiClientMode = "Multi Client Mode";
                RegistryKey rkSelviNix = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\SelviNix", true);//open the key for write
                if (rkSelviNix != null)//just to make sure the key actually exists
                {
                    // rkSelviNix.Name holds the full path including HKEY_CURRENT_USER, which
                    // Registry.GetValue needs; it returns null when the value is not there.
                    if (Registry.GetValue(rkSelviNix.Name, "IsMultiClient", null) != null)
                    {
                        // The stored value is trimmed before decrypting, and compared as a string
                        // to "1".
                        string isMultiClient = SecurityHandler.Decrypt(rkSelviNix.GetValue("IsMultiClient").ToString().Trim());
                        if (isMultiClient == "1")
                        {
                            btnSetMultiClientMode.Text = strMultiClientMode + ": ON";
                            IsMultiClient = true;
                        }
                        else
                        {
                            btnSetMultiClientMode.Text = strMultiClientMode + ": OFF";
                            IsMultiClient = false;
                        }
                    }
                    else
                    {
                        btnSetMultiClientMode.Text = strMultiClientMode + ": OFF";
                        IsMultiClient = false;
                    }
                    rkSelviNix.Close();
                }
                else
                {
                    btnSetMultiClientMode.Text = strMultiClientMode + ": OFF";
                    IsMultiClient = false;
                }

                if (IsMultiClient)
                    btnSetMultiClientMode.ForeColor = Color.Green;
                else
                    btnSetMultiClientMode.ForeColor = Color.Red;
            }
            catch (Exception ex)
            {
                AppLog.Error("frmManageDatabases", "SetMultiClientLabel", ex.ToString(), "");
                MessageBox.Show("Error in set multi client flag.", ApplicationVariables.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Designer container for components that need disposing; Dispose releases it only when one
        /// was created.
        /// </summary>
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

        /// <summary>
        /// Builds the fixed layout: script path box and Browse at the top, the create panel on the
        /// left, the existing-database panel on the right, and action buttons along the bottom. Add
        /// and Create start disabled, so a script must be browsed for and a row added before
        /// creation can start.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCreateDatabases = new System.Windows.Forms.Button();
            this.pnlCreateDatabases = new System.Windows.Forms.Panel();
            this.btnAddNewDatabase = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.btnGoToManageLicenses = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.pnlViewDatabases = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.btnSetMultiClientMode = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnCreateDatabases
            // 
            this.btnCreateDatabases.Enabled = false;
            this.btnCreateDatabases.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.btnCreateDatabases.Location = new System.Drawing.Point(319, 649);
            this.btnCreateDatabases.Name = "btnCreateDatabases";
            this.btnCreateDatabases.Size = new System.Drawing.Size(250, 42);
            this.btnCreateDatabases.TabIndex = 1;
            this.btnCreateDatabases.Text = "Create Database(s)";
            this.btnCreateDatabases.UseVisualStyleBackColor = true;
            this.btnCreateDatabases.Click += new System.EventHandler(this.btnCreateDatabases_Click);
            // 
            // pnlCreateDatabases
            // 
            this.pnlCreateDatabases.AutoScroll = true;
            this.pnlCreateDatabases.Location = new System.Drawing.Point(57, 130);
            this.pnlCreateDatabases.Name = "pnlCreateDatabases";
            this.pnlCreateDatabases.Size = new System.Drawing.Size(425, 486);
            this.pnlCreateDatabases.TabIndex = 2;
            this.pnlCreateDatabases.Tag = "";
            // 
            // btnAddNewDatabase
            // 
            this.btnAddNewDatabase.Enabled = false;
            this.btnAddNewDatabase.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.btnAddNewDatabase.Location = new System.Drawing.Point(57, 649);
            this.btnAddNewDatabase.Name = "btnAddNewDatabase";
            this.btnAddNewDatabase.Size = new System.Drawing.Size(250, 42);
            this.btnAddNewDatabase.TabIndex = 0;
            this.btnAddNewDatabase.Text = "Add New Database";
            this.btnAddNewDatabase.UseVisualStyleBackColor = true;
            this.btnAddNewDatabase.Click += new System.EventHandler(this.btnAddNewDatabase_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic | System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, 0);
            this.label1.ForeColor = System.Drawing.Color.FromArgb(26, 157, 210);
            this.label1.Location = new System.Drawing.Point(43, 34);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(653, 25);
            this.label1.TabIndex = 4;
            this.label1.Text = "Upload the database script file and then add database(s) to create.";
            // 
            // btnClose
            // 
            this.btnClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.btnClose.Location = new System.Drawing.Point(581, 649);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(118, 42);
            this.btnClose.TabIndex = 3;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // btnGoToManageLicenses
            // 
            this.btnGoToManageLicenses.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.btnGoToManageLicenses.Location = new System.Drawing.Point(713, 17);
            this.btnGoToManageLicenses.Name = "btnGoToManageLicenses";
            this.btnGoToManageLicenses.Size = new System.Drawing.Size(250, 42);
            this.btnGoToManageLicenses.TabIndex = 6;
            this.btnGoToManageLicenses.Text = "Go to manage license(s)";
            this.btnGoToManageLicenses.UseVisualStyleBackColor = true;
            this.btnGoToManageLicenses.Click += new System.EventHandler(this.btnGoToManageLicenses_Click);
            // 
            // textBox1
            // 
            this.textBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.textBox1.Location = new System.Drawing.Point(47, 89);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(633, 24);
            this.textBox1.TabIndex = 7;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.btnBrowse.Location = new System.Drawing.Point(713, 81);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(150, 32);
            this.btnBrowse.TabIndex = 8;
            this.btnBrowse.Text = "browse";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // pnlViewDatabases
            // 
            this.pnlViewDatabases.AutoScroll = true;
            this.pnlViewDatabases.Location = new System.Drawing.Point(499, 157);
            this.pnlViewDatabases.Name = "pnlViewDatabases";
            this.pnlViewDatabases.Size = new System.Drawing.Size(443, 459);
            this.pnlViewDatabases.TabIndex = 9;
            this.pnlViewDatabases.Tag = "";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic | System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, 0);
            this.label2.ForeColor = System.Drawing.Color.FromArgb(26, 157, 210);
            this.label2.Location = new System.Drawing.Point(523, 126);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(396, 25);
            this.label2.TabIndex = 10;
            this.label2.Text = "Database(s) already created in machine";
            // 
            // btnSetMultiClientMode
            // 
            this.btnSetMultiClientMode.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.btnSetMultiClientMode.Location = new System.Drawing.Point(711, 649);
            this.btnSetMultiClientMode.Name = "btnSetMultiClientMode";
            this.btnSetMultiClientMode.Size = new System.Drawing.Size(229, 42);
            this.btnSetMultiClientMode.TabIndex = 11;
            this.btnSetMultiClientMode.Text = "Multi Client Mode";
            this.btnSetMultiClientMode.UseVisualStyleBackColor = true;
            this.btnSetMultiClientMode.Click += new System.EventHandler(this.btnSetMultiClientMode_Click);
            // 
            // frmManageDatabases
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(984, 705);
            this.ControlBox = false;
            this.Controls.Add(this.btnSetMultiClientMode);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pnlViewDatabases);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.btnGoToManageLicenses);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnAddNewDatabase);
            this.Controls.Add(this.pnlCreateDatabases);
            this.Controls.Add(this.btnCreateDatabases);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmManageDatabases";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Multi Clients - Manage Database(s)";
            this.Load += new System.EventHandler(this.frmManageDatabases_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Designer-created controls; pnlCreateDatabases and pnlViewDatabases are the containers
        /// that the code above fills with rows at run time.
        /// </summary>
        private System.Windows.Forms.Button btnCreateDatabases;
        private System.Windows.Forms.Panel pnlCreateDatabases;
        private System.Windows.Forms.Button btnAddNewDatabase;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.Button btnGoToManageLicenses;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Panel pnlViewDatabases;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnSetMultiClientMode;
    }
}
