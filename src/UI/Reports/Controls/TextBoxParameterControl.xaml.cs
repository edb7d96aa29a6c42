/*
 * A labelled single text box for a free-text report parameter, read back as a plain string.
 */
using System.Windows.Controls;

namespace Ralvenor.UI.Reports.Controls
{
    public partial class TextBoxParameterControl : UserControl
    {
        public TextBoxParameterControl()
        {
            InitializeComponent();
        }

        public void SetLabel(string label)
        {
            labelText.Text = label;
        }

        public void SetDefaultValue(string defaultValue)
        {
            // A null default shows as an empty box.
            textBox.Text = defaultValue ?? string.Empty;
        }

        public string GetValue()
        {
            return textBox.Text;
        }
    }
}
