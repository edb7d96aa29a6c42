using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Interfaces
{
    /// <summary>
    /// Recibe el producto elegido en ItemsView o el documento elegido en InvoiceSearchWindow.
    /// </summary>
    public interface Search
    {
        void GetItem(Items item);
        void SetDocument(Document document);
    }
}
