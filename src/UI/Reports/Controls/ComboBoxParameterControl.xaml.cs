/*
 * Shows a report parameter as a drop-down of text options. A caller fills it with LoadOptions,
 * perhaps using a list from GetDefaultOptions chosen by the parameter name, then may select a
 * default by its text, and finally reads the chosen text back. SetDefaultValue only searches items
 * already loaded, so it must come after LoadOptions.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Ralvenor.UI.Reports.Controls
{
    public partial class ComboBoxParameterControl : UserControl
    {
        public ComboBoxParameterControl()
        {
            InitializeComponent();
        }
        
        public void SetLabel(string label)
        {
            labelText.Text = label;
        }
        
        public void LoadOptions(List<string> options)
        {
            // Any failure, such as a null list, is only written to debug output, which leaves the
            // list cleared or partly filled.
            try
            {
                comboBox.Items.Clear();
                
                foreach (var option in options)
                {
                    comboBox.Items.Add(new ComboBoxItem { Content = option });
                }
                
                // Preselects the first option, so GetValue returns text even when no default is
                // set later.
                if (comboBox.Items.Count > 0)
                {
                    comboBox.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error loading ComboBox options: {ex.Message}");
            }
        }
        
        public void SetDefaultValue(string defaultValue)
        {
            if (string.IsNullOrEmpty(defaultValue))
                return;
                
            // Matching is exact and case-sensitive, and an unmatched default keeps the current
            // selection. The cast expects every item to be a ComboBoxItem, as LoadOptions adds
            // them.
            foreach (ComboBoxItem item in comboBox.Items)
            {
                if (item.Content.ToString() == defaultValue)
                {
                    comboBox.SelectedItem = item;
                    break;
                }
            }
        }
        
        public string GetValue()
        {
            if (comboBox.SelectedItem is ComboBoxItem selectedItem)
            {
                return selectedItem.Content?.ToString() ?? "";
            }
            return "";
        }
        
        public List<string> GetDefaultOptions(string parameterName)
        {
            // Name fragments are tested in order, so "TIPO_ESTADO" gets the status list. A name
            // matching none of them gets a yes, no and all list.
            var upperName = parameterName.ToUpper();
            
            if (upperName.Contains("ESTADO") || upperName.Contains("STATUS"))
            {
                return new List<string> { "Pagado", "Credito", "Todos" };
            }
            else if (upperName.Contains("TIPO") || upperName.Contains("TYPE"))
            {
                return new List<string> { "FAC", "DEV", "NEV", "DNEV", "PRE" };
            }
            else if (upperName.Contains("CATEGORIA") || upperName.Contains("CATEGORY"))
            {
                return new List<string> { "General", "Específico", "Personalizado" };
            }
            
            return new List<string> { "Sí", "No", "Todos" };
        }
    }
}
