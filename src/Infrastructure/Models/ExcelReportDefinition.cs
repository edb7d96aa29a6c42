using System.Collections.Generic;

namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Definición de un reporte a hoja de cálculo (.json o .xml): la consulta, sus parámetros
    /// (@Nombre en la consulta) y las columnas que se escriben.
    /// </summary>
    public class ExcelReportDefinition
    {
        public string Query { get; set; }
        public List<ReportParameter> Parameters { get; set; } = new List<ReportParameter>();
        public List<ExcelReportColumn> Columns { get; set; } = new List<ExcelReportColumn>();
    }
}
