namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Instancia (categoría) de productos (SAINSTA).
    /// </summary>
    public class Instances
    {
        public int IdInstance { get; set; }
        public string NameInstance { get; set; }
    }
}
