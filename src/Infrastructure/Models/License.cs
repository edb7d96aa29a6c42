namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Licencia devuelta por el servidor de licencias.
    /// </summary>
    public class License
    {
        public System.DateTime DateExp { get; set; }
    }
}
