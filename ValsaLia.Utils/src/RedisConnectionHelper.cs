/*
 * Creates and reuses StackExchange.Redis connections. Instance lazily builds one shared
 * multiplexer from DefaultConnectionString. GetConnectionMultiplexer keeps one multiplexer per
 * connection string in a concurrent dictionary, separate from Instance. Every new multiplexer is
 * wired to handlers that report connection and cluster events, mostly through WebLogHelper.
 */
using StackExchange.Redis;
using System;
using System.Collections.Concurrent;

namespace ValsaLia.Utils
{
    /// <summary>
    /// Redis连接帮助类
    /// </summary>
    public static class RedisConnectionHelper
    {
        private static readonly ConcurrentDictionary<string, ConnectionMultiplexer> ConnectionCache = new ConcurrentDictionary<string, ConnectionMultiplexer>();
        private static readonly object locker = new object();
        private static ConnectionMultiplexer _instance = null;
        /// <summary>
        /// Must be set before Instance is first read. Later changes do not replace an instance
        /// already created.
        /// </summary>
        public static string DefaultConnectionString;

        public static ConnectionMultiplexer Instance
        {
            get
            {
                // The unlocked test skips the lock once the instance exists. The second test
                // inside the lock keeps two threads that both saw null from connecting twice.
                if (_instance == null)
                {
                    lock (locker)
                    {
                        if (_instance == null)
                        {
                            _instance = GetManager(DefaultConnectionString);
                        }
                    }
                }
                return _instance;
            }
        }

        public static ConnectionMultiplexer GetConnectionMultiplexer(string connectionString)
        {
            // Keys are the exact connection strings, so strings that differ only in spacing or
            // option order get separate multiplexers.
            if (!ConnectionCache.ContainsKey(connectionString))
            {
                ConnectionCache[connectionString] = GetManager(connectionString);
            }
            return ConnectionCache[connectionString];
        }


        private static ConnectionMultiplexer GetManager(string connectionString)
        {

            // Connect blocks until the initial connection attempt finishes.
            var connect = ConnectionMultiplexer.Connect(connectionString);

            //注册如下事件
            connect.ConnectionFailed += MuxerConnectionFailed;
            // The handlers are attached before the multiplexer is returned, so its later
            // connection and cluster events are logged.
            connect.ConnectionRestored += MuxerConnectionRestored;
            connect.ErrorMessage += MuxerErrorMessage;
            connect.ConfigurationChanged += MuxerConfigurationChanged;
            connect.HashSlotMoved += MuxerHashSlotMoved;
            connect.InternalError += MuxerInternalError;

            return connect;
        }




        #region 事件

        private static void MuxerConfigurationChanged(object sender, EndPointEventArgs e)
        {
            // These handlers use the WebLogHelper overload that posts to the web API, with empty
            // token, url and ip.
            WebLogHelper.Add(WebLogTypeEnum.ElseLog, "Redis/MuxerConfigurationChanged配置更改: " + e.EndPoint, "", "", "");
        }
        /// <summary>
        /// 发生错误时
        /// </summary>
        private static void MuxerErrorMessage(object sender, RedisErrorEventArgs e)
        {
            WebLogHelper.Add(WebLogTypeEnum.ErrorLog, "Redis/MuxerErrorMessage出现错误: " + e.Message, "", "", "");
        }
        /// <summary>
        /// 重新建立连接之前的错误
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void MuxerConnectionRestored(object sender, ConnectionFailedEventArgs e)
        {
            WebLogHelper.Add(WebLogTypeEnum.ErrorLog, string.Format("Redis/MuxerConnectionRestored重新连接错误:{0}", e.EndPoint), "", "", "");

        }
        /// <summary>
        /// 连接失败
        /// </summary>
        private static void MuxerConnectionFailed(object sender, ConnectionFailedEventArgs e)
        {
            WebLogHelper.Add(WebLogTypeEnum.ErrorLog, "Redis/ConnectionFailed连接失败:  重新连接：Endpoint failed: " + e.EndPoint + ", "
                                + e.FailureType + (e.Exception == null ? "" : (", " + e.Exception.Message)), "", "", "");
        }
        /// <summary>
        /// 重定向键时
        /// </summary>
        private static void MuxerHashSlotMoved(object sender, HashSlotMovedEventArgs e)
        {
            WebLogHelper.Add(WebLogTypeEnum.ElseLog, "Redis/HashSlotMoved更改集群: NewEndPoint" + e.NewEndPoint + ", OldEndPoint" + e.OldEndPoint, "", "", "");
        }
        /// <summary>
        /// redis类库错误
        /// </summary>
        private static void MuxerInternalError(object sender, InternalErrorEventArgs e)
        {
            // Internal library errors go only to the console, not to WebLogHelper.
            Console.WriteLine("InternalError:Message" + e.Exception.Message);
        }

        #endregion
    }
}
