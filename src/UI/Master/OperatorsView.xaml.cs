/*
 * WPF window code-behind that builds its XAML, then passes itself to a ResourcesEditor with
 * "Operators".
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralvenor.UI.Master
{
    public partial class OperatorsView : Window
    {
        public OperatorsView()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the window's XAML elements already exist when the
            // editor receives it.
            new ResourcesEditor(this, "Operators");
        }
    }
}
