/*
 * Tests the SQLite service against a fresh database folder per test. Helpers build products and
 * runs, and NewService initializes the database and asserts success. Each test checks stored
 * results through the service's own query methods. Together the tests pin down reopening and retry
 * after a failed initialization, input validation and the per-product run cap, and the ordering of
 * runs and items. They also cover paged substring search and how the upload queue drains when a
 * run is marked uploaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalriNia.DataBase;
using GalriNia.DataBase.Model;
using GalriNia.DataBase.Models;
using Xunit;

namespace GalriNia.DataBase.Tests
{
    /// <summary>
    /// SQLiteDBOperateService 的测试，每个测试使用新的数据库目录
    /// </summary>
    public class SQLiteDBOperateServiceTests
    {
        /// <summary>
        /// 随库发布的建库脚本
        /// </summary>
        static readonly string ScriptPath = Path.Combine(AppContext.BaseDirectory, "Scripts", "CreateDB.sql");

        /// <summary>
        /// A new GUID folder per call keeps each test's database file separate.
        /// </summary>
        static string NewFolder() => Path.Combine(Path.GetTempPath(), "galrinia-tests", Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Passing an existing folder reopens that database instead of starting empty.
        /// </summary>
        static async Task<SQLiteDBOperateService> NewService(string folder = null)
        {
            var service = new SQLiteDBOperateService();
            var response = await service.InitializeDB(folder ?? NewFolder(), "test.db", ScriptPath);
            Assert.True(response.Success, response.Message);
            return service;
        }

        /// <summary>
        /// 一次测试，明细按给出的测试顺序生成
        /// </summary>
        static TestDataWithDetails Run(int hour, params int[] testNumbers) => new TestDataWithDetails
        {
            MainData = new TestData { StartTime = new DateTime(2026, 1, 1, hour, 0, 0), TestTime = 5, TestResult = "PASS", StationNumber = "ST" + hour },
            Details = testNumbers.Select(n => new TestDataDetail { TestNumber = n, TestItem = "item" + n, TestValue = n.ToString(), TestResult = "PASS" }).ToList()
        };

        static TestProductWithData Product(string serialNumber, params TestDataWithDetails[] runs) => new TestProductWithData
        {
            Product = new TestProduct { SerialNumber = serialNumber },
            TestDatas = runs.ToList()
        };

        [Fact]
        public async Task InitializeDB_CreatesDatabaseOnce_AndReportsMissingScript()
        {
            var folder = NewFolder();
            var service = await NewService(folder);
            Assert.True(File.Exists(Path.Combine(folder, "test.db")));
            Assert.True((await service.AddTestData(Product("SN1", Run(1, 1)))).Success);

            // A second service on the same folder still sees SN1's run, so initialization does not
            // clear an existing database.
            var again = await NewService(folder);
            Assert.Equal(1, (await again.GetProductTestCount("SN1")).Data);

            var failedFolder = NewFolder();
            // A missing script path fails with DBConnectionError. A later initialization of that
            // same folder with the real script still succeeds, so the failed attempt does not
            // block a retry.
            var missing = await new SQLiteDBOperateService().InitializeDB(failedFolder, "test.db", Path.Combine(folder, "none.sql"));
            Assert.False(missing.Success);
            Assert.Equal(DbErrorCode.DBConnectionError, missing.ErrorCode);
            var retried = await NewService(failedFolder);
            Assert.True((await retried.AddTestData(Product("SN1", Run(1, 1)))).Success);
        }

        [Fact]
        public async Task AddTestData_ThenQueryProductionData_ReturnsRunsWithItemsInOrder()
        {
            var service = await NewService();
            // Runs and items go in unsorted: the hour-8 run has items 3, 1, 2, and the hour-9 run
            // has items 2, 1.
            Assert.True((await service.AddTestData(Product("SN1", Run(8, 3, 1, 2), Run(9, 2, 1)))).Success);

            var response = await service.QueryProductionData("SN1");
            Assert.True(response.Success, response.Message);
            Assert.Equal("SN1", response.Data.Product.SerialNumber);
            // Runs return newest StartTime first, so hour 9 precedes hour 8. Items come back
            // sorted by TestNumber whatever their insert order.
            Assert.Equal(new[] { "ST9", "ST8" }, response.Data.TestDatas.Select(r => r.MainData.StationNumber));
            Assert.Equal(new DateTime(2026, 1, 1, 9, 0, 0), response.Data.TestDatas[0].MainData.StartTime);
            Assert.Equal(new[] { 1, 2 }, response.Data.TestDatas[0].Details.Select(d => d.TestNumber));
            Assert.Equal(new[] { "item1", "item2", "item3" }, response.Data.TestDatas[1].Details.Select(d => d.TestItem));
            Assert.All(response.Data.TestDatas, r => Assert.False(r.IsUploaded));

            var unknown = await service.QueryProductionData("SN2");
            // An unknown serial is a QueryFailed error here, whereas GetProductTestCount succeeds
            // with zero.
            Assert.Equal(DbErrorCode.QueryFailed, unknown.ErrorCode);
        }

        [Fact]
        public async Task AddTestData_RefusesInvalidInput_AndRunsOverTheCap()
        {
            var service = await NewService();
            // A product with a null Product object is rejected as InvalidParameter.
            Assert.Equal(DbErrorCode.InvalidParameter, (await service.AddTestData(new TestProductWithData { TestDatas = new List<TestDataWithDetails>() })).ErrorCode);

            Assert.True((await service.AddTestData(Product("SN1", Run(1, 1)), 2)).Success);
            Assert.True((await service.AddTestData(Product("SN1", Run(2, 1)), 2)).Success);
            // With a cap of 2, the third run for SN1 fails with InsertFailed and the stored count
            // stays at 2.
            Assert.Equal(DbErrorCode.InsertFailed, (await service.AddTestData(Product("SN1", Run(3, 1)), 2)).ErrorCode);
            Assert.Equal(2, (await service.GetProductTestCount("SN1")).Data);

            var broken = Run(5, 1);
            broken.Details = null;
            // A run whose Details is null fails the whole call. Neither SN2 nor its valid hour-4
            // run is stored, and the queue still holds only SN1's two runs.
            Assert.Equal(DbErrorCode.InsertFailed, (await service.AddTestData(Product("SN2", Run(4, 1), broken))).ErrorCode);
            Assert.Equal(DbErrorCode.QueryFailed, (await service.QueryProductionData("SN2")).ErrorCode);
            Assert.Equal(2, (await service.GetUploadQueue()).Data.Count);
        }

        [Fact]
        public async Task GetProductTestCount_CountsRuns_AndUnknownSerialIsZero()
        {
            var service = await NewService();
            // Counts accumulate across calls for one serial: 2 plus 1 gives 3, and calls without a
            // cap argument accept the third run.
            await service.AddTestData(Product("SN1", Run(1, 1), Run(2, 1)));
            await service.AddTestData(Product("SN1", Run(3, 1)));

            Assert.Equal(3, (await service.GetProductTestCount("SN1")).Data);
            var unknown = await service.GetProductTestCount("SN2");
            Assert.True(unknown.Success);
            Assert.Equal(0, unknown.Data);
        }

        [Fact]
        public async Task QueryProductionDataList_PagesMatchesNewestFirst()
        {
            var service = await NewService();
            foreach (var serialNumber in new[] { "AX-1", "B-1", "AX-2", "AX-3" })
            {
                await service.AddTestData(Product(serialNumber, Run(1, 1)));
            }

            // The filter is trimmed and matched as a substring, so " X- " hits AX-1, AX-2 and AX-3
            // but not B-1, giving TotalCount 3. With two per page and pages counted from 1, page 2
            // holds only the oldest match, AX-1.
            var page = await service.QueryProductionDataList(new TestProductQuery { SerialNumber = " X- ", PageSize = 2, PageIndex = 2 });
            Assert.True(page.Success, page.Message);
            Assert.Equal(3, page.Data.TotalCount);
            Assert.Equal(new[] { "AX-1" }, page.Data.Select(p => p.SerialNumber));

            // No match is a success with an empty page and TotalCount 0, not an error.
            var none = await service.QueryProductionDataList(new TestProductQuery { SerialNumber = "Z" });
            Assert.True(none.Success);
            Assert.Empty(none.Data);
            Assert.Equal(0, none.Data.TotalCount);

            // A page size of 0 is refused as InvalidParameter.
            Assert.Equal(DbErrorCode.InvalidParameter, (await service.QueryProductionDataList(new TestProductQuery { PageSize = 0 })).ErrorCode);
        }

        [Fact]
        public async Task UploadQueue_RecordsUploadOfOneRun()
        {
            var service = await NewService();
            // One second of slack on each side absorbs clock resolution when checking CreateTime.
            var before = DateTime.Now.AddSeconds(-1);
            await service.AddTestData(Product("SN1", Run(1, 1), Run(2, 1)));
            var product = (await service.QueryProductionData("SN1")).Data;
            // Sorting the ids lets the comparison ignore the order in which either list is
            // returned.
            var runIds = product.TestDatas.Select(r => r.MainData.Id).OrderBy(id => id).ToList();

            var queue = (await service.GetUploadQueue()).Data;
            // Every stored run gets exactly one queue entry, tied to its product's id.
            Assert.Equal(runIds, queue.Select(q => q.TestDataId).OrderBy(id => id));
            Assert.All(queue, q => Assert.Equal(product.Product.Id, q.ProductId));
            Assert.All(queue, q => Assert.InRange(q.CreateTime, before, DateTime.Now.AddSeconds(1)));

            var uploaded = queue.First(q => q.TestDataId == runIds[0]);
            var response = await service.AddUploadResult(uploaded);
            Assert.True(response.Success, response.Message);
            // Uploading one run removes only its queue entry and sets IsUploaded on that run
            // alone.
            Assert.Equal(new[] { runIds[1] }, (await service.GetUploadQueue()).Data.Select(q => q.TestDataId));
            var runs = (await service.QueryProductionData("SN1")).Data.TestDatas;
            Assert.Equal(new[] { runIds[0] }, runs.Where(r => r.IsUploaded).Select(r => r.MainData.Id));
        }
    }
}
