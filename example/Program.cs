/*
 * Runs the SQLite-backed service end to end from the command line. It initializes a database file
 * in the given folder and stores one two-item test run per serial argument. It then prints run
 * counts, the product list and the upload queue, and shows the first serial's runs. Initialization
 * must succeed before any other call. Only the first queued entry is marked uploaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalriNia.DataBase;
using GalriNia.DataBase.Model;
using GalriNia.DataBase.Models;

namespace GalriNia.DataBase.Example
{
    /// <summary>
    /// 示例：dotnet run --project example -- &lt;数据库目录&gt; &lt;产品序列号&gt; [&lt;产品序列号&gt;...]
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // A folder and at least one serial number are required, so serialNumbers[0] further
            // down always exists.
            if (args.Length < 2)
            {
                Console.WriteLine("usage: dotnet run --project example -- <database folder> <serial number> [<serial number>...]");
                return 1;
            }
            IDBOperateService service = new SQLiteDBOperateService();
            // The creation script is read from Scripts beside the running binary, the same place
            // the tests use.
            var script = Path.Combine(AppContext.BaseDirectory, "Scripts", "CreateDB.sql");
            var init = await service.InitializeDB(args[0], "test.db", script);
            Console.WriteLine($"InitializeDB: {init.Success} {init.Message}");
            // Every later call depends on the database that InitializeDB creates or opens, so a
            // failure ends with exit code 1.
            if (!init.Success)
            {
                return 1;
            }

            var serialNumbers = args.Skip(1).ToList();
            foreach (var serialNumber in serialNumbers)
            {
                // The second argument caps stored runs per product. The tests show a third run for
                // one serial refused with InsertFailed, so a serial repeated more than twice
                // prints a failure instead of throwing.
                var add = await service.AddTestData(new TestProductWithData
                {
                    Product = new TestProduct { SerialNumber = serialNumber },
                    TestDatas = new List<TestDataWithDetails>
                    {
                        new TestDataWithDetails
                        {
                            MainData = new TestData { StartTime = DateTime.Now, TestTime = 3, TestResult = "PASS", StationNumber = "ST01" },
                            Details = new List<TestDataDetail>
                            {
                                new TestDataDetail { TestNumber = 1, TestTime = 1, TestItem = "Voltage", LowerLimit = "4.8", UpperLimit = "5.2", ValueUnit = "V", TestValue = "5.01", TestResult = "PASS" },
                                new TestDataDetail { TestNumber = 2, TestTime = 2, TestItem = "Current", LowerLimit = "0.1", UpperLimit = "0.5", ValueUnit = "A", TestValue = "0.32", TestResult = "PASS" }
                            }
                        }
                    }
                }, 2);
                Console.WriteLine($"AddTestData {serialNumber}: {add.Success} {add.Message}");
            }

            // Distinct keeps a repeated serial from printing its count twice. A reopened folder
            // keeps its runs, so the count also includes runs stored by earlier invocations.
            foreach (var serialNumber in serialNumbers.Distinct())
            {
                var count = await service.GetProductTestCount(serialNumber);
                Console.WriteLine($"GetProductTestCount {serialNumber}: {count.Data}");
            }

            var list = await service.QueryProductionDataList(new TestProductQuery());
            // Data carries both the page of products and TotalCount. The null-conditional
            // fallbacks let a failed query print blank fields instead of throwing.
            Console.WriteLine($"QueryProductionDataList: {list.Success} TotalCount={list.Data?.TotalCount} [{string.Join(", ", list.Data?.Select(p => p.SerialNumber) ?? new string[0])}]");

            var queue = await service.GetUploadQueue();
            Console.WriteLine($"GetUploadQueue: {queue.Success} {queue.Message}");
            foreach (var entry in queue.Data ?? new List<UploadQueue>())
            {
                Console.WriteLine($"  Id={entry.Id} ProductId={entry.ProductId} TestDataId={entry.TestDataId} CreateTime={entry.CreateTime:yyyy-MM-dd HH:mm:ss}");
            }
            // Uploading an entry removes it from later queue reads and sets IsUploaded on that run
            // in the query below.
            if (queue.Data?.Count > 0)
            {
                var upload = await service.AddUploadResult(queue.Data[0]);
                Console.WriteLine($"AddUploadResult Id={queue.Data[0].Id}: {upload.Success} {upload.Message}");
            }

            // Runs come back newest start time first, and each run's items are ordered by
            // TestNumber.
            var data = await service.QueryProductionData(serialNumbers[0]);
            Console.WriteLine($"QueryProductionData {serialNumbers[0]}: {data.Success} {data.Message}");
            foreach (var run in data.Data?.TestDatas ?? new List<TestDataWithDetails>())
            {
                Console.WriteLine($"  run {run.MainData.Id} {run.MainData.StartTime:yyyy-MM-dd HH:mm:ss} {run.MainData.TestResult} IsUploaded={run.IsUploaded}");
                foreach (var detail in run.Details)
                {
                    Console.WriteLine($"    {detail.TestNumber} {detail.TestItem} {detail.TestValue} {detail.ValueUnit} [{detail.LowerLimit}, {detail.UpperLimit}] {detail.TestResult}");
                }
            }
            return 0;
        }
    }
}
