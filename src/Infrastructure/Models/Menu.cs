namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Fila de Delta.UserMenuAccess: un menú y sus permisos para un usuario.
    /// </summary>
    public class Menu
    {
        public string MenuCode { get; set; }
        public string Description { get; set; }
        public bool IsVisible { get; set; }
        public bool IsEnabled { get; set; }
    }
}
