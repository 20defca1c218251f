using Evvavan.Model;
using log4net;
using LiteDB;

namespace Evvavan.Dependencies
{
    /// <summary>
    /// Handles projects and <see cref="LiteDatabase"/> instances.
    /// </summary>
    public class DbManager : IDbManager
    {
        private ILog logger;

        public DbManager()
        {
            logger = LogManager.GetLogger(nameof(DbManager));
        }

        /// <summary>
        /// The caller owns the returned database and must dispose it.
        /// </summary>
        public LiteDatabase CreateInstance(string filePath)
        {
            logger.Debug($"Creating database instance for { filePath }...");
            // Shared, so the nested instances of one file (open project, then its item) can be open at once.
            var database = new LiteDatabase($"filename={ filePath }; connection=shared", null);
            logger.Debug("Database instance created.");
            return database;
        }
    }
}
