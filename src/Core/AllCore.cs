using SqlSugar;

namespace ZENDARIX.Dingtalk.Core
{
    public class AllCore
    {
        /// <summary>
        /// 启动时由 Program 从 appsettings.json 的 ConnectionStrings:Default 设置
        /// </summary>
        public static string ConnectionString { get; set; }

        /// <summary>
        /// 每次使用新建一个 SQLite 数据库上下文
        /// </summary>
        public static SqlSugarClient sqlContext
        {
            get
            {
                return new SqlSugarClient(new ConnectionConfig
                {
                    ConnectionString = ConnectionString,
                    DbType = DbType.Sqlite,
                    IsAutoCloseConnection = true
                });
            }
        }
    }
}
