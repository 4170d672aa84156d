/*
 * Tests the action engine end to end: JSON text becomes a Hashtable, the one shared
 * ActionEnvironment turns it into an action or an outcome, and ActionInvocation runs it either
 * over engine frames or at once. The tests check results, that a false condition stops an outcome,
 * the error state after a throwing action, and that bad JSON is refused before anything runs.
 */
using System.Collections;
using ActionEngine;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Abilities, status effects and triggers are JSON parsed by ActionEnvironment and run by
	// ActionInvocation over the generated reflection tables.
	public class ActionEngineTests : IClassFixture<ActionEngineTests.Environment>
	{
		/// <summary>
		/// xUnit builds this once and shares it across all tests of the class, so every test uses
		/// the same environment and its declared actions.
		/// </summary>
		public class Environment
		{
			public readonly ActionEnvironment env;

			public Environment()
			{
				env = ActionEnvironment.Instance;
				// Reuses an environment that already exists, so only one is ever created.
				if (env == null)
				{
					env = new GameObject("ActionEnvironment").AddComponent<ActionEnvironment>();
				}
				// Start declares every exposed action
				EngineLoop.RunFrame();
			}
		}

		private readonly ActionEnvironment env;

		public ActionEngineTests(Environment fixture)
		{
			env = fixture.env;
		}

		private static Hashtable Json(string text)
		{
			return (Hashtable)fastJSON.JSON.Parse(text);
		}

		/// <summary>
		/// Parses an outcome's conditions and events, then runs it synchronously and returns its
		/// result.
		/// </summary>
		private object RunOutcome(string json)
		{
			GolemArcana.Outcome outcome = new GolemArcana.Outcome();
			outcome.FromJSON(env, Json(json));
			return new ActionInvocation(env, outcome).RunImmediate();
		}

		[Fact]
		public void ActionFromJsonRunsAsCoroutineToComplete()
		{
			ActionEngine.Action action = env.CreateActionFromJson(Json(
				"{\"call\":\"CompareObjects\",\"params\":{\"a\":{\"call\":\"NullValue\"},\"b\":{\"call\":\"NullValue\"},\"comparison\":\"EvaluationType_EqualTo\"}}"));
			ActionInvocation run = new ActionInvocation(env, action);

			run.Run();

			// Run only starts the work, so the test advances up to 5 engine frames until the
			// invocation completes.
			Assert.True(TestSetup.RunFramesUntil(() => run.IsComplete, 5));
			Assert.Equal(ActionInvocation.InvocationState.Complete, run.State);
			// Both operands are null, so the EqualTo comparison holds and gives true.
			Assert.Equal(true, run.Result);
		}

		[Fact]
		public void OutcomeRunsEventsWhenConditionsHold()
		{
			// a nested call as an argument: 1 + 2 == 3
			object result = RunOutcome("{\"name\":\"probe\",\"conditions\":[" +
				"{\"call\":\"CompareIntegers\",\"params\":{\"a\":{\"call\":\"AddIntegers\",\"params\":{\"a\":1,\"b\":2}},\"b\":3,\"comparison\":\"EvaluationType_EqualTo\"}}]," +
				"\"events\":[{\"call\":\"CompareIntegers\",\"params\":{\"a\":3,\"b\":2,\"comparison\":\"EvaluationType_GreaterThan\"}}]}");

			Assert.Equal(true, result);
		}

		[Fact]
		public void AFractionReachesAFloatParameter()
		{
			ActionEngine.Action action = env.CreateActionFromJson(Json(
				"{\"call\":\"CompareFloats\",\"params\":{\"a\":0.5,\"b\":0,\"comparison\":\"EvaluationType_GreaterThan\"}}"));

			// 0.5 > 0 is true, but if the fraction were cut to 0 the test would get 0 > 0, which
			// is false, so true shows the value arrived whole.
			Assert.Equal(true, new ActionInvocation(env, action).RunImmediate());
		}

		[Fact]
		public void OutcomeStopsAtAFalseConditionWithoutRunningEvents()
		{
			// the event would throw (an enumeration compare on a number) if it ran
			object result = RunOutcome("{\"name\":\"probe\",\"conditions\":[" +
				"{\"call\":\"CompareIntegers\",\"params\":{\"a\":2,\"b\":3,\"comparison\":\"EvaluationType_GreaterThan\"}}]," +
				"\"events\":[{\"call\":\"CompareEnumeration\",\"params\":{\"enumerationValue\":5,\"stringValue\":\"x\",\"comparison\":\"EvaluationType_EqualTo\"}}]}");

			// 2 > 3 is false, so the outcome gives false, and no exception shows that the event
			// was skipped.
			Assert.Equal(false, result);
		}

		[Fact]
		public void AFailingActionEndsTheInvocationInError()
		{
			GolemArcana.Outcome outcome = new GolemArcana.Outcome();
			outcome.FromJSON(env, Json("{\"name\":\"probe\",\"events\":[" +
				"{\"call\":\"CompareEnumeration\",\"params\":{\"enumerationValue\":5,\"stringValue\":\"x\",\"comparison\":\"EvaluationType_EqualTo\"}}]}"));
			ActionInvocation run = new ActionInvocation(env, outcome);

			// RunImmediate passes the failure on as an ActionInvocationException and leaves the
			// invocation in the Error state.
			Assert.Throws<ActionInvocationException>(() => run.RunImmediate());
			Assert.Equal(ActionInvocation.InvocationState.Error, run.State);
		}

		[Fact]
		public void MalformedJsonIsRefused()
		{
			// an undeclared action, and a declared one missing a parameter
			Assert.Throws<System.FormatException>(() => env.CreateActionFromJson(Json("{\"call\":\"NoSuchAction\"}")));
			// Both inputs fail while the action is being built, with FormatException, before any
			// invocation exists.
			Assert.Throws<System.FormatException>(() => env.CreateActionFromJson(Json(
				"{\"call\":\"CompareObjects\",\"params\":{\"a\":{\"call\":\"NullValue\"},\"comparison\":\"EvaluationType_EqualTo\"}}")));
		}
	}
}
