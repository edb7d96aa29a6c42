namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Canal (distribuidor) al que pertenece el usuario, según el servidor de licencias.
    /// </summary>
    public class Channel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
