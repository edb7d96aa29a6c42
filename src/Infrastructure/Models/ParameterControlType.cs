namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Control con el que se pide un parámetro de reporte.
    /// </summary>
    public enum ParameterControlType
    {
        TextBox,
        DatePicker,
        ComboBox,
        CheckBox,
        Search,
        SearchWarehouse,
        SearchClient,
        SearchProduct,
        SearchVendor,
        SearchSupplier,
        SearchDocument,
        SearchInstance,
        SearchUser,
        SearchRef
    }
}
