namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Fila de Delta.UserReportAccess: un reporte asignado a un usuario.
    /// </summary>
    public class ReportMenu
    {
        public int Id { get; set; }
        public string Menu { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Path { get; set; }
        public string Description { get; set; }
        public bool IsDb { get; set; }
    }
}
