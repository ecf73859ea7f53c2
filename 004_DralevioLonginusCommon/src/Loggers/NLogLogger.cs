/*
 * Adapts an NLog logger to the ILogger interface. Each level method gets a fluent LogBuilder for
 * that level from the wrapped logger and hands it to Write, which adds the message, an optional
 * exception and the optional extra properties before emitting the event. The properties dictionary
 * is kept by reference from the constructor and attached to every event this instance writes, so
 * entries added to it later appear in later events.
 */
using System;
using System.Collections.Generic;
using NLog.Fluent;

namespace Dralevio.Longinus.Common.Loggers
{
    /// <summary>
    /// NLog adapter.
    /// </summary>
    public class NLogLogger : ILogger
    {
        #region Fields

        /// <summary>
        /// Wrapped logger instance.
        /// </summary>
        NLog.Logger inner;

        /// <summary>
        /// Initial properties.
        /// </summary>
        readonly Dictionary<string, object> props;

        #endregion 

        #region Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="innerLogger">Instance of NLog.Logger (cannot be null)</param>
        /// <param name="props">Initial properties hash (optional)</param>
        public NLogLogger(NLog.Logger innerLogger, Dictionary<string, object> props)
        {
            // The wrapped logger is required because every property and level method dereferences
            // it. The properties dictionary may be null, and Write then skips it.
            if (innerLogger == null)
            {
                throw new ArgumentNullException("innerLogger");
            }

            inner = innerLogger;
            this.props = props;
        }

        #endregion

        #region ILogger members

        /// <summary>
        /// The level checks read straight through to the wrapped logger, so they follow NLog's
        /// current configuration rather than a cached value.
        /// </summary>
        public bool IsDebugEnabled
        {
            get { return inner.IsDebugEnabled; }
        }

        public bool IsErrorEnabled
        {
            get { return inner.IsErrorEnabled; }
        }

        public bool IsInfoEnabled
        {
            get { return inner.IsInfoEnabled; }
        }

        public bool IsTraceEnabled
        {
            get { return inner.IsTraceEnabled; }
        }

        public bool IsWarnEnabled
        {
            get { return inner.IsWarnEnabled; }
        }

        public void Debug(string format, params object[] args)
        {
            Write(inner.Debug(), format, args);
        }

        public void Debug(Exception ex, string format, params object[] args)
        {
            Write(inner.Debug(), format, args, ex);
        }

        public void Error(string format, params object[] args)
        {
            Write(inner.Error(), format, args);
        }

        public void Error(Exception ex, string format, params object[] args)
        {
            Write(inner.Error(), format, args, ex);
        }

        public void Info(string format, params object[] args)
        {
            Write(inner.Info(), format, args);
        }

        public void Info(Exception ex, string format, params object[] args)
        {
            Write(inner.Info(), format, args, ex);
        }

        public void Trace(string format, params object[] args)
        {
            Write(inner.Trace(), format, args);
        }

        public void Trace(Exception ex, string format, params object[] args)
        {
            Write(inner.Trace(), format, args, ex);
        }

        public void Warn(string format, params object[] args)
        {
            Write(inner.Warn(), format, args);
        }

        public void Warn(Exception ex, string format, params object[] args)
        {
            Write(inner.Warn(), format, args, ex);
        }

        /// <summary>
        /// The steps run in a fixed order on the builder. First the message with its format
        /// arguments, then the exception only when one was given (the overloads without an
        /// exception leave it null), then the properties when present. Finally Write emits the
        /// assembled event.
        /// </summary>
        void Write(LogBuilder logBuilder, string format, object[] args, Exception ex = null)
        {
            logBuilder.Message(format, args);

            if (ex != null)
            {
                logBuilder.Exception(ex);
            }

            if (props != null)
            {
                logBuilder.Properties(props);
            }

            logBuilder.Write();
        }

        #endregion 
    }
}
