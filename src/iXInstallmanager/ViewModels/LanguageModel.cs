/*
 * Holds the texts, views and packages for one language. It is built either from that language's
 * JSON node or, for the error screens, from fixed texts. The JSON constructor reads the Header,
 * Buttons, Messages, Footer and Packages sections in that order. Header and footer texts go
 * straight into its own PackagesView and FooterView, whose DataContext is this model. Each package
 * becomes a PackageViewModel whose download events are caught here: a start hides the other
 * packages' download pages, and an end restores every package. All three events are then passed on
 * to the owner through this model's own events.
 */
using iXInstallmanager.HelpClasses;
using iXInstallmanager.Views;
using System;
using System.Collections.Generic;
using System.Json;
using System.Windows;

namespace iXInstallmanager.ViewModels
{
    public class LanguageModel
    {
        #region JsonElements
        //--------------------------------
        //1. header
        private string _dialogTitle = "iX 2021 Installmanager";

        //2. buttons
        private string _buttonDownload = "";
        /// <summary>
        /// The button texts are read only when packages are created, so they must be filled before
        /// ParsePackages runs. Later changes to these fields do not reach packages that already
        /// exist.
        /// </summary>
        private string _buttonInstall = "";
        private string _buttonCancel = "";
        private string _buttonDownloadAgain = "";

        //3. messages
        public string MsgClose = "";
        /// <summary>
        /// MsgCancel is likewise handed to each package when it is created. MsgClose and MsgVersion
        /// are read by the owning view model when the window closes and after loading.
        /// </summary>
        public string MsgCancel = "";
        public string MsgVersion = "";

        //4. packages
        private List<PackageViewModel> _packageList = null;
        #endregion JsonElements

        /// <summary>
        /// Language code this model was built for. After a download error the owner uses it to
        /// select the error model of the same language.
        /// </summary>
        public string Language = "";

        /// <summary>
        /// Start and end pass the PackageViewModel involved as sender. OnDownloadError passes this
        /// model instead, so the owner can tell which language failed.
        /// </summary>
        public event EventHandler OnDownloadStart;
        public event EventHandler OnDownloadEnd;
        public event EventHandler OnDownloadError;

        public string DialogTitle
        {
            get
            {
                return _dialogTitle;
            }
        }

        public List<PackageViewModel> PackageList
        {
            get
            {
                return _packageList;
            }
        }

        //-------------------------------------------------
        private PackagesView _package = null;
        public PackagesView Package
        {
            get
            {
                return _package;
            }
        }

        private FooterView _footer = null;
        public FooterView Footer
        {
            get
            {
                return _footer;
            }
        }

        //-------------------------------------------------
        private bool _offlineMode = false;
        public bool OfflineMode
        {
            get
            {
                return _offlineMode;
            }
            set
            {
                // The value is pushed to every package already in the list, so it must be set
                // after parsing. A package reacts only to true, by hiding its download button.
                _offlineMode = value;

                foreach (PackageViewModel pvm in _packageList)
                {
                    if (pvm != null)
                    {
                        pvm.OfflineMode = _offlineMode;
                    }
                }
            }
        }

        //----------------------------------------
        public LanguageModel(JsonElement elem, string language)
        {
            Language = language;

            // The views are created before parsing because the Parse methods write directly into
            // their text blocks.
            _footer = new FooterView();
            _footer.DataContext = this;

            _package = new PackagesView();
            _package.DataContext = this;

            _packageList = new List<PackageViewModel>();

            // A null element leaves the model with its default texts and an empty package list.
            if (elem != null)
            {
                // Each section is optional. If elem.Value is not a JsonObject, every lookup yields
                // null and nothing is parsed.
                JsonElement json_elem = (elem.Value as JsonObject)?.GetElementByKey("Header");
                if (json_elem != null)
                {
                    ParseHeader(json_elem);
                }

                json_elem = (elem.Value as JsonObject)?.GetElementByKey("Buttons");
                if (json_elem != null)
                {
                    ParseButtons(json_elem);
                }

                json_elem = (elem.Value as JsonObject)?.GetElementByKey("Messages");
                if (json_elem != null)
                {
                    ParseMessages(json_elem);
                }

                json_elem = (elem.Value as JsonObject)?.GetElementByKey("Footer");
                if (json_elem != null)
                {
                    ParseFooter(json_elem);
                }

                // Packages are parsed last because each PackageViewModel receives the button texts
                // and MsgCancel as they stand at creation. Parsing Buttons or Messages afterwards
                // would leave the packages with empty strings.
                json_elem = (elem.Value as JsonObject)?.GetElementByKey("Packages");
                if (json_elem != null)
                {
                    ParsePackages(json_elem);
                }
            }
        }

        public LanguageModel(string language)
        {
            // Builds a fallback model with fixed texts and no packages, used when no package list
            // is available. Only "DE", compared without case, gets German texts; any other code
            // gets English ones.
            Language = language;

            _footer = new FooterView();
            _footer.DataContext = this;

            _package = new PackagesView();
            _package.DataContext = this;

            _packageList = new List<PackageViewModel>();

            if (string.Compare(language, "DE", StringComparison.OrdinalIgnoreCase) == 0)
            {
                _dialogTitle = "iX 2021";

                // With no packages to list, the package area's title carries the no-connection
                // message.
                _package.Title.Text = "Keine Internetverbindung. Bitte überprüfen Sie Ihre Einstellungen.";

                _footer.Systemrequirements.Text = "Systemanforderungen";
                _footer.Instruction.Text = "Installationsanweisung";
                _footer.Web.Text = "Supportcenter";
                _footer.Contact.Text = "Kontakt";
                _footer.Impressum.Text = "Impressum";
                _footer.Newsletter.Text = "Datenschutz";
            }
            else
            {
                _dialogTitle = "iX 2021 Installmanager";

                _package.Title.Text = "No Internet connection. Please check your settings.";

                _footer.Systemrequirements.Text = "Systemrequirements";
                _footer.Instruction.Text = "Installation instruction";
                _footer.Web.Text = "Supportcenter";
                _footer.Contact.Text = "Contact";
                _footer.Impressum.Text = "Imprint";
                _footer.Newsletter.Text = "Data protection";
            }

        }

        private void ParseHeader(JsonElement elem)
        {
            // Walks every key of the Header object without regard to case. DialogTitle is stored
            // as plain text, while Title and the two descriptions are rebuilt through
            // FormatTextBlockText. Unknown keys are ignored, and a repeated key overwrites the
            // earlier one.
            if (elem != null)
            {
                foreach (JsonElement data in elem.Value as JsonObject)
                {
                    if (string.Compare(data.Key, "DialogTitle", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        _dialogTitle = data.Value.ToString();
                    }

                    if (string.Compare(data.Key, "Title", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // Clearing first keeps earlier inlines from remaining beside the newly
                        // generated text.
                        _package.Title.Inlines.Clear();
                        FormatTextBlockText.GenerateFormatedText(_package.Title, data.Value.ToString());
                    }
                    if (string.Compare(data.Key, "Description1", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        _package.Description1.Inlines.Clear();
                        FormatTextBlockText.GenerateFormatedText(_package.Description1, data.Value.ToString());
                    }
                    if (string.Compare(data.Key, "Description2", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        _package.Description2.Inlines.Clear();
                        FormatTextBlockText.GenerateFormatedText(_package.Description2, data.Value.ToString());
                    }
                }
            }
        }

        private void ParseButtons(JsonElement elem)
        {
            // Copies the four button texts by key, without regard to case. Absent keys keep their
            // empty default, and that empty text is what the packages receive.
            if (elem != null)
            {
                foreach (JsonElement data in elem.Value as JsonObject)
                {
                    if (string.Compare(data.Key, "Download", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        _buttonDownload = data.Value.ToString();
                    }
                    if (string.Compare(data.Key, "DownloadAgain", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        _buttonDownloadAgain = data.Value.ToString();
                    }
                    if (string.Compare(data.Key, "Install", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        _buttonInstall = data.Value.ToString();
                    }
                    if (string.Compare(data.Key, "Cancel", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        _buttonCancel = data.Value.ToString();
                    }
                }
            }
        }

        private void ParseMessages(JsonElement elem)
        {
            // Same key matching as the other sections, filling the three public message fields.
            if (elem != null)
            {
                foreach (JsonElement data in elem.Value as JsonObject)
                {
                    if (string.Compare(data.Key, "MsgClose", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        MsgClose = data.Value.ToString();
                    }
                    if (string.Compare(data.Key, "MsgCancel", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        MsgCancel = data.Value.ToString();
                    }
                    if (string.Compare(data.Key, "MsgVersion", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        MsgVersion = data.Value.ToString();
                    }
                }
            }
        }

        private void ParseFooter(JsonElement elem)
        {
            // Footer is an array of objects rather than a single object. Every object is scanned
            // and entries that are not objects are skipped. When a key appears in a later object,
            // its text replaces the one set from an earlier object.
            foreach (object obj in elem.Value as JsonArray)
            {
                if (obj is JsonObject)
                {
                    foreach (JsonElement data in obj as JsonObject)
                    {
                        if (string.Compare(data.Key, "Instruction", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            _footer.Instruction.Inlines.Clear();
                            FormatTextBlockText.GenerateFormatedText(_footer.Instruction, data.Value.ToString());
                        }
                        if (string.Compare(data.Key, "Systemrequirements", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            _footer.Systemrequirements.Inlines.Clear();
                            FormatTextBlockText.GenerateFormatedText(_footer.Systemrequirements, data.Value.ToString());
                        }
                        if (string.Compare(data.Key, "Web", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            _footer.Web.Inlines.Clear();
                            FormatTextBlockText.GenerateFormatedText(_footer.Web, data.Value.ToString());
                        }
                        if (string.Compare(data.Key, "Contact", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            _footer.Contact.Inlines.Clear();
                            FormatTextBlockText.GenerateFormatedText(_footer.Contact, data.Value.ToString());
                        }
                        if (string.Compare(data.Key, "Impressum", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            _footer.Impressum.Inlines.Clear();
                            FormatTextBlockText.GenerateFormatedText(_footer.Impressum, data.Value.ToString());
                        }
                        if (string.Compare(data.Key, "Newsletter", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            _footer.Newsletter.Inlines.Clear();
                            FormatTextBlockText.GenerateFormatedText(_footer.Newsletter, data.Value.ToString());
                        }
                        if (string.Compare(data.Key, "Company", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            _footer.Company.Inlines.Clear();
                            FormatTextBlockText.GenerateFormatedText(_footer.Company, data.Value.ToString());
                        }
                        if (string.Compare(data.Key, "Street", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            _footer.Street.Inlines.Clear();
                            FormatTextBlockText.GenerateFormatedText(_footer.Street, data.Value.ToString());
                        }
                        if (string.Compare(data.Key, "Town", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            _footer.Town.Inlines.Clear();
                            FormatTextBlockText.GenerateFormatedText(_footer.Town, data.Value.ToString());
                        }
                        if (string.Compare(data.Key, "Phone1", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            _footer.Phone1.Inlines.Clear();
                            FormatTextBlockText.GenerateFormatedText(_footer.Phone1, data.Value.ToString());
                        }
                        if (string.Compare(data.Key, "Phone2", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            _footer.Phone2.Inlines.Clear();
                            FormatTextBlockText.GenerateFormatedText(_footer.Phone2, data.Value.ToString());
                        }
                    }
                }
            }
        }

        private void ParsePackages(JsonElement elem)
        {
            // Creates one PackageViewModel per object in the Packages array, in array order, and
            // skips entries that are not objects. Its three download events are subscribed before
            // the package is added to the list.
            PackageViewModel pvm = null;
            foreach (object obj in elem.Value as JsonArray)
            {
                if(obj is JsonObject)
                {
                    pvm = new PackageViewModel(obj as JsonObject, _buttonDownload, _buttonDownloadAgain, _buttonInstall, _buttonCancel, MsgCancel);
                    pvm.OnDownloadStart += Pvm_OnDownloadStart;
                    pvm.OnDownloadEnd += Pvm_OnDownloadEnd;
                    pvm.OnDownloadError += Pvm_OnDownloadError;
                    _packageList.Add(pvm);
                }
            }
        }

        private void Pvm_OnDownloadError(object sender, EventArgs e)
        {
            // The package sender is replaced by this model, so the owner learns the language
            // rather than the package.
            if (OnDownloadError != null)
            {
                OnDownloadError(this, EventArgs.Empty);
            }
        }

        private void Pvm_OnDownloadEnd(object sender, EventArgs e)
        {
            // Restores this language's packages first, then forwards the package as sender. The
            // owner then calls DownloadEnd on every language model, this one included.
            DownloadEnd(sender);

            if (OnDownloadEnd != null)
            {
                OnDownloadEnd(sender, e);
            }
        }

        /// <summary>
        /// Called on every language model at the end of any download; the sender is not used. For
        /// each package it hides the progress bar and shows the download page. It then rechecks
        /// whether the local setup file exists, which may switch the Install button on.
        /// </summary>
        public void DownloadEnd(object sender)
        {
            foreach (PackageViewModel pvm in _packageList)
            {
                pvm.DownloadProgressVisible = Visibility.Collapsed;
                pvm.DownloadPageVisible = Visibility.Visible;
                pvm.CheckInstallButtonVisibilityState();
            }
        }
        private void Pvm_OnDownloadStart(object sender, EventArgs e)
        {
            // Hides the other packages in this language, then forwards the starting package as
            // sender so the owner can repeat this for the other languages.
            DownloadStart(sender);

            if (OnDownloadStart != null)
            {
                OnDownloadStart(sender, e);
            }
        }

        /// <summary>
        /// Hides the download page of every package except the sender. The comparison is by
        /// reference, so in other languages' models no package matches and all are hidden. Example:
        /// when package B of EN starts, A and C hide in EN, while A, B and C all hide in DE.
        /// </summary>
        public void DownloadStart(object sender)
        {
            foreach (PackageViewModel pvm in _packageList)
            {
                if (pvm != sender)
                {
                    pvm.DownloadPageVisible = Visibility.Collapsed;
                }
            }
        }
    }
}
