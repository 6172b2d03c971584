/*
 * Stores and reads product test records in SQLite through Dapper, and tracks which records still
 * wait in upload_queue and which are in upload_result. Every method gets a new connection from the
 * shared SQLiteDBService, which builds it from the path InitializeDB sets, so InitializeDB must
 * run first. AddTestData writes the product, its test records, their details and one queue row per
 * record in one transaction. GetUploadQueue reads that queue, AddUploadResult moves one entry into
 * upload_result, and QueryProductionData reads upload_result to set IsUploaded. Query errors come
 * back as DbResponse errors, while a failure to open the connection is thrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Data.SQLite;
using Dapper;
using System.Collections.Generic;
using GalriNia.DataBase.Model;
using GalriNia.DataBase.Models;
namespace GalriNia.DataBase
{
    /// <summary>
    /// SQLite测试数据库操作类
    /// </summary>
    public class SQLiteDBOperateService : IDBOperateService
    {
        /// <summary>
        /// 数据库连接
        /// </summary>
        private readonly IDBService<SQLiteConnection> _dBService = new SQLiteDBService();

        /// <summary>
        /// 下划线列名（如 product_id）映射到同名字段（ProductId）
        /// </summary>
        static SQLiteDBOperateService()
        {
            // Dapper keeps this setting static and process-wide, so it also affects any other
            // Dapper mapping in the process; the static constructor runs it once, before this
            // class is first used. GetUploadQueue relies on it, since its SELECT * returns
            // product_id, test_data_id and create_time without aliases.
            DefaultTypeMap.MatchNamesWithUnderscores = true;
        }

        /// <summary>
        /// 初始化数据库
        /// </summary>
        /// <param name="databaseFolder">数据库存储目录</param>
        /// <param name="databaseName">数据库名称</param>
        /// <param name="scriptPath">建库脚本路径</param>
        public async Task<DbResponse> InitializeDB(string databaseFolder, string databaseName, string scriptPath)
        {
            // SQLiteDBService creates the folder if needed and runs the script only when the
            // database file does not exist yet.
            return await this._dBService.InitializeDB(databaseFolder, databaseName, scriptPath);
        }

        /// <summary>
        /// 获取已测试过的产品数量
        /// </summary>
        /// <param name="serialNumber">产成品sn</param>
        public async Task<DbResponse<int>> GetProductTestCount(string serialNumber)
        {
            // Each call opens its own connection and disposes it when this using block ends, so no
            // connection is shared between methods.
            using (var conn = await _dBService.GetConnection())
            {
                try
                {
                    // The LEFT JOIN keeps a product with no test_data rows, giving one row with
                    // TestDataCount 0; an unknown serial number matches no row, and the dynamic
                    // result is null.
                    var count = await conn.QueryFirstOrDefaultAsync(@"SELECT 
                            tp.id AS ProductId,
                            COUNT(td.id) AS TestDataCount
                        FROM test_product tp
                        LEFT JOIN test_data td ON tp.id = td.product_id
                        WHERE tp.serial_number = @sn
                        GROUP BY tp.id", new { sn = serialNumber });
                    int result = 0;
                    // Both cases end as 0: a serial number never stored and a product stored
                    // without tests both return success with Data 0, so this result cannot tell
                    // them apart.
                    if (count != null)
                    {
                        result = (int)count.TestDataCount;
                    }
                    return DbResponse<int>.CreateSuccess(result);
                }
                catch (Exception ex)
                {
                    return DbResponse<int>.CreateError(DbErrorCode.QueryFailed, "数据查询异常", ex);
                }
            }
        }

        /// <summary>
        /// 查询产品数据列表（分页）
        /// </summary>
        /// <param name="queryModel">查询条件</param>
        /// <returns>返回产品数据集合</returns>
        public async Task<DbResponse<QueryDataList<TestProduct>>> QueryProductionDataList(TestProductQuery queryModel)
        {
            using (var conn = await _dBService.GetConnection())
            {
                try
                {

                    // PageSize and PageIndex must be at least 1; PageIndex is one-based in the offset
                    // below.
                    if (queryModel.PageSize < 1 || queryModel.PageIndex < 1)
                    {
                        return DbResponse<QueryDataList<TestProduct>>.CreateError(DbErrorCode.InvalidParameter, "分页参数错误");
                    }
                    // The trimmed text is matched anywhere in serial_number, so " AB " becomes
                    // %AB%. An empty SerialNumber gives %%, which matches every product, and % or
                    // _ typed by the user act as LIKE wildcards. A null SerialNumber throws and
                    // ends in the QueryFailed branch.
                    var searchPattern = $"%{queryModel.SerialNumber.Trim()}%"; // 补全%并加空格容错
                    // For example, PageSize 20 and PageIndex 3 give offset 40, so the page holds
                    // the 41st to 60th matching rows.
                    var offset = queryModel.PageSize * (queryModel.PageIndex - 1);
                    #region 查询总记录数
                    // The count uses the same filter as the page query but no LIMIT, so TotalCount
                    // is the number of all matches, not of the current page.
                    var totalCount = await conn.ExecuteScalarAsync<int>(
                       @"SELECT COUNT(*) 
                        FROM test_product 
                        WHERE serial_number LIKE @searchPattern",
                       new { searchPattern = searchPattern }
                   );
                    if (totalCount == 0)
                    {
                        // 返回空列表+总数0（不报错）
                        return DbResponse<QueryDataList<TestProduct>>.CreateSuccess(
                            new QueryDataList<TestProduct> { TotalCount = 0 }
                        );
                    }
                    #endregion

                    // Rows come highest id first. A PageIndex past the last page returns an empty
                    // list while TotalCount stays above 0.
                    var list = (await conn.QueryAsync<TestProduct>(
                     @"SELECT 
                            id, 
                            serial_number AS SerialNumber 
                        FROM test_product 
                        WHERE serial_number LIKE @searchPattern
                        ORDER BY id DESC
                        LIMIT @pageSize OFFSET @offset",
                     new { searchPattern = searchPattern, pageSize = queryModel.PageSize, offset = offset }
                 )).ToList();
                    var queryData = new QueryDataList<TestProduct>()
                    {
                        TotalCount = totalCount,
                        Capacity = list.Count
                    };
                    queryData.AddRange(list);
                    // 返回成功响应
                    return DbResponse<QueryDataList<TestProduct>>.CreateSuccess(queryData);
                }
                catch (Exception ex)
                {
                    // Only the exception message is kept here; the exception object is not
                    // attached, unlike in GetProductTestCount.
                    return DbResponse<QueryDataList<TestProduct>>.CreateError(DbErrorCode.QueryFailed, ex.Message);
                }
            }
        }

        /// <summary>
        /// 查询测试数据(包括实测项目数据)
        /// </summary>
        /// <param name="serialNumber">产品编号</param>
        /// <returns>测试数据列表</returns>
        public async Task<DbResponse<TestProductWithData>> QueryProductionData(string serialNumber)
        {
            using (var conn = await _dBService.GetConnection())
            {
                try
                {
                    // This lookup is an exact match on serial_number with no trimming, unlike the
                    // LIKE search in QueryProductionDataList.
                    var product = await conn.QueryFirstOrDefaultAsync<TestProduct>(@"SELECT id, serial_number AS SerialNumber 
                        FROM test_product 
                        WHERE serial_number = @sn", new { sn = serialNumber });
                    // An unknown product is reported here as QueryFailed, whereas
                    // GetProductTestCount reports it as a count of 0.
                    if (product == null)
                        return DbResponse<TestProductWithData>
                            .CreateError(DbErrorCode.QueryFailed, "产品不存在");

                    // Test records are ordered by start_time, newest first, and TestDatas keeps
                    // this order because the final Select projects mainDatas in sequence.
                    var mainDatas = (await conn.QueryAsync<TestData>(
                    @"SELECT 
                            id, guid_id AS GuidId,
                            product_id AS ProductId,
                            start_time AS StartTime,
                            test_time AS TestTime,
                            test_result AS TestResult,
                            station_number AS StationNumber
                        FROM test_data 
                        WHERE product_id = @productId
                        ORDER BY start_time DESC", new { productId = product.Id }))
                    .ToList();

                    // A product with no test records returns success with TestDatas left null
                    // rather than an empty list, since TestProductWithData gives that property no
                    // initial value.
                    if (!mainDatas.Any())
                        return DbResponse<TestProductWithData>
                            .CreateSuccess(new TestProductWithData { Product = product });

                    // 2. 查询上传状态
                    var uploadResults = await conn.QueryAsync<UploadResult>(
                        @"SELECT 
                            id,
                            product_id AS ProductId,
                            test_data_id AS TestDataId,
                            upload_time AS UploadTime
                        FROM upload_result
                        WHERE product_id = @productId", new { productId = product.Id });


                    // 3. 查询所有明细数据
                    var ids = mainDatas.Select(x => x.Id).ToList();

                    // Dapper expands IN @ids into one parameter per id, and ids is never empty
                    // here because the empty case returned above. The details of every test record
                    // come back in one query and are split up in memory below.
                    var allDetails = await conn.QueryAsync<TestDataDetail>(
                        @"SELECT 
                            id,
                            test_data_id AS TestDataId,
                            test_number AS TestNumber,
                            test_time AS TestTime,
                            test_item AS TestItem,
                            lower_limit AS LowerLimit,
                            upper_limit AS UpperLimit,
                            value_unit AS ValueUnit,
                            test_value AS TestValue,
                            test_result AS TestResult
                        FROM test_data_detail 
                        WHERE test_data_id IN @ids
                        ORDER BY test_data_id, test_number", new { ids = ids });


                    // Each test record is marked uploaded when any upload_result row carries its
                    // id. It gets the details whose TestDataId equals its id, sorted by
                    // TestNumber, and a record with no details gets an empty list.
                    return DbResponse<TestProductWithData>.CreateSuccess(new TestProductWithData
                    {
                        Product = product,
                        TestDatas = mainDatas.Select(m => new TestDataWithDetails
                        {
                            MainData = m,
                            IsUploaded = uploadResults.Any(u => u.TestDataId == m.Id),
                            Details = allDetails.Where(d => d.TestDataId == m.Id)
                                               .OrderBy(d => d.TestNumber)
                                               .ToList()
                        })
                        .ToList()
                    });
                }
                catch (Exception ex)
                {
                    return DbResponse<TestProductWithData>.CreateError(DbErrorCode.QueryFailed, ex.Message);
                }
            }
        }

        /// <summary>
        /// 添加测试数据
        /// </summary>
        /// <param name="testProductWithData">测试数据集合</param>
        /// <param name="testUpperLimit">最大测试次数 【值大于0即生效设置的值】</param>
        public async Task<DbResponse> AddTestData(TestProductWithData testProductWithData, 
            int testUpperLimit = -1)
        {
            // One connection carries one transaction for the product row, every test record, its
            // details and its queue row, so a failure anywhere leaves none of them stored.
            using (var conn = await _dBService.GetConnection())
            using (var transaction = conn.BeginTransaction())
            {
                try
                {
                    // Returning here leaves the transaction uncommitted, and disposing it at the
                    // end of the using block discards it; nothing has been written yet.
                    if (testProductWithData?.Product == null ||
                        testProductWithData.TestDatas == null)
                        return DbResponse.CreateError(
                            DbErrorCode.InvalidParameter, "测试数据不完整");

                    // 插入或获取产品ID
                    var productId = await conn.ExecuteScalarAsync<int>(
                        @"INSERT OR IGNORE INTO test_product (serial_number)
                            VALUES (@SerialNumber);
                            SELECT last_insert_rowid();",
                        new { testProductWithData.Product.SerialNumber },
                        transaction);
                    // 如果已存在，则查询ID
                    if (productId == 0)
                    {
                        // INSERT OR IGNORE inserts nothing when the serial number is already
                        // stored. last_insert_rowid() then reports 0, because this freshly opened
                        // connection has made no insert yet, so the existing id is looked up by
                        // serial number.
                        productId = await conn.ExecuteScalarAsync<int>(
                       @"SELECT id FROM test_product 
                                WHERE serial_number = @SerialNumber",
                            new { testProductWithData.Product.SerialNumber });
                    }

                    // The limit applies only when it is above 0; the default -1 and a value of 0
                    // both skip the check.
                    if(testUpperLimit > 0)
                    {
                        var testCount = await conn.ExecuteScalarAsync<int>(
                       @"SELECT COUNT(*) 
                            FROM test_data 
                            WHERE product_id = @pid",
                        new { pid = productId }
                    );
                        // The count covers only rows already stored. With limit 3 and 3 stored
                        // records the call is refused, but with limit 3, 2 stored records and a
                        // batch of 2, the check passes and 4 records end up stored.
                        if (testCount >= testUpperLimit)
                        {
                            // Rolling back also removes the product row if the INSERT OR IGNORE
                            // above has just created it.
                            transaction.Rollback();
                            return DbResponse.CreateError(DbErrorCode.InsertFailed, $"该产品测试次数已超过“{testUpperLimit}”次，已禁止继续测试");
                        }
                    }


                    // 插入测试数据
                    foreach (var testData in testProductWithData.TestDatas)
                    {
                        // 插入测试数据主表
                        var testDataId = await conn.ExecuteScalarAsync<int>(
                        @"INSERT INTO test_data 
                                (guid_id, product_id, start_time, test_time, test_result, station_number)
                                VALUES (@GuidId, @ProductId, @StartTime, @TestTime, @TestResult, @StationNumber);
                                SELECT last_insert_rowid();",
                        new
                        {
                            GuidId = Guid.NewGuid().ToString(),
                            ProductId = productId,
                            StartTime = testData.MainData.StartTime,
                            TestTime = testData.MainData.TestTime,
                            TestResult = testData.MainData.TestResult,
                            StationNumber = testData.MainData.StationNumber
                        }, transaction);
                        // 插入明细
                        var details = testData.Details.Select(d => new
                        {
                            TestDataId = testDataId,
                            d.TestNumber,
                            d.TestTime,
                            d.TestItem,
                            d.LowerLimit,
                            d.UpperLimit,
                            d.ValueUnit,
                            d.TestValue,
                            d.TestResult
                        }).ToList();
                        // testDataId is the rowid of the test_data row just inserted. That row was
                        // given a new Guid as guid_id and the resolved product id, not the values
                        // on MainData. Passing the list makes Dapper run this insert once per
                        // detail, and an empty Details list inserts no rows.
                        await conn.ExecuteAsync(
                        @"INSERT INTO test_data_detail 
                                    (test_data_id, test_time, test_number, test_item, lower_limit, 
                                     upper_limit, value_unit, test_value, test_result)
                                VALUES 
                                    (@TestDataId, @TestTime, @TestNumber, @TestItem, @LowerLimit,
                                     @UpperLimit, @ValueUnit, @TestValue, @TestResult)",
                            details, transaction);
                        // 添加到上传队列
                        await conn.ExecuteAsync(
                       @"INSERT INTO upload_queue 
                                    (product_id, test_data_id, create_time)
                                VALUES 
                                    (@ProductId, @TestDataId, @CreateTime)",
                      new
                      {
                          ProductId = productId,
                          TestDataId = testDataId,
                          CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                      }, transaction);
                    }
                    // Each stored test record also gets an upload_queue row with the local time as
                    // text, and all of these rows become visible together at this commit.
                    transaction.Commit();
                    return DbResponse.CreateSuccess("添加测试数据成功");
                }
                catch (Exception ex)
                {
                    // Undoes every row written so far by this call, including a newly created
                    // product row.
                    transaction.Rollback();
                    return DbResponse.CreateError(DbErrorCode.InsertFailed, "数据添加异常", ex);
                }
            }
        }

        /// <summary>
        /// 获取上传队列
        /// </summary>
        /// <returns>返回要上传的列表</returns>
        public async Task<DbResponse<List<UploadQueue>>> GetUploadQueue()
        {
            using (var conn = await _dBService.GetConnection())
            {
                try
                {
                    // Reads the whole queue in the order SQLite returns it, with no sorting or
                    // limit; each row's Id is what AddUploadResult later deletes by.
                    var queueData = (await conn.QueryAsync<UploadQueue>("SELECT * FROM upload_queue")).ToList();
                    return DbResponse<List<UploadQueue>>.CreateSuccess(queueData);
                }
                catch (Exception ex)
                {
                    return DbResponse<List<UploadQueue>>.CreateError(DbErrorCode.QueryFailed, ex.Message);
                }
            }
        }

        /// <summary>
        /// 添加测试数据上传状态
        /// </summary>
        /// <param name="uploadQueue">上传数据</param>
        public async Task<DbResponse> AddUploadResult(UploadQueue uploadQueue)
        {
            // The upload_result insert and the queue delete share one transaction, so either both
            // happen or neither does, and an entry that fails stays in upload_queue for
            // GetUploadQueue to read again.
            using (var conn = await _dBService.GetConnection())
            using (var transaction = conn.BeginTransaction())
            {
                try
                {
                    // 添加上传结果
                    await conn.ExecuteAsync(
                    @"INSERT INTO upload_result 
                        (product_id, test_data_id, upload_time) 
                        VALUES (@ProductId, @TestDataId, @UploadTime)",
                    new
                    {
                        ProductId = uploadQueue.ProductId,
                        TestDataId = uploadQueue.TestDataId,
                        UploadTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                    }, transaction);
                    // 完成上传队列
                    await conn.ExecuteAsync(
                    @"DELETE FROM upload_queue 
                            WHERE id = @Id",
                    new
                    {
                        Id = uploadQueue.Id
                    }, transaction);
                    // A queue Id that matches no row deletes nothing, and the call still commits
                    // and reports success with the upload_result row added.
                    transaction.Commit();
                    return DbResponse.CreateSuccess("上传结果更新成功");
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    return DbResponse.CreateError(DbErrorCode.InsertFailed, "上传结果更新异常", ex);
                }
            }
        }

    }
}
