/*
 * Tests a logger that routes events by dotted name. Each test registers a RollingLogCapture
 * appender under its own name, gets a logger for that name or one below it, sets levels, logs, and
 * then checks the capture's text. Levels and appenders live in the static Logger, so they are
 * shared across tests. Tests that change the root level, the root appender or engine capture
 * therefore restore them in finally blocks.
 */
using Xunit;
using ZENVORIA.Logging;

namespace Game.Tests
{
	// Named logs with levels per name (a name without one follows the nearest name above it, up
	// to the root ""), and appenders that receive the events of a name and the names under it.
	public class LoggingTests
	{
		/// <summary>
		/// A capacity of 100 lines is ample for these tests; the capacity-2 test shows that older
		/// lines are dropped once it is full.
		/// </summary>
		private static RollingLogCapture Capture(string name)
		{
			RollingLogCapture capture = new RollingLogCapture(name, 100);
			Logger.AddAppender(name, capture);
			return capture;
		}

		[Fact]
		public void AddedAppenderGetsMessagesAtOrAboveTheLevel()
		{
			RollingLogCapture capture = Capture("LogJob");
			ILog log = Logger.GetLogger("LogJob.Child");
			Logger.SetLoggerLevel("LogJob", LogLevel.Info);

			log.Info("shown info");
			// Debug is below Info, so this event never reaches the capture.
			log.Debug("hidden debug");

			Assert.Contains("[LogJob.Child] shown info", capture.ToString());
			Assert.DoesNotContain("hidden debug", capture.ToString());
		}

		[Fact]
		public void ChildFollowsTheNearestLevelAbove()
		{
			RollingLogCapture capture = Capture("LogTree");
			ILog log = Logger.GetLogger("LogTree.Mid.Leaf");
			LogLevel level;

			Logger.SetLoggerLevel("LogTree", LogLevel.Warn);
			// Neither Leaf nor Mid has a level yet, so Leaf follows LogTree's Warn and this Info
			// is dropped.
			log.Info("info under warn");
			log.Warn("warn under warn");
			Logger.SetLoggerLevel("LogTree.Mid", LogLevel.Debug);
			log.Debug("debug under debug");

			string text = capture.ToString();
			Assert.DoesNotContain("info under warn", text);
			Assert.Contains("warn under warn", text);
			Assert.Contains("debug under debug", text);
			// Leaf still has no level of its own, so the level reported is the inherited Debug
			// from LogTree.Mid.
			Assert.True(Logger.GetLoggerLevel("LogTree.Mid.Leaf", out level));
			Assert.Equal(LogLevel.Debug, level);
		}

		[Fact]
		public void RootLevelGovernsNamesWithoutTheirOwn()
		{
			RollingLogCapture capture = Capture("LogRoot");
			ILog log = Logger.GetLogger("LogRoot.Any");
			LogLevel before;
			// The root level is saved so the finally block can restore it for later tests.
			Logger.GetLoggerLevel(string.Empty, out before);
			try
			{
				// Off drops even Error for every name without a level of its own.
				Logger.SetLoggerLevel(string.Empty, LogLevel.Off);
				log.Error("error while off");
				Logger.SetLoggerLevel(string.Empty, LogLevel.Debug);
				log.Debug("debug while debug");
			}
			finally
			{
				Logger.SetLoggerLevel(string.Empty, before);
			}

			Assert.DoesNotContain("error while off", capture.ToString());
			Assert.Contains("debug while debug", capture.ToString());
		}

		[Fact]
		public void AppenderGetsItsNameAndNamesBelowOnly()
		{
			RollingLogCapture root = new RollingLogCapture("root", 1000);
			Logger.AddAppender(string.Empty, root);
			RollingLogCapture capture = Capture("LogBranch.A");
			try
			{
				Logger.GetLogger("LogBranch.A.B").Warn("from below");
				// LogBranch.AB starts with the text LogBranch.A but is not below it, so names are
				// matched by dotted segment, not by string prefix.
				Logger.GetLogger("LogBranch.AB").Warn("from a sibling");
				Logger.GetLogger("LogBranch").Warn("from above");
			}
			finally
			{
				Logger.ClearAppender(string.Empty);
			}

			Assert.Contains("from below", capture.ToString());
			Assert.DoesNotContain("from a sibling", capture.ToString());
			Assert.DoesNotContain("from above", capture.ToString());
			Assert.Contains("from a sibling", root.ToString());
			Assert.Contains("from above", root.ToString());
		}

		[Fact]
		public void RollingCaptureKeepsTheLastLinesAndSignalsErrors()
		{
			RollingLogCapture capture = new RollingLogCapture("LogRoll", 2);
			Logger.AddAppender("LogRoll", capture);
			int errors = 0;
			// The callback counts every error event the capture receives.
			capture.SetErrorReceivedCallback(() => errors++);
			ILog log = Logger.GetLogger("LogRoll");

			log.Warn("first");
			log.Warn("second");
			// With room for two lines, this third line pushes out "first".
			log.Warn("third");
			Assert.Equal(0, errors);
			Assert.DoesNotContain("first", capture.ToString());
			Assert.Contains("second", capture.ToString());
			Assert.Contains("third", capture.ToString());

			// Only an Error fires the callback; the three warnings above did not.
			log.Error("fourth");
			Assert.Equal(1, errors);
		}

		[Fact]
		public void EngineLogsReachAppendersWhileCaptured()
		{
			RollingLogCapture capture = Capture("Unity");
			bool before = Logger.IsCapturingUnityLogs;
			try
			{
				// Switching capture off first means the next line turns it on from a known state.
				Logger.IsCapturingUnityLogs = false;
				Logger.IsCapturingUnityLogs = true;
				UnityEngine.Debug.LogWarning("engine warning");
				Logger.IsCapturingUnityLogs = false;
				UnityEngine.Debug.LogWarning("engine after");
			}
			finally
			{
				Logger.IsCapturingUnityLogs = before;
				Logger.ClearAppender("Unity");
			}

			// Engine messages arrive under the logger name "Unity".
			Assert.Contains("[Unity] engine warning", capture.ToString());
			Assert.DoesNotContain("engine after", capture.ToString());
		}
	}
}
