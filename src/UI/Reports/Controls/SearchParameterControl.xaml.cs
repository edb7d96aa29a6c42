/*
 * A labelled code-and-description pair for a report parameter, filled directly or from a modal
 * search window. The button only raises SearchRequested. A handler can then pass a search window
 * to UpdateFromSearchWindow, which copies the chosen code and description into the two boxes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ralvenor.Infrastructure.Interfaces;

namespace Ralvenor.UI.Reports.Controls
{
    public partial class SearchParameterControl : UserControl
    {
        public event EventHandler<SearchEventArgs> SearchRequested;

        public SearchParameterControl()
        {
            InitializeComponent();
        }

        public void SetLabel(string label)
        {
            labelText.Text = label;
        }

        /// <summary>
        /// Only the code box is set; the description box keeps whatever it held.
        /// </summary>
        public void SetDefaultValue(string defaultValue)
        {
            codeTextBox.Text = defaultValue;
        }

        public string GetCodeValue()
        {
            return codeTextBox.Text;
        }

        public string GetDescriptionValue()
        {
            return descriptionTextBox.Text;
        }

        public void SetValues(string code, string description)
        {
            codeTextBox.Text = code;
            descriptionTextBox.Text = description;
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            // The event args carry nothing; a subscriber tells which control asked through sender.
            SearchRequested?.Invoke(this, new SearchEventArgs());
        }

        public void UpdateFromSearchWindow(ISearchWindow searchWindow)
        {
            // A null window, or a dialog that closes without a true result, leaves both boxes
            // unchanged.
            if (searchWindow != null && searchWindow.ShowDialog() == true)
            {
                codeTextBox.Text = searchWindow.SelectedCode;
                descriptionTextBox.Text = searchWindow.SelectedDescription;
            }
        }
    }

}
