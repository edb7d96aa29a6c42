using System.Windows;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.UI.Detail
{
    /// <summary>
    /// Edita en el mismo ítem de la grilla sus descripciones largas (Descrip1 a Descrip10).
    /// </summary>
    public partial class DescripDetail : Window
    {
        public DescripDetail(DtoDocItems item)
        {
            InitializeComponent();
            DataContext = item;
        }

        private void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
