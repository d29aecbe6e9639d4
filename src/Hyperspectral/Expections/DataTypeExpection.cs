/*
 * Exception type whose two constructors create it with no message or pass a given message to
 * Exception.
 */
using System;

namespace Hyperspectral.Expections
{
    /// <summary>
    /// 数据类型错误
    /// </summary>
    public class DataTypeExpection : Exception
    {
        public DataTypeExpection() { }

        public DataTypeExpection(string message) : base(message) { }
    }
}
