/*
 * Top-level view model. It loads the package list JSON from SetupRes\iXInstallmanager.json when
 * that file exists, which turns on offline mode, and downloads it otherwise. It builds one
 * LanguageModel per language plus fixed DE and EN error models, and exposes the selected model's
 * views to its main and header views. SelectedLanguage picks from the normal or the error
 * dictionary depending on _isError. Download events from any language are spread to every language
 * model and tracked in _downloadInProgress, which IsClosing checks before the window closes.
 */
using iXInstallmanager.HelpClasses;
using iXInstallmanager.Views;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Json;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace iXInstallmanager.ViewModels
{
    public class iXInstallManagerViewModel : BasePropertyChanged
    {
        /// <summary>
        /// Compared as text with the JSON's version line; a larger JSON version triggers
        /// MsgVersion.
        /// </summary>
        private const string CURRENT_VERSION = "1.0";

        private UserControl _view = null;
        private HeaderView _header = null;
        private Dictionary<string, LanguageModel> _languageModels = new Dictionary<string, LanguageModel>();
        private Dictionary<string, LanguageModel> _languageErrorModels = new Dictionary<string, LanguageModel>();
        private LanguageModel _currentLanguageModel = null;
        private bool _downloadInProgress = false;

        private List<string> _languageList = null;
        //-------------------------------------------------

        private bool _isError = false;
        private bool _isOfflineMode = false;
        //-------------------------------------------------

        public UserControl SnapIn
        {
            get
            {
                return _view;
            }
        }

        public HeaderView Header
        {
            get
            {
                return _header;
            }
        }

        public string DialogTitle
        {
            get
            {
                return _currentLanguageModel?.DialogTitle;
            }
        }

        public PackagesView Package
        {
            get
            {
                return _currentLanguageModel?.Package;
            }
        }

        public FooterView Footer
        {
            get
            {
                return _currentLanguageModel?.Footer;
            }
        }

        public List<string> LanguageList
        {
            get
            {
                return _languageList;
            }
        }

        private string _selectedLanguage = null;
        public string SelectedLanguage
        {
            get
            {
                return _selectedLanguage;
            }
            set
            {
                _selectedLanguage = value;

                // The model is looked up in whichever dictionary matches _isError. An unknown code
                // leaves it null and raises no change, so bindings keep showing the previous
                // views.
                _currentLanguageModel = null;
                if (!_isError)
                {
                    _languageModels.TryGetValue(_selectedLanguage, out _currentLanguageModel);
                }
                else
                {
                    _languageErrorModels.TryGetValue(_selectedLanguage, out _currentLanguageModel);
                }

                if (_currentLanguageModel != null)
                {
                    OnPropertyChanged("Package");
                    OnPropertyChanged("Footer");
                    OnPropertyChanged("DialogTitle");
                }
            }
        }

        public bool IsClosing()
        {
            // Returns false only when a download is running and the user picks Cancel in the close
            // message.
            bool ret = true;

            if (_downloadInProgress)
            {
                if(MessageBox.Show(_currentLanguageModel.MsgClose,
                    "Info", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Cancel)
                {
                    ret = false;
                }
            }

            return ret;
        }

        private string ParseJsonVersion(string json)
        {
            string ret = "";

            // Expects the JSON's first line to be "//", two characters, "Version", two characters,
            // then the value, e.g. "//  Version: 1.1". The capture runs to the newline, so a
            // carriage return may remain, which the caller trims. With no match the result is
            // empty.
            Regex regex = new Regex(@"^\/\/..Version..(?<content>.*)\n");
            Match match = regex.Match(json);
            if (match.Success)
            {
                ret = match.Groups["content"].ToString();
            }

            return ret;
        }

        public iXInstallManagerViewModel()
        {
            _view = new iXInstallManagerView();
            _view.DataContext = this;

            _header = new HeaderView();
            _header.DataContext = this;

            _languageList = new List<string>();

            string local_file = Environment.CurrentDirectory + "\\SetupRes" + "\\iXInstallmanager.json";
            string json = "";
            // When the download returns nothing, json stays empty and is handled as an error
            // below.
            if (!File.Exists(local_file))
            {
                WebFunction web_func = new WebFunction();
                string url = "https://download.example/updates/iX2021/Setup/iXInstallmanager.json";
                json = web_func.DownloadFromURL(url);
            }
            else
            {
                json = File.ReadAllText(local_file);
                _isOfflineMode = true;
            }

            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    ParseJson(json);
                }
                catch
                {
                    // A text that holds no package list, such as a server's error page, shows the
                    // error screens as an empty download does.
                    _languageList.Clear();
                    json = "";
                }
            }

            // With no usable list, only the DE and EN error models can be selected.
            if (string.IsNullOrEmpty(json))
            {
                _isError = true;
                _languageList.Add("DE");
                _languageList.Add("EN");
            }

            // Error models are built in every case because a later download error switches to
            // them.
            LanguageModel langModel = new LanguageModel("DE");
            _languageErrorModels.Add("DE", langModel);

            langModel = new LanguageModel("EN");
            _languageErrorModels.Add("EN", langModel);

            // A German system UI selects the first language and any other selects the second, so
            // the JSON must list German first. With a single language nothing is selected and the
            // exposed views stay null.
            if (_languageList.Count > 1)
            {
                //de
                if (CultureInfo.InstalledUICulture.Name == "de-DE")
                {
                    SelectedLanguage = _languageList[0];
                }
                else
                {
                    SelectedLanguage = _languageList[1];
                }
            }

            if (!string.IsNullOrEmpty(json))
            {
                string json_version = ParseJsonVersion(json);
                json_version = json_version.Trim();
                // The comparison is textual, so "1.1" counts as newer than "1.0". The message also
                // needs a selected language with a non-empty MsgVersion.
                if (!string.IsNullOrEmpty(json_version) && string.Compare(CURRENT_VERSION, json_version) < 0)
                {
                    if (_currentLanguageModel != null && !string.IsNullOrEmpty(_currentLanguageModel.MsgVersion))
                    {
                        MessageBox.Show(_currentLanguageModel.MsgVersion, "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
            }
        }

        private void ParseJson(string json)
        {
            // get root node
            JsonElement item = JsonObject.Parse(json).GetElementByKey("root");

            string language = "";

            foreach (JsonElement data in item.Value as JsonObject)
            {
                language = data.Key;
                _languageList.Add(language);

                LanguageModel langModel = new LanguageModel(data, language);
                langModel.OfflineMode = _isOfflineMode;
                langModel.OnDownloadStart += LangModel_OnDownloadStart;
                langModel.OnDownloadEnd += LangModel_OnDownloadEnd;
                langModel.OnDownloadError += LangModel_OnDownloadError;
                _languageModels.Add(language, langModel);
            }
        }

        private void LangModel_OnDownloadError(object sender, EventArgs e)
        {
            // Sets the error flag and re-selects the same language, so its error model with the
            // no-connection text replaces the package views. _isError is not cleared again
            // afterwards.
            LanguageModel langModel = sender as LanguageModel;
            if(langModel!=null)
            {
                _isError = true;
                SelectedLanguage = langModel.Language;
            }

            _downloadInProgress = false;
        }

        private void LangModel_OnDownloadEnd(object sender, EventArgs e)
        {
            // Every language model restores its packages, because DownloadStart hid the pages in
            // all of them.
            _downloadInProgress = false;

            foreach (KeyValuePair<string, LanguageModel> kv in _languageModels)
            {
                LanguageModel langModel = kv.Value;
                if(langModel != null)
                {
                    langModel.DownloadEnd(sender);
                }
            }
        }

        private void LangModel_OnDownloadStart(object sender, EventArgs e)
        {
            // Marks a download as running for IsClosing and hides every other package's page in
            // all languages.
            _downloadInProgress = true;

            foreach (KeyValuePair<string, LanguageModel> kv in _languageModels)
            {
                LanguageModel langModel = kv.Value;
                if (langModel != null)
                {
                    langModel.DownloadStart(sender);
                }
            }
        }
    }
}
