namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Columna de un reporte a hoja de cálculo: el campo de la consulta y su encabezado.
    /// </summary>
    public class ExcelReportColumn
    {
        public string Field { get; set; }
        public string Header { get; set; }
    }
}
