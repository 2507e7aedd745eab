/*
 * Builds a throwaway SQLite file from the schema script and points the static
 * AllCore.ConnectionString at it. Insert writes anonymous objects, using their property names as
 * both column names and @parameters. Controller<T> gives a controller whose HttpContext.User
 * carries a Name claim equal to the PsnNum. Each new TestDb replaces the shared static connection
 * string, so the assembly attribute disables parallel tests to keep one test's database from being
 * swapped under another.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.Sqlite;
using Xunit;
using ZENDARIX.Dingtalk.Core;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ralrolix.OS.WebApi.Tests
{
    /// <summary>
    /// 由 src/schema.sql 建立的临时 SQLite 数据库，并设为 AllCore 的连接
    /// </summary>
    public class TestDb
    {
        private readonly string _connectionString;

        public TestDb()
        {
            var path = Path.Combine(Path.GetTempPath(), "crm_test_" + Guid.NewGuid().ToString("N") + ".db");
            _connectionString = "Data Source=" + path;
            AllCore.ConnectionString = _connectionString;
            // The schema script is found five directories above the test output folder.
            Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../../src/schema.sql")), null);
        }

        public TestDb Insert(string table, object row)
        {
            var names = row.GetType().GetProperties().Select(p => p.Name).ToList();
            Execute("INSERT INTO " + table + " (" + string.Join(", ", names) + ") VALUES (" + string.Join(", ", names.Select(n => "@" + n)) + ")", row);
            return this;
        }

        /// <summary>
        /// 以 psnNum 登录的控制器，与程序中一样通过 HttpContext.User 取得当前用户
        /// </summary>
        public static T Controller<T>(string psnNum) where T : ControllerBase, new()
        {
            var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, psnNum) }, "Bearer");
            return new T { ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext { User = new ClaimsPrincipal(identity) } } };
        }

        private void Execute(string sql, object row)
        {
            using (var connection = new SqliteConnection(_connectionString))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = sql;
                foreach (var property in row?.GetType().GetProperties() ?? new System.Reflection.PropertyInfo[0])
                {
                    // Null property values are sent as DBNull, so the column stores SQL NULL. The
                    // schema script passes no row and so gets no parameters.
                    command.Parameters.AddWithValue("@" + property.Name, property.GetValue(row) ?? DBNull.Value);
                }
                command.ExecuteNonQuery();
            }
        }
    }
}
