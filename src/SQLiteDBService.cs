using System;
using System.IO;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace GalriNia.DataBase
{
    /// <summary>
    /// SQLite数据库服务
    /// </summary>
    public class SQLiteDBService : IDBService<SQLiteConnection>
    {
        /// <summary>
        /// 存储数据库路径
        /// </summary>
        string _databasePath;
        /// <summary>
        /// 存储数据库脚本路径
        /// </summary>
        string _scriptPath;

        /// <summary>
        /// 建立数据库连接
        /// </summary>
        public async Task<SQLiteConnection> GetConnection()
        {
            // Uses the path set by InitializeDB, so that must run first; each call opens a new
            // connection that the caller must dispose. Foreign keys are a per-connection setting,
            // so every connection turns them on.
            string connectionString = $"Data Source={_databasePath};Version=3;Foreign Keys=True;";
            var connection = new SQLiteConnection(connectionString);
            await connection.OpenAsync();
            return connection;
        }

        /// <summary>
        /// 初始化数据库
        /// </summary>
        /// <param name="databaseFolder">数据库存储目录</param>
        /// <param name="databaseName">数据库名称</param>
        /// <param name="scriptPath">建库脚本路径</param>
        public async Task<DbResponse> InitializeDB(string databaseFolder, string databaseName, string scriptPath)
        {
            bool created = false;
            try
            {
                // The path is kept even if a later step fails, so GetConnection still points at
                // it.
                _databasePath = Path.Combine(databaseFolder, databaseName);
                _scriptPath = scriptPath;
                if (!Directory.Exists(databaseFolder))
                {
                    Directory.CreateDirectory(databaseFolder);
                }
                // The script runs only when the file is first created; an existing database file
                // is used as is and the script is not run again. If the script fails, the new file
                // is deleted, so the next call runs it again.
                if (!File.Exists(_databasePath))
                {
                    SQLiteConnection.CreateFile(_databasePath);
                    created = true;
                    using (var connection = await this.GetConnection())
                    {
                        var script = File.ReadAllText(_scriptPath);
                        using (var command = new SQLiteCommand(script, connection))
                        {
                            await command.ExecuteNonQueryAsync();
                        }
                        // 启动外键约束
                        using (var command = new SQLiteCommand("PRAGMA foreign_keys = ON;", connection))
                        {
                            await command.ExecuteNonQueryAsync();
                        }
                    }
                }
                return DbResponse.CreateSuccess();
            }
            catch (Exception ex)
            {
                if (created)
                {
                    File.Delete(_databasePath);
                }
                return DbResponse.CreateError(DbErrorCode.DBConnectionError, ex.Message);
            }
        }
    }
}
