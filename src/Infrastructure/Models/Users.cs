namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Usuario del sistema anfitrión (SSUSRS).
    /// </summary>
    public class Users
    {
        public string UserCode { get; set; }
        public string UserName { get; set; }
    }
}
