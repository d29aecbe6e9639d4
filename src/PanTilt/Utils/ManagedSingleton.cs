/*
 * Gives each derived type T a single, lazily created, process-wide instance. It is built on the
 * first read of Instance, under Lazy's thread-safe mode, and then Initialize runs once. The base
 * constructor hooks Dispose to domain unload and process exit. _disposed is static for each T, so
 * after any Dispose, Instance throws ObjectDisposedException for the rest of the process.
 */
using System;
using System.Threading;

namespace PanTilt.Utils
{
    /// <summary>
    /// 单例模式：该类型为 C# 版 抽象类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class ManagedSingleton<T> : IDisposable where T : class, new()
    {
        /// <summary>
        /// The cast gives null when T does not derive from ManagedSingleton&lt;T&gt;, and
        /// Initialize is then skipped. With ExecutionAndPublication only one thread runs this
        /// factory, and an exception it throws is cached and rethrown on later reads.
        /// </summary>
        private static readonly Lazy<T> _lazyInstance = new Lazy<T>(() => { T instance = new T(); (instance as ManagedSingleton<T>)?.Initialize(); return instance; }, LazyThreadSafetyMode.ExecutionAndPublication);   // 创建后调用一次子类的初始化
        private static bool _disposed = false; // 在构造函数中注册进程关闭或者AppDomin卸载时的事件处理程序，以便在需要时进行资源释放


        /// <summary>
        /// 全局单实例 使用：Singleton.Instance
        /// </summary>
        public static T Instance
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(typeof(T).Name);

                return _lazyInstance.Value;
            }
        }


        /// <summary>
        /// 构造函数声明为Protected，防止被外部直接实例化
        /// 采用懒加载，将对象赋值转移到属性 Singleton.Instance
        /// </summary>
        protected ManagedSingleton()
        {
            // These handlers are added on every construction, and the delegates keep the object
            // reachable until the domain goes away.
            AppDomain.CurrentDomain.DomainUnload += (s, e) => Dispose();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Dispose();
        }

        /// <summary>
        /// 子类可选实现：一般用来写业务逻辑的初始化
        /// </summary>
        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// 释放资源，子类可重写
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The guard makes repeated calls from the exit events, user code or the finalizer run
            // the body only once per T.
            if (!_disposed)
            {
                if (disposing)
                {
                    // 在需要时，释放托管资源或其他未托管的资源
                }

                _disposed = true;
            }
        }


        /// <summary>
        /// 实现 IDisposable 接口的 Dispose 方法
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // Stops the finalizer from calling Dispose(false) again after an explicit disposal.
            GC.SuppressFinalize(this);//告诉垃圾收集器某个对象不需要调用其析构函数。
        }

        /// <summary>
        /// 类的析构函数
        /// </summary>
        ~ManagedSingleton()
        {
            Dispose(false);
        }

    }
}
