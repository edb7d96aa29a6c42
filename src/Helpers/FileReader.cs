using System.IO;

namespace Ralvenor.Helpers
{
    /// <summary>
    /// Lee el texto completo de un archivo de configuración; si no existe devuelve una cadena vacía.
    /// </summary>
    public class FileReader : IFileReader
    {
        public string ReadTextFromFile(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }
    }
}
