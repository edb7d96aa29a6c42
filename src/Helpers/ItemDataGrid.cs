namespace Ralvenor.Helpers
{
    public class ItemDataGrid
    {
        public string Code { get; set; }

        public string Description { get; set; }
    }
}
