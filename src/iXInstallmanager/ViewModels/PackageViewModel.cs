/*
 * Represents one downloadable setup package. It parses the package's JSON object into texts, a
 * location, size, icon and install arguments, and exposes visibility flags and commands to its
 * PackageItemView. A download goes through a WebFunction into SetupRes\<Location> under the
 * current directory, and its ticks drive the progress bar. When it ends, the temporary file is
 * removed and Install appears if the setup file exists. Local paths are checked with
 * IsInSetupFolder before files are written, started or deleted. Start, end and error are reported
 * through three events that the owning LanguageModel handles.
 */
using iXInstallmanager.HelpClasses;
using iXInstallmanager.Views;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Json;
using System.Windows;
using System.Windows.Input;

namespace iXInstallmanager.ViewModels
{
    public class PackageViewModel : BasePropertyChanged
    {
        /// <summary>
        /// One model per object in the package's Collapsible array, in array order.
        /// </summary>
        private List<PackageCollapsibleModel> _packageCollapsibleItems = null;
        public List<PackageCollapsibleModel> PackageCollapsibleItems
        {
            get
            {
                return _packageCollapsibleItems;
            }
        }

        private PackageItemView _packageItem = null;
        public PackageItemView PackageItem
        {
            get
            {
                return _packageItem;
            }
        }

        private string _buttonDownload = "";
        public string ButtonDownload
        {
            get
            {
                // Once the setup file exists locally and Install is visible, the download button
                // shows the download-again text instead.
                if (_installVisible == Visibility.Visible)
                {
                    return _buttonDownloadAgain;
                }

                return _buttonDownload;
            }
            set
            {
                _buttonDownload = value;
            }
        }

        private string _buttonInstall = "";
        public string ButtonInstall
        {
            get
            {
                return _buttonInstall;
            }
            set
            {
                _buttonInstall = value;
            }
        }

        private string _buttonCancel = "";
        public string ButtonCancel
        {
            get
            {
                return _buttonCancel;
            }
            set
            {
                _buttonCancel = value;
            }
        }

        //-------------------------------------------------
        private string _msgCancel = "";

        private string _buttonDownloadAgain = "";

        private Visibility _installVisible = Visibility.Collapsed;
        public Visibility InstallVisible
        {
            get
            {
                return _installVisible;
            }
            set
            {
                _installVisible = value;
                OnPropertyChanged("InstallVisible");

                // ButtonDownload depends on this value, so its change is raised too and a binding
                // picks up the other label.
                OnPropertyChanged("ButtonDownload");
            }
        }

        private Visibility _downloadVisible = Visibility.Visible;
        public Visibility DownloadVisible
        {
            get
            {
                return _downloadVisible;
            }
            set
            {
                _downloadVisible = value;
                OnPropertyChanged("DownloadVisible");
            }
        }

        private Visibility _downloadPageVisible = Visibility.Visible;
        public Visibility DownloadPageVisible
        {
            get
            {
                return _downloadPageVisible;
            }
            set
            {
                _downloadPageVisible = value;
                // Showing the page always hides the progress bar, so callers need not reset it.
                // Both changes are raised because both values may have moved.
                if (_downloadPageVisible == Visibility.Visible)
                {
                    _downloadProgressVisible = Visibility.Collapsed;
                }
                OnPropertyChanged("DownloadProgressVisible");
                OnPropertyChanged("DownloadPageVisible");
            }
        }

        private Visibility _downloadProgressVisible = Visibility.Collapsed;
        public Visibility DownloadProgressVisible
        {
            get
            {
                return _downloadProgressVisible;
            }
            set
            {
                _downloadProgressVisible = value;
                OnPropertyChanged("DownloadProgressVisible");
                OnPropertyChanged("DownloadPageVisible");
            }
        }

        //-------------------------------------------------
        private string _location = "";
        private string _iconStyle = "";

        /// <summary>
        /// Download address handed to WebFunction as m_url. Its last path segment also serves as
        /// the local file name.
        /// </summary>
        private string _filePath = "";
        /// <summary>
        /// Size in KB taken from the FileSize entry. It stays 0 when the entry is absent or does
        /// not contain "MB".
        /// </summary>
        private int _fileSizeKB = 0;
        public string ToolTipText
        {
            get
            {
                // Integer division shows whole MB: a FileSize of 12.5 MB is stored as 12800 KB and
                // shown as 12 MB.
                return Path.GetFileName(_filePath) + string.Format(" ({0} MB)", _fileSizeKB / 1024);
            }
        }

        /// <summary>
        /// Maps IconStyle, compared without case, to a pack URI inside this assembly. An empty or
        /// unknown style falls back to Setup.ico.
        /// </summary>
        public string PackageIcon
        {
            get
            {
                if (string.Compare(_iconStyle, "SQL", true)==0)
                {
                    return "/iXInstallmanager;component/icons/ThirdPartySetup.ico";
                }

                if (string.Compare(_iconStyle, "DATA", true) == 0)
                {
                    return "/iXInstallmanager;component/icons/DATA.ico";
                }

                if (string.Compare(_iconStyle, "CAD-AC", true) == 0)
                {
                    return "/iXInstallmanager;component/icons/CAD_AC.ico";
                }

                if (string.Compare(_iconStyle, "CAD-DE", true) == 0)
                {
                    return "/iXInstallmanager;component/icons/CAD_DE.ico";
                }

                if (string.Compare(_iconStyle, "CAD-EN", true) == 0)
                {
                    return "/iXInstallmanager;component/icons/CAD_EN.ico";
                }

                if (string.Compare(_iconStyle, "IC", true) == 0)
                {
                    return "/iXInstallmanager;component/icons/Integration.ico";
                }

                return "/iXInstallmanager;component/icons/Setup.ico";
            }
        }

        //-------------------------------------------------
        private ICommand _downloadCommand = null;
        public ICommand DownloadCommand
        {
            get
            {
                // Created on first access and reused afterwards; the command parameter is ignored.
                // The other two commands follow the same pattern.
                if (_downloadCommand == null)
                {
                    _downloadCommand = new RelayCommand(param => FileDownload());
                }
                return _downloadCommand;
            }
        }

        private bool _offlineMode = false;
        public bool OfflineMode
        {
            get
            {
                return _offlineMode;
            }
            set
            {
                _offlineMode = value;
                // Only true changes the view, by hiding the download button. Setting false leaves
                // DownloadVisible as it was.
                if (_offlineMode)
                {
                    DownloadVisible = Visibility.Collapsed;
                }
            }
        }

        private void FileDownload()
        {
            string local_folder = Environment.CurrentDirectory + "\\SetupRes";
            if (!Directory.Exists(local_folder))
            {
                Directory.CreateDirectory(local_folder);
            }

            // Location comes from the JSON, so the combined path is checked against SetupRes
            // before the subfolder is created or a download starts. A path resolving outside it,
            // for example a Location of "..\Tools", ends the method with no message and no event.
            local_folder = local_folder + "\\" + _location;
            string local_uri = local_folder + "\\" + Path.GetFileName(_filePath);
            if (!IsInSetupFolder(local_uri))
            {
                return;
            }

            if (!Directory.Exists(local_folder))
            {
                Directory.CreateDirectory(local_folder);
            }

            // A new WebFunction is made for each download and kept in _webFunc so CancelCommand
            // can reach it.
            _webFunc = new WebFunction();
            _webFunc.m_url = _filePath;
            _webFunc.OnDownloadTick += WebFunc_OnDownloadTick;
            _webFunc.OnDownloadEnd += _webFunc_OnDownloadEnd;
            _webFunc.OnConnectError += _webFunc_OnConnectError;
            _webFunc.PostUpdateStream(local_uri);

            // The bar counts in KB, matching the tick handler, which divides received bytes by
            // 1024.
            _packageItem.DownloadProgressBar.Minimum = 0;
            _packageItem.DownloadProgressBar.Maximum = _fileSizeKB;

            // The view switches to progress first, then OnDownloadStart lets the language models
            // hide every other package's page.
            DownloadPageVisible = Visibility.Collapsed;
            DownloadProgressVisible = Visibility.Visible;

            if (OnDownloadStart != null)
            {
                OnDownloadStart(this, EventArgs.Empty);
            }
        }

        public event EventHandler OnDownloadStart;
        public event EventHandler OnDownloadEnd;
        public event EventHandler OnDownloadError;

        private void _webFunc_OnConnectError(object sender, EventArgs e)
        {
            // Only reports the error and leaves the visibility flags untouched. The owner responds
            // by switching to the error screen.
            if (OnDownloadError != null)
            {
                OnDownloadError(this, EventArgs.Empty);
            }
        }

        private void _webFunc_OnDownloadEnd(object sender, EventArgs e)
        {
            DownloadPageVisible = Visibility.Visible;
            CheckInstallButtonVisibilityState();
            DeleteTempFile();
            if (OnDownloadEnd != null)
            {
                OnDownloadEnd(this, EventArgs.Empty);
            }
        }

        private void WebFunc_OnDownloadTick(object sender, EventArgs e)
        {
            // The sender carries the bytes received so far as a boxed long.
            long currentValue = (long) sender;
            // The update is queued on the view's dispatcher because WPF controls may only be
            // changed on the thread that owns them.
            _packageItem.Dispatcher.BeginInvoke(new Action(() =>
            {
                _packageItem.DownloadProgressBar.Value = currentValue / 1024;
                // Without a size in MB the percent is unknown and is not shown.
                if (_fileSizeKB > 0)
                {
                    // Uses integer arithmetic: 5,242,880 bytes is 5120 KB, and for a 10240 KB file
                    // (5120 * 100) / 10240 gives 50.
                    var progress = (currentValue / 1024 * 100) / _fileSizeKB;
                    _packageItem.DownloadProgressBarText.Text = string.Format("{0} %", progress);
                }
            }));
        }

        //-------------------------------------------------
        private ICommand _installCommand = null;
        public ICommand InstallCommand
        {
            get
            {
                if (_installCommand == null)
                {
                    _installCommand = new RelayCommand(param => InstallCommandMethode());
                }
                return _installCommand;
            }
        }

        private void InstallCommandMethode()
        {
            // Starts the downloaded setup, passing InstallParam as arguments when it is not empty.
            // Nothing happens if the file is missing or resolves outside SetupRes, and an
            // exception from starting it is shown in an error box.
            string local_file = Environment.CurrentDirectory + "\\SetupRes" + "\\" + _location + "\\" + Path.GetFileName(_filePath);

            try
            {
                if (IsInSetupFolder(local_file) && File.Exists(local_file))
                {
                    if (!string.IsNullOrEmpty(_installParam))
                    {
                        Process.Start(local_file, _installParam);
                    }
                    else
                    {
                        Process.Start(local_file);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        //-------------------------------------------------
        private ICommand _cancelCommand = null;
        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand(param => CancelCommandMethode());
                }
                return _cancelCommand;
            }
        }

        private void CancelCommandMethode()
        {
            // Asks with the localized cancel message and, on Yes, sets DownloadThreadEnd on the
            // current WebFunction. Before any download _webFunc is null and nothing happens. No
            // visibility changes are made here.
            if(MessageBox.Show(_msgCancel, "",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if(_webFunc != null)
                {
                    _webFunc.DownloadThreadEnd = true;
                }
            }
        }

        //-------------------------------------------------
        private string _installParam = "";
        private WebFunction _webFunc = null;
        //-------------------------------------------------
        public PackageViewModel(JsonObject elem, string btDownload, string btnDownloadAgain, string btInstall, string btCancel, string msgCancel)
        {
            // The view is created before parsing because ParsePackage writes into its text blocks.
            _packageItem = new PackageItemView();
            _packageItem.DataContext = this;

            _packageCollapsibleItems = new List<PackageCollapsibleModel>();

            _buttonDownload = btDownload;
            _buttonInstall = btInstall;
            _buttonCancel = btCancel;
            _msgCancel = msgCancel;
            _buttonDownloadAgain = btnDownloadAgain;

            ParsePackage(elem);

            // Runs last because it needs Location and FilePath. A package whose file is already in
            // SetupRes starts with Install visible.
            CheckInstallButtonVisibilityState();
        }

        public void CheckInstallButtonVisibilityState()
        {
            // Public so the language models can recheck after any download ends. The path is built
            // the same way as in FileDownload and InstallCommandMethode, so all three must stay in
            // step.
            string local_file = Environment.CurrentDirectory + "\\SetupRes" + "\\" + _location + "\\" + Path.GetFileName(_filePath);

            if (IsInSetupFolder(local_file) && File.Exists(local_file))
            {
                InstallVisible = Visibility.Visible;
            }
            else
            {
                InstallVisible = Visibility.Collapsed;
            }
        }

        private void DeleteTempFile()
        {
            try
            {
                string local_file = Environment.CurrentDirectory + "\\SetupRes" + "\\" + _location + "\\" + Path.GetFileName(_filePath) + "_tmp";
                if (IsInSetupFolder(local_file))
                {
                    File.Delete(local_file);
                }
            }
            catch
            {
            }
        }

        private static bool IsInSetupFolder(string path)
        {
            try
            {
                // Resolves both paths with Path.GetFullPath, which removes ".." segments, then
                // compares the prefix without case. The trailing backslash stops a sibling such as
                // SetupResOld from matching. Example: with base C:\App\SetupRes\, the path
                // C:\App\SetupRes\..\x.exe becomes C:\App\x.exe and is rejected.
                string baseFolder = Path.GetFullPath(Environment.CurrentDirectory + "\\SetupRes").TrimEnd('\\') + "\\";
                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // Paths that GetFullPath cannot handle are treated as outside the folder.
                return false;
            }
        }

        private void ParsePackage(JsonObject json)
        {
            // Keys are compared without regard to case. Unknown keys are ignored, and a repeated
            // key overwrites the earlier value.
            foreach (JsonElement data in json)
            {

                if (string.Compare(data.Key, "Title", true) == 0)
                {
                    _packageItem.Title.Inlines.Clear();
                    FormatTextBlockText.GenerateFormatedText(_packageItem.Title, data.Value.ToString());
                }
                if (string.Compare(data.Key, "Description", true) == 0)
                {
                    _packageItem.Description.Inlines.Clear();
                    FormatTextBlockText.GenerateFormatedText(_packageItem.Description, data.Value.ToString());
                }
                if (string.Compare(data.Key, "Location", true) == 0)
                {
                    _location = data.Value.ToString();
                }
                if (string.Compare(data.Key, "IconStyle", true) == 0)
                {
                    _iconStyle = data.Value.ToString();
                }
                if (string.Compare(data.Key, "FilePath", true) == 0)
                {
                    _filePath = data.Value.ToString();
                }

                if (string.Compare(data.Key, "FileSize", true) == 0)
                {
                    // Only values containing "MB" are read: "12.5 MB" becomes 12.5 * 1024 = 12800
                    // KB. The invariant culture means the decimal point is always "." regardless
                    // of system settings. A number that fails to parse throws out of the
                    // constructor.
                    if (data.Value.ToString().IndexOf("MB") > -1)
                    {
                        string sizeKB = data.Value.ToString().Replace("MB", "").Trim();
                        _fileSizeKB = (int)(double.Parse(sizeKB, NumberStyles.Float, CultureInfo.InvariantCulture) * 1024);
                    }
                }

                if (string.Compare(data.Key, "Collapsible", true) == 0)
                {
                    // Collapsible must be an array; any other value is ignored.
                    if (data.Value is JsonArray)
                    {
                        ParseCollapsible(data.Value as JsonArray);
                    }
                }

                if (string.Compare(data.Key, "InstallParam", true) == 0)
                {
                    _installParam = data.Value.ToString();
                }
            }
        }

        private void ParseCollapsible(JsonArray elem)
        {
            PackageCollapsibleModel collapsible = null;
            foreach (object obj in elem)
            {
                // Entries that are not objects are skipped, so the list keeps array order of the
                // objects only.
                if (obj is JsonObject)
                {
                    collapsible = new PackageCollapsibleModel(obj as JsonObject);
                    _packageCollapsibleItems.Add(collapsible);
                }
            }
        }
    }
}
