/*
 * Binds the ScriptBinding-marked methods of a small class into the debug console's shared engine,
 * then evaluates typed command lines and checks their results, the bound instance's running total,
 * and the exceptions that bad lines raise.
 */
using System;
using Xunit;
using ZENVORIA.DebugConsole;
using ZENVORIA.Logging;
using ZENVORIA.Scripting;
using ZENVORIA.Scripting.Attributes;
using ZENVORIA.Scripting.Reflection;

namespace Game.Tests
{
	// The debug console runs typed commands through its SimpleSh script engine: a command name
	// calls the method bound to it, with the typed words converted to its parameter types.
	public class ScriptingTests
	{
		private class Commands
		{
			public int total;

			[ScriptBinding("add")]
			public int Add(int a, int b = 10)
			{
				// Keeps a running sum across calls, so one Eval of several commands can be checked
				// at once.
				total += a + b;
				return a + b;
			}

			[ScriptBinding("say")]
			public static string Say(string text, bool loud)
			{
				return loud ? text.ToUpperInvariant() : text;
			}
		}

		private static IScriptEngine EngineWith(Commands commands)
		{
			IScriptEngine engine = DebugConsole.Instance.ScriptEngine;
			// Add is bound to this instance, so its calls change this object's total.
			ReflectionUtil.BindMethodsByReflection(engine.Context, commands);
			return engine;
		}

		[Fact]
		public void ConsoleCommandRunsItsBoundMethod()
		{
			RollingLogCapture capture = new RollingLogCapture("DebugConsole", 10);
			Logger.AddAppender("DebugConsole", capture);
			// Info level lets the dump command's message reach the capture.
			Logger.SetLoggerLevel("DebugConsole", LogLevel.Info);

			DebugConsole.Instance.ScriptEngine.Eval("dump");

			Assert.Contains("saving to DumpBox", capture.ToString());
		}

		[Fact]
		public void CommandsTakeConvertedArgumentsAndDefaults()
		{
			Commands commands = new Commands();
			IScriptEngine engine = EngineWith(commands);

			// add 1 2 adds 3 and add 5 takes b = 10 for 15, giving 18; the # comment runs to the
			// newline, and off converts to false.
			object last = engine.Eval("add 1 2 ; add 5 # comment\nsay \"quiet words\" off");

			Assert.Equal(18, commands.total);
			Assert.Equal("quiet words", last);
			Assert.Equal("LOUD WORDS", engine.Eval("say 'loud words' yes"));
		}

		[Fact]
		public void BadCommandsReportErrors()
		{
			IScriptEngine engine = EngineWith(new Commands());

			Assert.Contains("unknown command", Assert.Throws<InvalidOperationException>(() => engine.Eval("nosuchcommand 1")).Message);
			Assert.Throws<ArgumentException>(() => engine.Eval("say onlyone"));
			Assert.Throws<ArgumentException>(() => engine.Eval("add 1 2 3"));
			Assert.Throws<FormatException>(() => engine.Eval("say \"unclosed on"));
		}
	}
}
