/*
 * Contract for opening a LiteDB database stored at a given file path.
 */
using LiteDB;

namespace Evvavan.Dependencies
{
    public interface IDbManager
    {
        LiteDatabase CreateInstance(string filePath);
    }
}
