/*
 * Connects the provider's logging to a Microsoft.Extensions.Logging factory that is passed in as a
 * plain object and reached only through reflection, with type names resolved as strings.
 * UseLoggerFactory creates four category loggers and compiles two expression-tree delegates for
 * the IsEnabled and Log calls. It sets each logger whose fixed level is off to null, then
 * publishes everything as one immutable context. IsEnabled and LogEvent read that context without
 * the lock. Until a factory is supplied, or after null is passed, both return without logging.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;

namespace Sap.Data.Hana
{
    /// <summary>
    /// The IsEnabled delegate converts these values by number to the library's LogLevel enum, so
    /// Debug (1) is checked as LogLevel value 1.
    /// </summary>
    internal enum HanaLogLevel
    {
        Trace = 0,
        Debug = 1,
        Information = 2,
        Warning = 3,
        Error = 4,
        Critical = 5,
        None = 6
    }

    /// <summary>
    /// Each value selects one of the four category loggers in the context.
    /// </summary>
    internal enum HanaEventType
    {
        Function,
        Property,
        Exception,
        Pooling
    }

    /// <summary>
    /// SAP HANA Data Provider for .NET.
    /// </summary>
    public static class HanaLogging
    {
        /// <summary>
        /// Taken only by UseLoggerFactory, so two setups cannot interleave; readers never lock.
        /// </summary>
        private static readonly object _lock = new();
        /// <summary>
        /// Shared by all categories. The first event gets 1, and Interlocked.Increment wraps to
        /// int.MinValue after int.MaxValue.
        /// </summary>
        private static int _eventId = 0;
        /// <summary>
        /// Set by UseLoggerFactory; LogEvent calls it with an int and a string to build each
        /// EventId.
        /// </summary>
        private static ConstructorInfo _ctorEventId = null;

        /// <summary>
        /// Built once per factory and never changed. A null logger marks its category as disabled.
        /// </summary>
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

        /// <summary>
        /// Parameters are typed as object so this assembly needs no compile-time reference to the
        /// logging library.
        /// </summary>
        internal delegate bool IsEnabledDelegate(object logger, int logLevel);
        internal delegate void LogDelegate(object logger, object level, object eventId, Exception exception, string message, object[] args);

        /// <summary>
        /// Volatile, so a reader sees either the old context or the new, fully built one.
        /// </summary>
        private static volatile HanaLoggingContext _LoggingContext = null;

        /// <summary>  
        /// Provide an existing ILoggerFactory instance.
        /// The reflection approach avoids any Reference load issue.
        /// </summary>  
        public static void UseLoggerFactory(object factory)
        {
            lock (_lock)
            {
                // Passing null turns every category off by dropping the context.
                if (factory == null)
                {
                    _LoggingContext = null;
                    return;
                }

                // GetType yields null when the abstractions assembly cannot be resolved, which
                // also leads to this exception.
                Type iLoggerFactory = GetType("ILoggerFactory");
                if (iLoggerFactory == null || !iLoggerFactory.IsAssignableFrom(factory.GetType()))
                {
                    throw new ArgumentException("The provided factory must implement ILoggerFactory.", nameof(factory));
                }

                Type iEventId = GetType("EventId");
                _ctorEventId = iEventId.GetConstructor(new[] { typeof(int), typeof(string) });

                Type factoryType = factory.GetType();
                MethodInfo createLoggerMethod = factoryType.GetMethod("CreateLogger", new[] { typeof(string) });

                // Returning here leaves the previous context in place, although _ctorEventId has
                // already been replaced.
                if (createLoggerMethod == null)
                    return;

                object functionLogger = createLoggerMethod.Invoke(factory, new object[] { "Sap.Data.Hana.Function" });
                object propertyLogger = createLoggerMethod.Invoke(factory, new object[] { "Sap.Data.Hana.Property" });
                object exceptionLogger = createLoggerMethod.Invoke(factory, new object[] { "Sap.Data.Hana.Exception" });
                object poolingLogger = createLoggerMethod.Invoke(factory, new object[] { "Sap.Data.Hana.Pooling" });

                // Both delegates are compiled from the function logger's type and then reused for
                // the other three loggers.
                IsEnabledDelegate isEnabled = CreateIsEnabledDelegate(functionLogger);
                LogDelegate logMethod = CreateLogDelegate(functionLogger);

                // Levels are checked once, here. With a minimum level of Information, the Debug
                // checks fail, so the function and property loggers become null and stay off for
                // this context's lifetime.
                if (!isEnabled(functionLogger, (int)HanaLogLevel.Debug))
                    functionLogger = null;

                if (!isEnabled(propertyLogger, (int)HanaLogLevel.Debug))
                    propertyLogger = null;

                if (!isEnabled(exceptionLogger, (int)HanaLogLevel.Error))
                    exceptionLogger = null;

                if (!isEnabled(poolingLogger, (int)HanaLogLevel.Information))
                    poolingLogger = null;

                // The context is fully built before this single assignment publishes it to
                // readers.
                _LoggingContext = new HanaLoggingContext(
                    functionLogger: functionLogger, 
                    propertyLogger: propertyLogger, 
                    exceptionLogger: exceptionLogger,
                    poolingLogger: poolingLogger,
                    isEnabledDelegate: isEnabled, 
                    logDelegate: logMethod);
            }
        }

        /// <summary>
        /// Lets callers skip building a message when its category logger was nulled out.
        /// </summary>
        internal static bool IsEnabled(HanaEventType eventType)
        {
            HanaLoggingContext context = _LoggingContext;
            if (context == null) return false;

            return eventType switch
            {
                HanaEventType.Function => context.FunctionLogger != null,
                HanaEventType.Property => context.PropertyLogger != null,
                HanaEventType.Exception => context.ExceptionLogger != null,
                HanaEventType.Pooling => context.PoolingLogger != null,
                _ => false,
            };
        }

        internal static void LogEvent(HanaEventType eventType, string message)
        {
            LogEvent(eventType, message, null);
        }
        internal static void LogEvent(HanaEventType eventType, string message, Exception ex)
        {
            // The field is read once, so the whole call uses one context even if UseLoggerFactory
            // swaps it meanwhile.
            HanaLoggingContext context = _LoggingContext;
            if (context == null) return;

            // Interlocked gives each concurrent event a distinct number.
            int i = Interlocked.Increment(ref _eventId);
            object eventId = _ctorEventId.Invoke(new object[] { i, "" });
            // Each case logs at the same level its logger was checked at in UseLoggerFactory. Only
            // the Exception case forwards ex; the others drop it.
            switch (eventType)
            {
                case HanaEventType.Function:
                    context.Log.Invoke(context.FunctionLogger, HanaLogLevel.Debug, eventId, null, message, null);
                    break;
                case HanaEventType.Property:
                    context.Log.Invoke(context.PropertyLogger, HanaLogLevel.Debug, eventId, null, message, null);
                    break;
                case HanaEventType.Pooling:
                    context.Log.Invoke(context.PoolingLogger, HanaLogLevel.Information, eventId, null, message, null);
                    break;
                case HanaEventType.Exception:
                    context.Log.Invoke(context.ExceptionLogger, HanaLogLevel.Error, eventId, ex, message, null);
                    break;
            }
        }

        /// <summary>
        /// If the logger has no IsEnabled(LogLevel) method, the fallback returns false, so
        /// UseLoggerFactory nulls all four loggers.
        /// </summary>
        private static IsEnabledDelegate CreateIsEnabledDelegate(object logger)
        {
            Type logLevelType = GetType("LogLevel");
            MethodInfo isEnabledMethod = logger.GetType().GetMethod("IsEnabled", new[] { logLevelType });
            if (isEnabledMethod == null)
                return (l, lvl) => false;

            ParameterExpression loggerParam = Expression.Parameter(typeof(object), "logger");
            ParameterExpression levelParam = Expression.Parameter(typeof(int), "level");

            // Casts the object to the method's declaring type and the int to LogLevel before the
            // call.
            MethodCallExpression call = Expression.Call(
                Expression.Convert(loggerParam, isEnabledMethod.DeclaringType),
                isEnabledMethod,
                Expression.Convert(levelParam, logLevelType)
            );

            // Compiled once per UseLoggerFactory call, so each check avoids reflection.
            return Expression.Lambda<IsEnabledDelegate>(call, loggerParam, levelParam).Compile();
        }

        /// <summary>
        /// Binds the static LoggerExtensions.Log overload that takes an ILogger, LogLevel, EventId,
        /// Exception, message and object[] args.
        /// </summary>
        private static LogDelegate CreateLogDelegate(object logger)
        {
            Type logLevelType = GetType("LogLevel");
            Type eventIdType = GetType("EventId");
            Type iLoggerType = GetType("ILogger");
            Type loggerExtensionsType = GetType("LoggerExtensions");

            var loggerParam = Expression.Parameter(typeof(object), "logger");
            var logLevelParam = Expression.Parameter(typeof(object), "logLevel");
            var eventIdParam = Expression.Parameter(typeof(object), "eventId");
            var exceptionParam = Expression.Parameter(typeof(Exception), "exception");
            var messageParam = Expression.Parameter(typeof(string), "message");
            var argsParam = Expression.Parameter(typeof(object[]), "args");

            MethodInfo logMethod = loggerExtensionsType.GetMethod(
                name: "Log",
                bindingAttr: BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic,
                binder: null,
                types: new[]
                {
                    iLoggerType,
                    logLevelType,
                    eventIdType,
                    typeof(Exception),
                    typeof(string),
                    typeof(object[])
                },
                modifiers: null);

            // Extension methods are static, so the logger is passed as the first argument.
            var callExpr = Expression.Call(
                logMethod,
                Expression.Convert(loggerParam, iLoggerType),
                Expression.Convert(logLevelParam, logLevelType),
                Expression.Convert(eventIdParam, eventIdType),
                exceptionParam,
                messageParam,
                argsParam);

            var lambda = Expression.Lambda<LogDelegate>(callExpr,
                loggerParam, logLevelParam, eventIdParam, exceptionParam, messageParam, argsParam);

            return lambda.Compile();
        }

        /// <summary>
        /// Builds an assembly-qualified name, e.g. "LogLevel" becomes
        /// "Microsoft.Extensions.Logging.LogLevel, Microsoft.Extensions.Logging.Abstractions".
        /// Type.GetType returns null if it cannot be resolved.
        /// </summary>
        private static Type GetType(string typeName)
        {
            string prefix = $"Microsoft.Extensions.Logging";
            return Type.GetType($"{prefix}.{typeName}, {prefix}.Abstractions");
        }
    }
}
