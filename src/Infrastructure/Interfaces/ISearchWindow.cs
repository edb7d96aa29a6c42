namespace Ralvenor.Infrastructure.Interfaces
{
    /// <summary>
    /// Ventana de búsqueda que devuelve el código y la descripción elegidos.
    /// </summary>
    public interface ISearchWindow
    {
        string SelectedCode { get; set; }
        string SelectedDescription { get; set; }
        bool? ShowDialog();
    }
}
