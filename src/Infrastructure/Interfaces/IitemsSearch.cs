namespace Ralvenor.Infrastructure.Interfaces
{
    /// <summary>
    /// Recibe la selección de MasterSearch según el tipo buscado.
    /// </summary>
    public interface IitemsSearch
    {
        void setCustomer(string code, string name);
        void setWarehouse(string code, string name);
        void setSeller(string code, string name);
        void setInstance(string code, string name);
        void setUser(string code, string name);
        void setRefe(string code, string name);
    }
}
