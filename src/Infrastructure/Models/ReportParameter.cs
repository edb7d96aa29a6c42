namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Parámetro de un archivo de reporte y el control que lo pide.
    /// </summary>
    public class ReportParameter
    {
        public string Name { get; set; }
        public string DataType { get; set; }
        public string DefaultValue { get; set; }
        public string LookupListStrings { get; set; }
        public ParameterControlType ControlType { get; set; }
    }
}
