/*
 * Forwards provider events to a Microsoft.Extensions.Logging factory that is reached only through
 * reflection, so the provider needs no compile-time reference to that library. UseLoggerFactory
 * resolves the logging types by name and creates one logger per event category. It keeps only the
 * loggers enabled at each category's level and publishes them, with two compiled delegates, as one
 * immutable context. IsEnabled and LogEvent read that context once per call from a volatile field,
 * so a replacement or a null factory affects later calls without locking readers.
 */
using System;
using System.Data.Common;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Reflection.Emit;
using System.Linq.Expressions;

namespace Sap.Data.Hana
{
    /// <summary>
    /// Provides logging functionality for the Hana Provider
    /// </summary>
    public static class HanaLogging
    {
        /// <summary>
        /// Serializes UseLoggerFactory calls so two setups cannot interleave their writes to
        /// _ctorEventId and _LoggingContext; readers never take it.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Shared by all categories and incremented atomically per LogEvent; Interlocked.Increment
        /// wraps from int.MaxValue to int.MinValue rather than throwing.
        /// </summary>
        private static int _eventId = 0;
        private static ConstructorInfo _ctorEventId = null;
        /// <summary>
        /// Null means logging is off. Volatile so a context published by UseLoggerFactory is seen
        /// by other threads; readers copy it to a local and use that one snapshot for the whole
        /// call.
        /// </summary>
        private static volatile HanaLoggingContext _LoggingContext = null;

        /// <summary>
        /// Sets up logging in an application that uses Microsoft.Extensions.Logging.ILoggerFactory
        /// </summary>
        /// <param name="factory">
        /// An ILoggerFactory object that provides a Logger instance.
        /// </param>
        public static void UseLoggerFactory(object factory)
        {
            lock (_lock)
            {
                if (factory == null)
                {
                    _LoggingContext = null;
                    return;
                }

                // Null when Microsoft.Extensions.Logging.Abstractions cannot be resolved, which is
                // reported the same way as a factory of the wrong type.
                Type loggerFactory = GetType("ILoggerFactory");
                if (loggerFactory == null || !loggerFactory.IsAssignableFrom(factory.GetType()))
                {
                    throw new ArgumentException("The provided factory must implement ILoggerFactory.", "factory");
                }

                // Resolved before CreateLogger is looked up, so it is set even when setup then
                // returns early and leaves any previous context in place.
                _ctorEventId = GetType("EventId").GetConstructor(new Type[] { typeof(int), typeof(string) });

                Type factoryType = factory.GetType();
                MethodInfo loggerFactoryCreateLogger = factoryType.GetMethod("CreateLogger", new Type[] { typeof(string) });
                if (loggerFactoryCreateLogger == null)
                    return;

                object functionLogger = loggerFactoryCreateLogger.Invoke(factory, new object[] { "Sap.Data.Hana.Function" });
                object propertyLogger = loggerFactoryCreateLogger.Invoke(factory, new object[] { "Sap.Data.Hana.Property" });
                object exceptionLogger = loggerFactoryCreateLogger.Invoke(factory, new object[] { "Sap.Data.Hana.Exception" });
                object poolingLogger = loggerFactoryCreateLogger.Invoke(factory, new object[] { "Sap.Data.Hana.Pooling" });

                // Both delegates are compiled against the function logger's concrete type and
                // reused for all four loggers.
                IsEnabledDelegate isEnabledDel = CreateIsEnabledDelegate(functionLogger);
                LogDelegate logDel = CreateLogDelegate(functionLogger);
                // Each category is tested once, at its own fixed level; a disabled logger becomes
                // null so IsEnabled reports the category off without calling the logger again, and
                // it stays off until UseLoggerFactory runs again. The int value of HanaLogLevel is
                // passed on as LogLevel, so the two enumerations must share numbering.
                if (!isEnabledDel(functionLogger, (int)HanaLogLevel.Debug)) functionLogger = null;
                if (!isEnabledDel(propertyLogger, (int)HanaLogLevel.Debug)) propertyLogger = null;
                if (!isEnabledDel(exceptionLogger, (int)HanaLogLevel.Error)) exceptionLogger = null;
                if (!isEnabledDel(poolingLogger, (int)HanaLogLevel.Information)) poolingLogger = null;

                // Publishing one new object in a single write means readers see either the old
                // loggers and delegates or the new ones, never a mix.
                _LoggingContext = new HanaLoggingContext(functionLogger, propertyLogger, exceptionLogger, poolingLogger, isEnabledDel, logDel);
            }
        }

        internal static bool IsEnabled(HanaEventType eventType)
        {
            HanaLoggingContext context = _LoggingContext;
            if (context == null)
                return false;

            // A null logger means the category failed its level test at setup; unknown event types
            // count as disabled.
            switch (eventType)
            {
                case HanaEventType.Function:
                    return context.FunctionLogger != null;
                case HanaEventType.Property:
                    return context.PropertyLogger != null;
                case HanaEventType.Exception:
                    return context.ExceptionLogger != null;
                case HanaEventType.Pooling:
                    return context.PoolingLogger != null;
                default:
                    return false;
            }
        }

        internal static void LogEvent(HanaEventType eventType, string message)
                => LogEvent(eventType, message, null);

        internal static void LogEvent(HanaEventType eventType, string message, Exception ex)
        {
            HanaLoggingContext context = _LoggingContext;
            if (context == null)
                return;

            // The id is taken before the category switch, so an unrecognized event type still uses
            // up a number. Example: three events in a row get ids 1, 2 and 3 whatever their
            // categories.
            int id = Interlocked.Increment(ref _eventId);
            object eventId = _ctorEventId.Invoke(new object[] { id, "" });

            // Levels match those tested in UseLoggerFactory. Only the Exception category passes
            // the exception on, and no category supplies message arguments.
            switch (eventType)
            {
                case HanaEventType.Function:
                    context.Log(context.FunctionLogger, HanaLogLevel.Debug, eventId, null, message, null);
                    break;
                case HanaEventType.Property:
                    context.Log(context.PropertyLogger, HanaLogLevel.Debug, eventId, null, message, null);
                    break;
                case HanaEventType.Pooling:
                    context.Log(context.PoolingLogger, HanaLogLevel.Information, eventId, null, message, null);
                    break;
                case HanaEventType.Exception:
                    context.Log(context.ExceptionLogger, HanaLogLevel.Error, eventId, ex, message, null);
                    break;
            }
        }

        /// <summary>
        /// Builds (object logger, int level) =&gt; ((T)logger).IsEnabled((LogLevel)level) once, so
        /// each check is a direct call instead of a reflection Invoke.
        /// </summary>
        private static IsEnabledDelegate CreateIsEnabledDelegate(object logger)
        {
            Type logLevel = GetType("LogLevel");
            MethodInfo isEnabled = logger.GetType().GetMethod("IsEnabled", new Type[] { logLevel });
            // Without a matching IsEnabled, every category tests false and is switched off in
            // UseLoggerFactory.
            if (isEnabled == null)
                return (l, lvl) => false;

            ParameterExpression pLogger = Expression.Parameter(typeof(object), "logger");
            ParameterExpression pLevel = Expression.Parameter(typeof(int), "level");
            MethodCallExpression body = Expression.Call(
                Expression.Convert(pLogger, isEnabled.DeclaringType),
                isEnabled,
                Expression.Convert(pLevel, logLevel)
            );
            return Expression.Lambda<IsEnabledDelegate>(body, pLogger, pLevel).Compile();
        }

        /// <summary>
        /// Builds a delegate that calls the static LoggerExtensions.Log overload taking ILogger,
        /// LogLevel, EventId, Exception, string and object[], converting the untyped arguments
        /// inside the compiled body.
        /// </summary>
        private static LogDelegate CreateLogDelegate(object logger)
        {
            Type logLevel = GetType("LogLevel");
            Type eventId = GetType("EventId");
            Type iLogger = GetType("ILogger");
            Type loggerExtensions = GetType("LoggerExtensions");
            ParameterExpression pLogger = Expression.Parameter(typeof(object), "logger");
            ParameterExpression pLogLevel = Expression.Parameter(typeof(object), "logLevel");
            ParameterExpression pEventId = Expression.Parameter(typeof(object), "eventId");
            ParameterExpression pException = Expression.Parameter(typeof(Exception), "exception");
            ParameterExpression pMessage = Expression.Parameter(typeof(string), "message");
            ParameterExpression pArgs = Expression.Parameter(typeof(object[]), "args");
            MethodInfo logMethod = loggerExtensions.GetMethod(
                "Log",
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null,
                new[] { iLogger, logLevel, eventId, typeof(Exception), typeof(string), typeof(object[]) }, null
            );
            MethodCallExpression body = Expression.Call(
                logMethod,
                Expression.Convert(pLogger, iLogger),
                Expression.Convert(pLogLevel, logLevel),
                Expression.Convert(pEventId, eventId),
                pException,
                pMessage,
                pArgs
            );
            LogDelegate del = Expression.Lambda<LogDelegate>(body, pLogger, pLogLevel, pEventId, pException, pMessage, pArgs).Compile();
            return del;
        }

        private static Type GetType(string typeName)
        {
            string name = "Microsoft.Extensions.Logging";
            // Builds an assembly-qualified name such as Microsoft.Extensions.Logging.LogLevel,
            // Microsoft.Extensions.Logging.Abstractions; Type.GetType returns null rather than
            // throwing when the type is not found.
            return Type.GetType($"{name}.{typeName}, {name}.Abstractions");
        }

        internal delegate bool IsEnabledDelegate(object logger, int logLevel);
        internal delegate void LogDelegate(object logger, object level, object eventId, Exception exception, string message, object[] args);

        internal class HanaLoggingContext
        {
            public HanaLoggingContext(object functionLogger, object propertyLogger, object exceptionLogger, object poolingLogger, IsEnabledDelegate isEnabledDelegate, LogDelegate logDelegate)
            {
                FunctionLogger = functionLogger;
                PropertyLogger = propertyLogger;
                ExceptionLogger = exceptionLogger;
                PoolingLogger = poolingLogger;
                IsEnabled = isEnabledDelegate;
                Log = logDelegate;
            }

            internal object FunctionLogger { get; }
            internal object PropertyLogger { get; }
            internal object ExceptionLogger { get; }
            internal object PoolingLogger { get; }
            internal IsEnabledDelegate IsEnabled { get; }
            internal LogDelegate Log { get; }
        }
    }
}
