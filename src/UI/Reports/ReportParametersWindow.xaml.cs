/*
 * Builds a dialog of input controls from a report file's parameter definitions and collects the
 * values the user enters. The constructor reads the parameters according to the file extension.
 * GenerateControls then adds a labelled control for each parameter to ParametersPanel and records
 * it in _dynamicControls under the parameter name. Search controls call back into
 * HandleSearchRequest, which picks a search window from the factory delegates the host sets on the
 * window. On Generate, each control's value is copied into ParameterValues and the dialog closes
 * with a true result; Cancel closes it with false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using FastReport;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Interfaces;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Ralvenor.Infrastructure.Repository.Implementation;
using Ralvenor.Infrastructure.Services;
using Ralvenor.UI.Reports.Controls;

namespace Ralvenor.UI.Reports
{
    public partial class ReportParametersWindow : Window
    {
        /// <summary>
        /// Factories set by the host, one per search type. HandleSearchRequest calls the factory
        /// matching a parameter's control type only if it is set, and only when the user clicks
        /// that search control, so they can be assigned after construction.
        /// </summary>
        public Func<ISearchWindow> OpenWarehouseSearch { get; set; }
        public Func<ISearchWindow> OpenClientSearch { get; set; }
        public Func<ISearchWindow> OpenProductSearch { get; set; }
        public Func<ISearchWindow> OpenVendorSearch { get; set; }
        public Func<ISearchWindow> OpenSupplierSearch { get; set; }
        public Func<ISearchWindow> OpenDocumentsSearch { get; set; }
        public Func<ISearchWindow> OpenInstancesSearch { get; set; }
        public Func<ISearchWindow> OpenUserSearch { get; set; }
        public Func<ISearchWindow> OpenRefSearch { get; set; }
        public Func<string, ISearchWindow> OpenSearch { get; set; }
        /// <summary>
        /// Fallback factory, used when no typed factory produced a window; plain Search parameters
        /// always reach it. It receives the parameter name upper-cased, so "warehouse" arrives as
        /// "WAREHOUSE".
        /// </summary>
        public Func<string, ISearchWindow> CreateDynamicSearch { get; set; }

        /// <summary>
        /// Assigned only in LoadParameters, and null after a load failure.
        /// </summary>
        private List<ReportParameter> _parameters;
        /// <summary>
        /// Maps each parameter name to the control built for it. BtnGenerate_Click reads values
        /// back through this map, so when two parameters share a name, only the last control built
        /// for that name is read.
        /// </summary>
        private Dictionary<string, UserControl> _dynamicControls;
        /// <summary>
        /// Filled only in BtnGenerate_Click and keyed by parameter name; it stays empty after
        /// Cancel.
        /// </summary>
        public Dictionary<string, object> ParameterValues { get; private set; }

        /// <summary>
        /// Reads the definition and builds the inputs before the title is set. If loading fails,
        /// the error handler in LoadParameters calls Close while the constructor is still running
        /// and GetParameters returns null, so the caller does not show the closed window.
        /// </summary>
        public ReportParametersWindow(string reportFilePath, string name, string description)
        {
            InitializeComponent();

            // Both dictionaries are created before LoadParameters, because GenerateControls writes
            // into _dynamicControls during construction.
            _dynamicControls = new Dictionary<string, UserControl>();
            ParameterValues = new Dictionary<string, object>();

            LoadParameters(reportFilePath);
            Title = name;
            lbReport.Text = name;
            lbReportDescription.Text = description;
        }

        /// <summary>
        /// Returns the live list rather than a copy. It is null if the parameters could not be
        /// loaded (the window is then already closed).
        /// </summary>
        public List<ReportParameter> GetParameters()
        {
            return _parameters;
        }

        private void LoadParameters(string reportFilePath)
        {
            try
            {
                // The extension is lower-cased, so "Sales.FRX" is read as ".frx". An unrecognised
                // extension throws into the catch below.
                var extension = Path.GetExtension(reportFilePath).ToLower();

                if (extension == ".frx")
                {
                    _parameters = FastReportParameterReader.ReadParameters(reportFilePath);
                }
                else if (extension == ".json" || extension == ".xml")
                {
                    // JSON and XML definitions are first parsed into a definition object and then
                    // converted to the shared ReportParameter list, so every branch hands
                    // GenerateControls the same type.
                    var definition = ExcelReportDefinitionReader.ReadFromFile(reportFilePath);
                    _parameters = ExcelReportDefinitionReader.ConvertToReportParameters(definition);
                }
                else if (extension == ".rtm")
                {
                    _parameters = RtmParameterReader.ReadParameters(reportFilePath);
                }
                else
                {
                    throw new NotSupportedException($"Unsupported file type: {extension}");
                }

                // Controls are built inside the try, so a failure while building them is reported
                // the same way as a read failure and leaves _parameters null.
                GenerateControls();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error loading parameters: {ex.Message}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // The error is reported in a message box instead of being thrown to the caller, which
                // learns of it through GetParameters.
                _parameters = null;
                Close();
            }
        }

        private void GenerateControls()
        {
            // This clears the previously built rows; _dynamicControls is not cleared here, so its
            // entries are replaced by name rather than removed.
            ParametersPanel.Children.Clear();

            foreach (var param in _parameters)
            {
                var container = new StackPanel
                {
                    Orientation = Orientation.Vertical,
                    Margin = new Thickness(0, 0, 0, 16)
                };
                var label = new TextBlock
                {
                    Text = GetFriendlyName(param.Name),
                    FontWeight = FontWeights.SemiBold,
                    FontSize = 12.5,
                    Foreground = new System.Windows.Media.SolidColorBrush(
                        (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#475569")),
                    Margin = new Thickness(2, 0, 0, 6),
                    TextWrapping = TextWrapping.Wrap
                };
                container.Children.Add(label);

                // Any control type not listed below falls to a text box, so every parameter gets
                // exactly one input control and one entry in _dynamicControls.
                switch (param.ControlType)
                {
                    case ParameterControlType.DatePicker:
                        AddDateTimeControl(container, param);
                        break;

                    // All search types share one control class; which search window opens is
                    // decided later, in HandleSearchRequest, from param.ControlType.
                    case ParameterControlType.SearchWarehouse:
                    case ParameterControlType.SearchClient:
                    case ParameterControlType.SearchProduct:
                    case ParameterControlType.SearchVendor:
                    case ParameterControlType.SearchSupplier:
                    case ParameterControlType.SearchInstance:
                    case ParameterControlType.SearchUser:
                    case ParameterControlType.SearchRef:
                    case ParameterControlType.SearchDocument:
                    case ParameterControlType.Search:
                        AddSearchControl(container, param);
                        break;

                    case ParameterControlType.ComboBox:
                        AddComboBoxControl(container, param);
                        break;

                    case ParameterControlType.CheckBox:
                        AddCheckBoxControl(container, param);
                        break;

                    default:
                        AddTextBoxControl(container, param);
                        break;
                }

                ParametersPanel.Children.Add(container);
            }
        }

        private void AddDateTimeControl(StackPanel container, ReportParameter param)
        {
            var dateControl = new DateTimeParameterControl();
            dateControl.SetDefaultValue(param.DefaultValue);
            _dynamicControls[param.Name] = dateControl;
            container.Children.Add(dateControl);
        }

        private void AddSearchControl(StackPanel container, ReportParameter param)
        {
            var searchControl = new SearchParameterControl
            {
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            searchControl.SetDefaultValue(param.DefaultValue);
            // The lambda captures this parameter and this control, so each search button opens the
            // window for its own parameter and updates only its own control.
            searchControl.SearchRequested += (s, e) => HandleSearchRequest(param, searchControl);

            _dynamicControls[param.Name] = searchControl;
            container.Children.Add(searchControl);
        }

        private void HandleSearchRequest(ReportParameter param, SearchParameterControl control)
        {
            ISearchWindow searchWindow = null;

            // Types without a case here, such as plain Search, and types whose factory is unset or
            // returns null leave searchWindow null, so they go to the dynamic fallback.
            switch (param.ControlType)
            {
                case ParameterControlType.SearchWarehouse:
                    if (OpenWarehouseSearch != null)
                        searchWindow = OpenWarehouseSearch();
                    break;
                case ParameterControlType.SearchClient:
                    if (OpenClientSearch != null)
                        searchWindow = OpenClientSearch();
                    break;
                case ParameterControlType.SearchProduct:
                    if (OpenProductSearch != null)
                        searchWindow = OpenProductSearch();
                    break;
                case ParameterControlType.SearchVendor:
                    if (OpenVendorSearch != null)
                        searchWindow = OpenVendorSearch();
                    break;
                case ParameterControlType.SearchSupplier:
                    if (OpenSupplierSearch != null)
                        searchWindow = OpenSupplierSearch();
                    break;
                case ParameterControlType.SearchDocument:
                    if (OpenDocumentsSearch != null)
                        searchWindow = OpenDocumentsSearch();
                    break;
                case ParameterControlType.SearchInstance:
                    if (OpenInstancesSearch != null)
                        searchWindow = OpenInstancesSearch();
                    break;
                case ParameterControlType.SearchUser:
                    if (OpenUserSearch != null)
                        searchWindow = OpenUserSearch();
                    break;
                case ParameterControlType.SearchRef:
                    if (OpenRefSearch != null)
                        searchWindow = OpenRefSearch();
                    break;
            }
            if (searchWindow == null && CreateDynamicSearch != null)
            {
                searchWindow = CreateDynamicSearch(param.Name.ToUpper());
            }

            // The window is passed on even when it is null, which happens when neither a typed
            // factory nor CreateDynamicSearch yields one.
            control.UpdateFromSearchWindow(searchWindow);
        }

        private void AddComboBoxControl(StackPanel container, ReportParameter param)
        {
            var comboControl = new ComboBoxParameterControl();
            comboControl.HorizontalAlignment = HorizontalAlignment.Stretch;

            // Options come from the stored parameter value. When that value is missing or parses
            // to no items, the control's built-in defaults for this name are used instead.
            var optionsFromDb = GetComboBoxOptionsFromDatabase(param.Name);
            if (optionsFromDb == null || optionsFromDb.Count == 0)
            {
                optionsFromDb = comboControl.GetDefaultOptions(param.Name);
            }

            comboControl.LoadOptions(optionsFromDb);
            // The default is applied after the options are loaded, so it is matched against the
            // final option list.
            comboControl.SetDefaultValue(param.DefaultValue);
            _dynamicControls[param.Name] = comboControl;
            container.Children.Add(comboControl);
        }

        private void AddCheckBoxControl(StackPanel container, ReportParameter param)
        {
            var checkControl = new CheckBoxParameterControl();
            checkControl.SetLabel(GetFriendlyName(param.Name));
            checkControl.SetDefaultValue(param.DefaultValue);
            _dynamicControls[param.Name] = checkControl;
            container.Children.Add(checkControl);
        }

        private void AddTextBoxControl(StackPanel container, ReportParameter param)
        {
            var textControl = new TextBoxParameterControl
            {
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            textControl.SetDefaultValue(param.DefaultValue);
            _dynamicControls[param.Name] = textControl;
            container.Children.Add(textControl);
        }

        private string GetFriendlyName(string paramName)
        {
            var friendlyName = FastReportParameterReader.GetParameterAlias(paramName);
            // A null or empty alias falls back to the raw name, so a parameter with no alias is
            // labelled, for example, "DateFrom".
            return !string.IsNullOrEmpty(friendlyName) ? friendlyName : paramName;
        }

        private List<string> GetComboBoxOptionsFromDatabase(string paramName)
        {
            // A null or empty stored value returns null, which AddComboBoxControl treats the same
            // as an empty list.
            var values = FastReportParameterReader.GetParameterValue(paramName);

            if (string.IsNullOrEmpty(values))
            {
                return null;
            }

            return FastReportParameterReader.ParseValueOptions(values);
        }

        private void BtnGenerate_Click(object sender, RoutedEventArgs e)
        {
            // Values are collected in parameter order, and each control type supplies its own
            // value getter. A search control contributes its code value, and a parameter with no
            // control in the map is skipped.
            foreach (var param in _parameters)
            {
                if (_dynamicControls.ContainsKey(param.Name))
                {
                    var control = _dynamicControls[param.Name];

                    if (control is TextBoxParameterControl textControl)
                    {
                        ParameterValues[param.Name] = textControl.GetValue();
                    }
                    else if (control is DateTimeParameterControl dateControl)
                    {
                        ParameterValues[param.Name] = dateControl.GetValue();
                    }
                    else if (control is CheckBoxParameterControl checkControl)
                    {
                        ParameterValues[param.Name] = checkControl.GetValue();
                    }
                    else if (control is ComboBoxParameterControl comboControl)
                    {
                        ParameterValues[param.Name] = comboControl.GetValue();
                    }
                    else if (control is SearchParameterControl searchControl)
                    {
                        ParameterValues[param.Name] = searchControl.GetCodeValue();
                    }
                }
            }

            // A true DialogResult tells the caller to read ParameterValues; Cancel sets false and
            // leaves the values empty.
            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
