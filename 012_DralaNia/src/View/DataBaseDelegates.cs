/*
 * Async callbacks that export or import the database through a file path and return success.
 */
using System.Threading.Tasks;

namespace DralaNia.View
{
    public delegate Task<bool> ExportDataBase(string dstFilePath);
    public delegate Task<bool> ImportDataBase(string importFilePath);
}
