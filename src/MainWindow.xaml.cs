/*
 * Keeps one open data-file handle and a tree of nodes built from its top record, and binds the
 * view to them through the window itself as DataContext. A file is opened either from the first
 * command-line argument at construction or through the Open command, and both paths put one "Top"
 * node in Root. Selecting a tree item sets Selection, whose change notice refreshes the property
 * grid. Expand and collapse events are passed on to the node, while Save As and Compact act on the
 * current handle.
 */
using System.Collections.ObjectModel;
using BelneLia.Adb.Interfaces;
using BelneLia.Adb;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;

namespace AdbBrowser
{
    /// <summary>
    /// implements the main window
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so every window shares one units table and each new window replaces it.
        /// </summary>
        public static UnitsTable _utable;
        public MainWindow()
        {
            // Root must exist before InitializeComponent binds the tree to it, because the Root
            // setter raises no change notice and a later assignment would not reach the view.
            Root = new ObservableCollection<AdbBrowserNode>();
            InitializeComponent();

            _utable = new UnitsTable();

            // parse the command line for the first param after the executable. at the moment this is assumed to be the file path
            string[] tokens = Environment.GetCommandLineArgs();
            // Index 0 holds the executable path, so only the first real argument is used and any
            // others are ignored.
            if (tokens.Length > 1)
            {
                string path = tokens[1];
                // Strips surrounding quotes, so "\"a b.ads\"" becomes a b.ads.
                string filePath = path.Trim('"');
                iAdbTop = BelneLia.Adb.CsLayer.AdbTop.OpenCreate(filePath, false, true);
                
                if (iAdbTop != null)
                {
                    // If the top record is not this concrete type, the tree stays empty but the
                    // title and FileName are still set.
                    var topRecord = iAdbTop.TopRecord() as BelneLia.Adb.CsLayer.AdbBaseRecord;
                    if (topRecord != null)
                    {
                        Root.Add(new AdbBrowserRecordNode(topRecord, "Top", null));
                        
                    }
                    Title = "Adb Browser " + System.IO.Path.GetFileName(filePath);
                    FileName = filePath;
                }
            }
        }

        /// <summary>
        /// used by XAML
        /// </summary>
        public static RoutedCommand CompactCommand = new RoutedCommand();

        private void OpenExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog
            {
                Title = "Open ADS File",
                DefaultExt = "ads",
                Filter = "Aspen Data Share File|*.ads|Aspen HYSYS Case|*.hsc|Aspen HYSYS Compound File|*.hscz|Aspen Plus File|*.apw|Aspen Plus Compound File|*.apwz|Aspen Backup File|*.bkp",
                FileName = FileName
            };
            if (dlg.ShowDialog() == true)
            {
                // The tree is cleared before opening, so if the open returns null the view is
                // empty while Title and FileName keep the previous file.
                Root.Clear();
                iAdbTop = BelneLia.Adb.CsLayer.AdbTop.OpenCreate(dlg.FileName, false, true);
                if (iAdbTop != null)
                {
                    var topRecord = iAdbTop.TopRecord() as BelneLia.Adb.CsLayer.AdbBaseRecord;
                    if (topRecord != null)
                    {
                        Root.Add(new AdbBrowserRecordNode(topRecord, "Top", null));
                    }
                    Title = "Adb Browser " + dlg.SafeFileName;
                    FileName = dlg.FileName;
                    BelneLia.Adb.AdbConfigOptions.DebugLog.PathToFile = dlg.FileName;
                }
            }
        }

        void SaveAsExecuted(object sender, ExecutedRoutedEventArgs e)            
        {
            SaveFileDialog dlg = new SaveFileDialog
            {
                Title = "Save ADS file as:",
                DefaultExt = "ads",
                Filter = "Aspen Data Share File|*.ads|Hysys File|*.hsc|XML File|*.xml",
                FileName = FileName
            };
            // The dialog is shown even with no file open; in that case nothing is saved.
            if (dlg.ShowDialog() == true && iAdbTop != null)
            {
                // Renaming comes before PurgeCache, so the purge acts on the handle under its new
                // name.
                iAdbTop.Rename(dlg.FileName);
                iAdbTop.PurgeCache();
            }
        }

        public IAdbTop iAdbTop { get; set; }

        public string FileName { get; set; }

        public ObservableCollection<AdbBrowserNode> Root { get; set; }

        public AdbBrowserNode Selection
        {
            get
            {
                return _selection;
            }

            set
            {
                _selection = value;
                // The grid binds to Selection.Properties, so this notice is what makes it show the
                // newly selected node.
                OnPropertyChanged("Selection");
            }
        }
        AdbBrowserNode _selection = null;
        private void OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            // Only selection changes that come from the tree view update Selection.
            if (sender == treeView)
                Selection = treeView.SelectedItem as AdbBrowserNode;
        }

        private void OnTreeViewItemExpanded(object sender, RoutedEventArgs e)
        {
            // The routed event bubbles up from nested items, so OriginalSource gives the item that
            // actually expanded, and its Header is the bound node.
            var item = e.OriginalSource as TreeViewItem;
            if (item != null)
            {
                var node = item.Header as AdbBrowserNode;
                if (node != null)
                    node.OnExpand();
            }
        }
        private void OnTreeViewItemCollapsed(object sender, RoutedEventArgs e)
        {
            // Same lookup as on expand, so the node that actually collapsed gets OnCollapse.
            var item = e.OriginalSource as TreeViewItem;
            if (item != null)
            {
                var node = item.Header as AdbBrowserNode;
                if (node != null)
                    node.OnCollapse();
            }
        }

        /// <summary>
        /// implements interface.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string property)
        {
            // No handler is attached until a binding subscribes, so the event may still be null.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
        private void CompactExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (iAdbTop != null)
            {
                (iAdbTop as BelneLia.Adb.CsLayer.AdbTop).Compact();
            }
        }
    }
}
