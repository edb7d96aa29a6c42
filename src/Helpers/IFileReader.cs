/*
 * Reads a whole text file by path; FileReader implements it and returns empty text for a missing
 * file.
 */
namespace Ralvenor.Helpers
{
    public interface IFileReader
    {
        string ReadTextFromFile(string path);
    }
}
