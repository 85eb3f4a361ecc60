/*
 * Copies parameter values and UserLibrary entries from a backup XML file into the user's
 * configuration file under the roaming application data folder. Load_Click passes the chosen file
 * to LoadOldConfigParams, which stores each parameter in a Po property and the library entries in
 * _LibList. Assign_Click then calls SetConfigParams, which writes those stored values into the
 * matching PropGroup elements of the user configuration and saves it. The stored values are
 * instance state, so a load must come before an apply. View_Click opens the result in Notepad, and
 * the constructor binds the custom window-chrome commands.
 */
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using XSMPsettupdater.Helpers;

namespace XSMPsettupdater
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the UserLibrary elements from the last backup that had any. A later load without
        /// entries leaves this list unchanged, so SetConfigParams appends it only while LibExists
        /// is true.
        /// </summary>
        private List<XElement> _LibList = new List<XElement>();

        /// <summary>
        /// Binds the standard window-chrome commands to this window. Maximize and restore share one
        /// can-execute check, so both are disabled together when the resize mode forbids resizing.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, OnCloseWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, OnMaximizeWindow, OnCanResizeWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, OnMinimizeWindow, OnCanMinimizeWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, OnRestoreWindow, OnCanResizeWindow));
        }

        #region Common

        /// <summary>
        /// Allows maximize and restore only in the two resizable modes. CanMinimize gives false
        /// here but still passes the minimize check below.
        /// </summary>
        private void OnCanResizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip;
        }

        /// <summary>
        /// Minimize is refused only for NoResize, so CanMinimize allows minimizing while maximize
        /// stays disabled.
        /// </summary>
        private void OnCanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ResizeMode != ResizeMode.NoResize;
        }

        private void OnCloseWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void OnMaximizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        private void OnMinimizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void OnRestoreWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }

        // These properties hold the parameter settings read from older configuration file (if one exists).
        private string Po10001 { get; set; }
        private string Po10002 { get; set; }
        private string Po10003 { get; set; }
        private string Po10004 { get; set; }
        private string Po10005 { get; set; }
        private string Po10006 { get; set; }
        private string Po20001 { get; set; }
        private string Po20002 { get; set; }
        private string Po20003 { get; set; }
        private string Po20004 { get; set; }
        private string Po20005 { get; set; }
        private string Po30001 { get; set; }
        private string Po30002 { get; set; }
        private string Po30003 { get; set; }
        private string Po30004 { get; set; }
        private string Po30005 { get; set; }
        private string Po30006 { get; set; }
        private string Po30007 { get; set; }
        private string Po30008 { get; set; }
        private string Po30009 { get; set; }
        private string Po30010 { get; set; }
        private string Po40001 { get; set; }
        private string Po40002 { get; set; }
        private string Po40003 { get; set; }
        private string Po40004 { get; set; }
        private string Po40005 { get; set; }
        private string Po40006 { get; set; }
        /// <summary>
        /// True when the last loaded backup had at least one UserLibrary element in its usrLib
        /// group. It gates the append step in SetConfigParams.
        /// </summary>
        private bool LibExists { get; set; }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Lets the user pick one XML backup, starting at the desktop, and reads its parameters.
        /// Any exception from reading or parsing is shown in full in a message box.
        /// </summary>
        private void Load_Click(object sender, RoutedEventArgs e)
        {
            if (LoadBtn == null) return;
            var openFileDialog = new OpenFileDialog
            {
                Filter = "XML file (*.xml)|*.xml",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                Multiselect = false
            };

            // ShowDialog returns a nullable bool. Only an explicit true continues, so cancelling
            // or closing the dialog leaves the stored values from an earlier load in place.
            if (openFileDialog.ShowDialog() != true) return;
            try
            {
                var fileName = openFileDialog.FileName;
                LoadOldConfigParams(fileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Error");
            }
        }

        /// <summary>
        /// Reports the outcome in ParamInfo. PutBtn is disabled only on success, so a run that
        /// found no file can be retried, and a new load enables the button again.
        /// </summary>
        private void Assign_Click(object sender, RoutedEventArgs e)
        {
            if (PutBtn == null) return;
            if (!SetConfigParams())
            {
                ParamInfo.Text = "User configuration file not found.";
                return;
            }
            ParamInfo.Text = "Done.";
            PutBtn.IsEnabled = false;
        }

        /// <summary>
        /// Opens the current user configuration in Notepad so the written values can be checked. If
        /// the file is missing, the click does nothing and shows no message.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (ViewBtn == null) return;
            // Builds the same path as SetConfigParams: two fixed folder levels under the roaming
            // application data folder, then the file name.
            var configPath = Path.Combine(
                Path.Combine(
                    Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        "Evnerix Studio"),
                    "XSMPmax"), "XsmpMaxUserConfig.xml");
            if (!File.Exists(configPath)) return;
            Process.Start("notepad.exe", configPath);
        }

        /// <summary>
        /// Removes every command binding as the window closes, detaching the handlers added in the
        /// constructor.
        /// </summary>
        private void MainUi_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            while (CommandBindings.Count > 0) CommandBindings.RemoveAt(0);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Copies each non-null stored value into the element of the same parameter name inside the
        /// PropGroup whose id matches (general, preLib, usrLib, mtlLab), appends library entries
        /// and saves the whole document. Returns false only when the file does not exist. Groups or
        /// parameter elements missing from the target are skipped, not created.
        /// </summary>
        private bool SetConfigParams()
        {
            var configDir = Path.Combine(
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Evnerix Studio"),
                "XSMPmax");
            var configPath = Path.Combine(configDir, "XsmpMaxUserConfig.xml");
            // Without an existing user configuration nothing is written and Assign_Click reports it.
            if (!File.Exists(configPath))
                return false;
            var rootUserConfigDoc = LoadConfigFile(configPath);
            // Descendants searches the whole tree, so a PropGroup is found at any depth.
            // FirstOrDefault takes the first one with that id if several share it.
            var generalProps = rootUserConfigDoc?.Descendants("PropGroup")
                .FirstOrDefault(p => p.Attribute("id")?.Value == "general");
            if (generalProps != null)
            {
                // A null Po (group or element absent in the backup) leaves the current value.
                if (Po10001 != null) generalProps.Element("Param10001")?.SetValue(Po10001);
                if (Po10002 != null) generalProps.Element("Param10002")?.SetValue(Po10002);
                if (Po10003 != null) generalProps.Element("Param10003")?.SetValue(Po10003);
                if (Po10004 != null) generalProps.Element("Param10004")?.SetValue(Po10004);
                if (Po10005 != null) generalProps.Element("Param10005")?.SetValue(Po10005);
                if (Po10006 != null) generalProps.Element("Param10006")?.SetValue(Po10006);
            }

            var preLibProps = rootUserConfigDoc?.Descendants("PropGroup")
                .FirstOrDefault(p => p.Attribute("id")?.Value == "preLib");
            if (preLibProps != null)
            {
                // Example: a backup with Param20002 set to 5 and no Param20003 sets the target's
                // Param20002 to 5, but only if the target already has that element, and leaves
                // Param20003 untouched.
                if (Po20001 != null) preLibProps.Element("Param20001")?.SetValue(Po20001);
                if (Po20002 != null) preLibProps.Element("Param20002")?.SetValue(Po20002);
                if (Po20003 != null) preLibProps.Element("Param20003")?.SetValue(Po20003);
                if (Po20004 != null) preLibProps.Element("Param20004")?.SetValue(Po20004);
                if (Po20005 != null) preLibProps.Element("Param20005")?.SetValue(Po20005);
            }

            var usrLibProps = rootUserConfigDoc?.Descendants("PropGroup")
                .FirstOrDefault(p => p.Attribute("id")?.Value == "usrLib");

            if (usrLibProps != null)
            {
                if (Po30001 != null) usrLibProps.Element("Param30001")?.SetValue(Po30001);
                if (Po30002 != null) usrLibProps.Element("Param30002")?.SetValue(Po30002);
                if (Po30003 != null) usrLibProps.Element("Param30003")?.SetValue(Po30003);
                if (Po30004 != null) usrLibProps.Element("Param30004")?.SetValue(Po30004);
                if (Po30005 != null) usrLibProps.Element("Param30005")?.SetValue(Po30005);
                if (Po30006 != null) usrLibProps.Element("Param30006")?.SetValue(Po30006);
                if (Po30007 != null) usrLibProps.Element("Param30007")?.SetValue(Po30007);
                if (Po30008 != null) usrLibProps.Element("Param30008")?.SetValue(Po30008);
                if (Po30009 != null) usrLibProps.Element("Param30009")?.SetValue(Po30009);
                if (Po30010 != null) usrLibProps.Element("Param30010")?.SetValue(Po30010);

                // Entries are appended, not replaced; an entry equal to one the file already
                // holds is skipped, so applying again leaves no duplicate UserLibrary elements.
                if (LibExists && _LibList != null && _LibList.Count != 0)
                {
                    foreach (var _entry in _LibList)
                    {
                        // XNode.DeepEquals compares name, attributes and content, so an entry that
                        // differs only in one attribute value counts as new and is added beside
                        // the old one. The check runs against the group as it grows, so two equal
                        // entries within the backup are added once.
                        if (usrLibProps.Elements("UserLibrary").Any(l => XNode.DeepEquals(l, _entry))) continue;
                        // Adds a separate copy rather than the element still held in the backup
                        // document's tree.
                        var xentry = _entry.CloneElement();
                        usrLibProps.Add(xentry);
                    }
                }
            }

            var matDefProps = rootUserConfigDoc?.Descendants("PropGroup")
                .FirstOrDefault(p => p.Attribute("id")?.Value == "mtlLab");

            if (matDefProps != null)
            {
                if (Po40001 != null) matDefProps.Element("Param40001")?.SetValue(Po40001);
                if (Po40002 != null) matDefProps.Element("Param40002")?.SetValue(Po40002);
                if (Po40003 != null) matDefProps.Element("Param40003")?.SetValue(Po40003);
                if (Po40004 != null) matDefProps.Element("Param40004")?.SetValue(Po40004);
                if (Po40005 != null) matDefProps.Element("Param40005")?.SetValue(Po40005);
                if (Po40006 != null) matDefProps.Element("Param40006")?.SetValue(Po40006);
            }

            // Saves even when no group matched, rewriting the file from the parsed document.
            SaveConfigFile(rootUserConfigDoc, configPath);
            return true;
        }

        /// <summary>
        /// Saves the config file to specified path.
        /// </summary>
        private static void SaveConfigFile(XDocument doc, string filePath)
        {
            // A null path skips the save without notice. doc must not be null, since Save is
            // called on it directly.
            if (filePath != null)
                doc.Save(filePath);
        }

        /// <summary>
        /// Loads the user's configuration file from defined path.
        /// </summary>
        private static XDocument LoadConfigFile(string filePath)
        {
            // Starting from an empty document means a null or missing path gives a document with
            // no root instead of null. Parse errors from XDocument.Load still reach the caller,
            // where Load_Click catches them.
            var xdoc = new XDocument();
            if (filePath != null && File.Exists(filePath))
                xdoc = XDocument.Load(filePath);
            return xdoc;
        }

        /// <summary>
        /// Reads the parameter list from backup configuration file.
        /// </summary>
        private void LoadOldConfigParams(string dlgPath)
        {
            // Overwrites every Po property on each load, so values from an earlier backup do not
            // survive. A parameter absent here becomes null, which SetConfigParams treats as
            // keeping the target's value.
            var rootUserConfigDoc = LoadConfigFile(dlgPath);

            // LoadConfigFile never returns null, so this always reports success; a missing file
            // yields an empty document and every Po value becomes null.
            BackFileInfo.Text = rootUserConfigDoc != null
                ? $"File loaded successfully: {Path.GetFileName(dlgPath)}"
                : "Error!";
            // The chained assignment enables both ViewBtn and PutBtn, so a fresh load makes the
            // Put button usable again after an earlier apply disabled it.
            if (rootUserConfigDoc != null) ViewBtn.IsEnabled = PutBtn.IsEnabled = true;
            var generalProps = rootUserConfigDoc?.Descendants("PropGroup")
                .FirstOrDefault(p => p.Attribute("id")?.Value == "general");
            // Value joins all descendant text. An empty element therefore gives an empty string,
            // which SetConfigParams does write, while an absent element gives null, which it
            // skips.
            Po10001 = generalProps?.Element("Param10001")?.Value;
            Po10002 = generalProps?.Element("Param10002")?.Value;
            Po10003 = generalProps?.Element("Param10003")?.Value;
            Po10004 = generalProps?.Element("Param10004")?.Value;
            Po10005 = generalProps?.Element("Param10005")?.Value;
            Po10006 = generalProps?.Element("Param10006")?.Value;

            var preLibProps = rootUserConfigDoc?.Descendants("PropGroup")
                .FirstOrDefault(p => p.Attribute("id")?.Value == "preLib");
            Po20001 = preLibProps?.Element("Param20001")?.Value;
            Po20002 = preLibProps?.Element("Param20002")?.Value;
            Po20003 = preLibProps?.Element("Param20003")?.Value;
            Po20004 = preLibProps?.Element("Param20004")?.Value;
            Po20005 = preLibProps?.Element("Param20005")?.Value;

            var usrLibProps = rootUserConfigDoc?.Descendants("PropGroup")
                .FirstOrDefault(p => p.Attribute("id")?.Value == "usrLib");
            Po30001 = usrLibProps?.Element("Param30001")?.Value;
            Po30002 = usrLibProps?.Element("Param30002")?.Value;
            Po30003 = usrLibProps?.Element("Param30003")?.Value;
            Po30004 = usrLibProps?.Element("Param30004")?.Value;
            Po30005 = usrLibProps?.Element("Param30005")?.Value;
            Po30006 = usrLibProps?.Element("Param30006")?.Value;
            Po30007 = usrLibProps?.Element("Param30007")?.Value;
            Po30008 = usrLibProps?.Element("Param30008")?.Value;
            Po30009 = usrLibProps?.Element("Param30009")?.Value;
            Po30010 = usrLibProps?.Element("Param30010")?.Value;
            LibExists = false;
            if (usrLibProps != null)
            {
                // LibExists is cleared on each load, so a backup without a usrLib group appends
                // no list left from an earlier backup.
                LibExists = usrLibProps.Elements("UserLibrary").Any();
                if (LibExists)
                {
                    // The list is new, but its elements still belong to the loaded backup
                    // document, which is why SetConfigParams adds copies of them.
                    _LibList = usrLibProps.Elements().Where(c => c.Name == "UserLibrary").ToList();
                }
            }

            // Same pattern for the last group; its id mtlLab is the one SetConfigParams looks up
            // for these six values.
            var matDefProps = rootUserConfigDoc?.Descendants("PropGroup")
                .FirstOrDefault(p => p.Attribute("id")?.Value == "mtlLab");
            Po40001 = matDefProps?.Element("Param40001")?.Value;
            Po40002 = matDefProps?.Element("Param40002")?.Value;
            Po40003 = matDefProps?.Element("Param40003")?.Value;
            Po40004 = matDefProps?.Element("Param40004")?.Value;
            Po40005 = matDefProps?.Element("Param40005")?.Value;
            Po40006 = matDefProps?.Element("Param40006")?.Value;
        }

        #endregion
    }
}
