using System;

namespace GalriNia.DataBase
{
    /// <summary>
    /// 数据库操作响应模型（带数据负载）
    /// </summary>
    /// <typeparam name="T">响应数据类型</typeparam>
    public class DbResponse<T>
    {
        /// <summary>
        /// 数据库操作错误码
        /// </summary>
        private DbErrorCode _errorCode;
        /// <summary>
        /// 备用文本消息
        /// </summary>
        private string _message;
        /// <summary>
        /// 影响行数
        /// </summary>
        private int _affectedRows;
        /// <summary>
        /// 异常信息
        /// </summary>
        private Exception _exception;
        /// <summary>
        /// 返回的数据
        /// </summary>
        private T _data;
        /// <summary>
        /// 操作状态枚举的错误码（0成功/小于0的各种失败）
        /// </summary>
        public DbErrorCode ErrorCode
        {
            // Success compares against this value alone, so every other code, including the
            // default UnknownError, counts as failure.
            get { return _errorCode; }
            set { _errorCode = value; }
        }
        /// <summary>
        /// 操作是否成功
        /// </summary>
        public bool Success => this.ErrorCode == DbErrorCode.Success;
        /// <summary>
        /// 备用文本信息（建议详细描述）
        /// </summary>
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        /// <summary>
        /// 操作错误信息（若无则返回空字符串）
        /// </summary>
        public string ErrorMessage => this.ErrorCode.GetDescription();

        /// <summary>
        /// 受影响的行数
        /// </summary>
        public int AffectedRows
        {
            get { return _affectedRows; }
            set { _affectedRows = value; }
        }
        /// <summary>
        /// 捕获的异常对象（若无则为null）
        /// </summary>
        public Exception Exception
        {
            get { return _exception; }
            set { _exception = value; }
        }

        /// <summary>
        /// 响应返回的数据对象
        /// </summary>
        public T Data
        {
            get { return _data; }
            set { _data = value; }
        }

        /// <summary>
        /// 初始化响应模型
        /// </summary>
        public DbResponse()
        {
            // Starts as UnknownError so a response built without the factory methods reports
            // failure until ErrorCode is set.
            this.ErrorCode = DbErrorCode.UnknownError;
            this.Message = string.Empty;
            this.AffectedRows = 0;
            this.Exception = null;
            this.Data = default(T);
        }

        /// <summary>
        /// 快速创建成功响应（带数据）
        /// </summary>
        /// <param name="data">返回数据</param>
        /// <param name="message">成功描述（可选）</param>
        /// <param name="affectedRows">受影响行数（可选，用于增/删/改）</param>
        /// <returns>成功的数据库响应</returns>
        public static DbResponse<T> CreateSuccess(T data, string message = null, int affectedRows = 0)
        {
            // Message falls back to the Description of Success, or its enum name when it has none;
            // Data is stored as given, including null.
            return new DbResponse<T>
            {
                ErrorCode = DbErrorCode.Success,
                Message = message ?? DbErrorCode.Success.GetDescription(), // 默认描述
                AffectedRows = affectedRows,
                Data = data
            };
        }

        /// <summary>
        /// 快速创建失败响应（带数据）
        /// </summary>
        /// <param name="errorCode">错误码</param>
        /// <param name="message">失败描述（可选）</param>
        /// <param name="ex">捕获的异常（可选）</param>
        /// <returns>失败的数据库响应</returns>
        public static DbResponse<T> CreateError(DbErrorCode errorCode, string message = null, Exception ex = null)
        {
            // On failure Data is always default(T), and Message falls back to the error code's
            // Description or enum name.
            return new DbResponse<T>
            {
                ErrorCode = errorCode,
                Message = message ?? errorCode.GetDescription(), // 默认描述
                Exception = ex,
                Data = default(T)
            };
        }
    }

    /// <summary>
    /// 数据库操作响应模型（无数据负载）
    /// </summary>
    public class DbResponse : DbResponse<Object>
    {
        /// <summary>
        /// 描述：创建成功响应（无数据）
        /// </summary>
        /// <param name="message">描述（可选）</param>
        /// <param name="affectedRows">受影响行数（可选）</param>
        /// <returns>成功的数据库响应</returns>
        public static DbResponse CreateSuccess(string message = null, int affectedRows = 0)
        {
            // Data is left at its null default; only ErrorCode, Message and AffectedRows are set.
            return new DbResponse
            {
                ErrorCode = DbErrorCode.Success,
                Message = message ?? DbErrorCode.Success.GetDescription(), // 默认描述
                AffectedRows = affectedRows
            };
        }

        /// <summary>
        /// 创建失败响应（无数据）
        /// </summary>
        /// <param name="errorCode">错误码</param>
        /// <param name="message">失败描述（可选）</param>
        /// <param name="ex">捕获的异常（可选）</param>
        /// <returns>失败的数据库响应</returns>
        public static DbResponse CreateError(DbErrorCode errorCode, string message = null, Exception ex = null)
        {
            // On failure AffectedRows stays 0 and Data stays null; the caught exception, if any,
            // is kept on Exception.
            return new DbResponse
            {
                ErrorCode = errorCode,
                Message = message ?? errorCode.GetDescription(), // 默认描述
                Exception = ex
            };
        }
    }
}
