namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Datos de conexión que se guardan en conex.txt.
    /// </summary>
    public class ConnectionSql
    {
        public string Server { get; set; }
        public string Database { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
    }
}
