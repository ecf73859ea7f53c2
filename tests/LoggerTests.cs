/*
 * Routes a logger factory's output into an NLog memory target and checks the formatting of message
 * arguments, exceptions and the properties that the factory attaches to every logger it creates.
 */
using System;
using System.Collections.Generic;
using Dralevio.Longinus.Common.Loggers;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace Tests
{
    public class LoggerTests
    {
        [Fact]
        public void LoggerWritesThroughNLogWithSharedProperties()
        {
            var lk_Target = new MemoryTarget { Layout = "${level}|${logger}|${message}|${event-properties:item=Site}|${exception}" };
            var lk_Config = new LoggingConfiguration();
            lk_Config.AddRuleForAllLevels(lk_Target, "LoggerTests.*");
            // Assigning LogManager.Configuration replaces the NLog setup for the whole process.
            // The rule only matches loggers named "LoggerTests.*".
            LogManager.Configuration = lk_Config;

            var lk_Props = new Dictionary<string, object> { { "Site", "north" } };
            var lk_Logger = new LoggerFactory(lk_Props).Create("LoggerTests.A");
            Assert.True(lk_Logger.IsDebugEnabled);
            lk_Logger.Info("{0} + {1}", 1, 2);
            lk_Logger.Error(new InvalidOperationException("boom"), "failed {0}", "x");

            // "Site" comes from the factory's shared dictionary and appears on both lines. The
            // exception field is empty for the info entry and holds "boom" for the error entry.
            Assert.Equal(new[] { "Info|LoggerTests.A|1 + 2|north|", "Error|LoggerTests.A|failed x|north|boom" }, lk_Target.Logs);
            // An empty logger name is rejected.
            Assert.Throws<ArgumentException>(() => LoggerFactory.Default.Create(""));
        }
    }
}
