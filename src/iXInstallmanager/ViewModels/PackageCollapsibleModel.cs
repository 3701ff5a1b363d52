/*
 * Builds one collapsible section of a package from a JSON object. It fills the Title and
 * Description text blocks of its own PackageCollapsibleView, whose DataContext is this model. An
 * empty value hides that text block, and the whole grid is hidden once both blocks are hidden.
 */
using iXInstallmanager.HelpClasses;
using iXInstallmanager.Views;
using System.Windows;

namespace iXInstallmanager.ViewModels
{
    public class PackageCollapsibleModel
    {
        private string _title = "";
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
            }
        }

        private string _description = "";
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        //-------------------------------------------------
        private PackageCollapsibleView _packageCollapsibleItem = null;
        public PackageCollapsibleView PackageCollapsibleItem
        {
            get
            {
                return _packageCollapsibleItem;
            }
        }

        //-------------------------------------------------
        public PackageCollapsibleModel(System.Json.JsonObject json)
        {
            // The view must exist before parsing, since ParseCollapsible writes into its text
            // blocks.
            _packageCollapsibleItem = new PackageCollapsibleView();
            _packageCollapsibleItem.DataContext = this;

            ParseCollapsible(json);
        }

        private void ParseCollapsible(System.Json.JsonObject json)
        {
            // Keys are compared without regard to case, and other keys are ignored. A missing key
            // leaves that block's visibility unchanged.
            foreach (System.Json.JsonElement data in json)
            {

                if (string.Compare(data.Key, "Title", true) == 0)
                {
                    _packageCollapsibleItem.Title.Inlines.Clear();
                    FormatTextBlockText.GenerateFormatedText(_packageCollapsibleItem.Title, data.Value.ToString());
                    if (string.IsNullOrEmpty(data.Value.ToString()))
                    {
                        _packageCollapsibleItem.Title.Visibility = Visibility.Collapsed;
                    }
                }
                if (string.Compare(data.Key, "Description", true) == 0)
                {
                    _packageCollapsibleItem.Description.Inlines.Clear();
                    FormatTextBlockText.GenerateFormatedText(_packageCollapsibleItem.Description, data.Value.ToString());
                    if (string.IsNullOrEmpty(data.Value.ToString()))
                    {
                        _packageCollapsibleItem.Description.Visibility = Visibility.Collapsed;
                    }
                }

                // Checked after every entry, so the grid hides as soon as both blocks are hidden,
                // whatever their order in the object.
                if (_packageCollapsibleItem.Title.Visibility == Visibility.Collapsed &&
                    _packageCollapsibleItem.Description.Visibility == Visibility.Collapsed)
                {
                    _packageCollapsibleItem.CollapsibleGrid.Visibility = Visibility.Collapsed;
                }
            }
        }
    }
}
