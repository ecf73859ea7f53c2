using System;
using System.Collections.Generic;
using NLog;

namespace Dralevio.Longinus.Common.Loggers
{
    /// <summary>
    /// Logger factory implementation.
    /// </summary>
    public class LoggerFactory : ILoggerFactory
    {
        #region Construction

        /// <summary>
        /// Default instance.
        /// </summary>
        public static LoggerFactory Default = new LoggerFactory();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="props">Initial properties hash (optional)</param>
        public LoggerFactory(Dictionary<string, object> props = null)
        {
            // The dictionary is kept by reference and shared by every logger this factory creates,
            // so later changes to it show up in their output.
            this.props = props;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Initial properties.
        /// </summary>
        readonly Dictionary<string, object> props;

        #endregion

        /// <summary>
        /// Create new logger instance.
        /// </summary>
        /// <seealso cref="ILoggerFactory"/>
        public ILogger Create(string name)
        {
            // Null and empty names are rejected before NLog is asked for a logger.
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Logger name is null or empty");
            }

            return new NLogLogger(LogManager.GetLogger(name), props);
        }
    }
}
