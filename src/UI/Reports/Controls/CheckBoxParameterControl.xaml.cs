/*
 * Wraps a WPF check box used as a report parameter: a caller sets its caption and a text default,
 * then reads back a plain true or false.
 */
using System;
using System.Windows.Controls;

namespace Ralvenor.UI.Reports.Controls
{
    public partial class CheckBoxParameterControl : UserControl
    {
        public CheckBoxParameterControl()
        {
            InitializeComponent();
        }
        
        public void SetLabel(string label)
        {
            checkBox.Content = label;
        }
        
        public void SetDefaultValue(string defaultValue)
        {
            checkBox.IsChecked = ParseDefaultValue(defaultValue);
        }
        
        public bool GetValue()
        {
            // An unset or indeterminate box reads as false.
            return checkBox.IsChecked ?? false;
        }
        
        private bool? ParseDefaultValue(string defaultValue)
        {
            if (string.IsNullOrEmpty(defaultValue))
                return false;
                
            if (bool.TryParse(defaultValue, out bool result))
                return result;
                
            // Checks in order: null or empty is false, any casing of "true" or "false", a trimmed
            // "1", then trimmed "SÍ", "SI" or "YES" in any case; so " yes " is true, and "0" or
            // "no" is false.
            if (defaultValue.Trim() == "1")
                return true;
                
            string upperValue = defaultValue.Trim().ToUpper();
            if (upperValue == "SÍ" || upperValue == "SI" || upperValue == "YES")
                return true;
                
            return false;
        }
    }
}
