namespace Ralvenor.Helpers
{
    /// <summary>
    /// Constantes compartidas. InventoryCharge la importa con "using static"; hoy no usa ningún miembro.
    /// </summary>
    public static class Constants
    {
    }
}
