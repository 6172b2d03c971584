using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Threading.Tasks;
using GalriNia.DataBase.Models;
using GalriNia.DataBase.Model;

namespace GalriNia.DataBase
{
    /// <summary>
    /// 错误码枚举
    /// </summary>
    public enum DbErrorCode
    {
        /// <summary>
        /// The codes are set explicitly, so adding or reordering members leaves the existing
        /// numbers unchanged. Success is zero, and every other code is a failure. Each Description
        /// holds the readable message for its code.
        /// </summary>
        [Description("操作成功")]
        Success = 0,

        /// <summary>
        /// The 1000 range marks a failed data operation: insert, delete, update and query, in that
        /// order.
        /// </summary>
        [Description("添加数据失败")]
        InsertFailed = 1001,

        [Description("删除数据失败")]
        DeleteFailed = 1002,

        [Description("更新数据失败")]
        UpdateFailed = 1003,

        [Description("查询数据失败")]
        QueryFailed = 1004,

        /// <summary>
        /// The 9000 range holds errors that are not tied to one operation: connection, SQL
        /// execution and invalid arguments.
        /// </summary>
        [Description("数据库连接异常")]
        DBConnectionError = 9001,

        [Description("SQL执行错误")]
        SqlExecutionError = 9002,

        [Description("无效的参数")]
        InvalidParameter = 9003,

        /// <summary>
        /// This is the catch-all at the top of the 9000 range, kept apart from the specific codes
        /// 9001 to 9003.
        /// </summary>
        [Description("未知错误")]
        UnknownError = 9999
    }

    /// <summary>
    /// 数据库操作接口
    /// </summary>
    public interface IDBOperateService
    {
        /// <summary>
        /// 初始化数据库
        /// </summary>
        /// <param name="databaseFolder">数据库文件夹</param>
        /// <param name="databaseName">数据库名称</param>
        /// <param name="scriptPath">脚本路径</param>
        /// <returns>初始化结果</returns>
        Task<DbResponse> InitializeDB(string databaseFolder, string databaseName, string scriptPath);

        /// <summary>
        /// 根据产品序列号获取测试次数
        /// </summary>
        /// <param name="serialNumber">产品序列号</param>
        /// <returns>测试次数</returns>
        Task<DbResponse<int>> GetProductTestCount(string serialNumber);

        /// <summary>
        /// 查询产品数据列表（分页）
        /// </summary>
        /// <param name="queryModel">查询条件</param>
        /// <returns>分页后的产品列表</returns>
        Task<DbResponse<QueryDataList<TestProduct>>> QueryProductionDataList(TestProductQuery queryModel);

        /// <summary>
        /// 根据产品序列号查询测试数据
        /// </summary>
        /// <param name="serialNumber">产品序列号</param>
        /// <returns>包含测试记录的产品信息</returns>
        Task<DbResponse<TestProductWithData>> QueryProductionData(string serialNumber);

        /// <summary>
        /// 添加产品测试数据
        /// </summary>
        /// <param name="testDataModel">测试数据模型</param>
        /// <param name="testUpperLimit">测试次数上限</param>
        /// <returns>添加结果</returns>
        Task<DbResponse> AddTestData(TestProductWithData testDataModel, int testUpperLimit = -1);

        /// <summary>
        /// 获取上传队列
        /// </summary>
        /// <returns>待处理的上传队列列表</returns>
        Task<DbResponse<List<UploadQueue>>> GetUploadQueue();

        /// <summary>
        /// 添加上传结果
        /// </summary>
        /// <param name="uploadQueue">上传队列项</param>
        /// <returns>添加结果</returns>
        Task<DbResponse> AddUploadResult(UploadQueue uploadQueue);
    }


    /// <summary>
    /// 数据库服务接口
    /// </summary>
    /// <typeparam name="T">数据库连接类型（DbConnection）</typeparam>
    public interface IDBService<T> where T : IDbConnection
    {
        /// <summary>
        /// 初始化数据库
        /// </summary>
        /// <param name="databaseFolder">数据库文件夹</param>
        /// <param name="databaseName">数据库名称</param>
        /// <param name="scriptPath">脚本路径</param>
        /// <returns>初始化结果</returns>
        Task<DbResponse> InitializeDB(string databaseFolder, string databaseName, string scriptPath);

        /// <summary>
        /// 获取数据库连接
        /// </summary>
        /// <returns>数据库连接实例</returns>
        Task<T> GetConnection();
    }
}
