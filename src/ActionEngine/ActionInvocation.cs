using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZENVORIA.Logging;

namespace ActionEngine {
	public class ActionInvocationException : Exception {
		public ActionInvocationException(string message, Exception sourceException=null) : base(message) {
			this.SourceException = sourceException;
		}
		
		public Exception SourceException { get; private set; }
	}
		
	public class ActionInvocation {

		// current invocation state:
		public enum InvocationState {
			// initialized but not started
			Unstarted,
			// coroutine has been started
			Running,
			// coroutine has been paused
			Paused,
			// invocation was canceled, resume with Reset and Run
			Canceled,
			// error starting/running/resuming coroutine, resume with Reset and Run
			Error,
			// Run invocation is complete, cannot be restarted, Reset	
			Complete
		}

        private static int CURRENT_GUID = 0;
        private static ILog log = ZENVORIA.Logging.Logger.GetLogger("Action.ActionInvocation");

        // GUID for this object
        private int guid;
		
		// environment of invocation
		private ActionEnvironment environment;
		// where we started
		private Action action;
		// last returned result
		private object result;
		// error if error
		private System.Exception error;
		// execution stack
		private Stack<Action> stack = new Stack<Action>();
		// if we are running in the simulation
		private bool canYield;
		// invocation state
		private InvocationState state;
		// currently executing action when running in sim
		private Coroutine<ActionInvocation> coroutine;
		// the thing we are currently yielding on if running in the simulation
		private YieldInstruction currentYieldInstruction;
		
		public event InvocationStateChanged OnStateChanged;

        public ActionInvocation(ActionEnvironment environment, Action action)
        {
            this.environment = environment;
            this.action = action;
            this.state = InvocationState.Unstarted;
            // The counter is static and not thread-safe; GUIDs are unique only while invocations
            // are created on one thread.
            this.guid = CURRENT_GUID++;
        }
		
		// the environment of execution
		public ActionEnvironment Environment {
			get {
				return this.environment;
			}
		}

		// result of execution of action (see Return)
		public object Result {
			get {
				return this.result;
			}
		}

		// error if InvocationState is Error
		public object Error {
			get {
				return this.error;
			}
		}

		// the action that started this invocation
		public Action Action {
			get {
				return this.action;
			}
		}
		
		// the GUID of this particular invocation (unique, not same as
		// the action's GUID).
		public int GUID {
			get {
				return guid;
			}
		}
		
		private bool CanRun {
			get {
				// environment and action being non-null plus a non-final state are the only
				// preconditions for Run or RunImmediate.
				return !(environment == null || action == null || IsComplete);
			}
		}

		private bool Running {
			get {
				return coroutine != null;
			}	
		}
				
		public Coroutine Current {
			get {
				if(coroutine != null) {
					return coroutine.coroutine;
				} else {
					return null;
				}
			}
		}

		// true if InvocationState is Canceled, Error, or Complete.
		public bool IsComplete {
			get {
				return state == InvocationState.Canceled ||
					state == InvocationState.Complete ||
						state == InvocationState.Error;
			}
		}
		
		// get the state of execution this invocation
		public InvocationState State {
			get {
				return this.state;
			}
		}
		
		private void SetState(InvocationState value) {
			if(state == value) {
				return;
			}
			switch(value) {
			case InvocationState.Running:
			case InvocationState.Paused:
			case InvocationState.Canceled:
				// Once Canceled, Error or Complete, only Unstarted via Reset or another final
				// state may follow; Running, Paused and Canceled throw.
				if(IsComplete) {
					throw new InvalidOperationException(string.Format("Can't change to {0} from final state {1}", value, state));
				}
				break;
			}
			InvocationState oldState = state;
			state = value;
			log.Debug(string.Format("{0} state changed from {1} -> {2}", action.Name, oldState, state));
			// Listeners are called synchronously inside SetState, so an exception in a handler
			// propagates into the caller, including mid-invocation.
			if(OnStateChanged != null) {
				OnStateChanged(this);
			}
		}

        /// <summary>
        /// Reset will clear all state of the action, and allow it to be run once again.
        /// </summary>
		public void Reset() {
			if(coroutine != null) {
				coroutine.Cancel();
			}
			coroutine = null;
			currentYieldInstruction = null;
			// Clearing the stack drops any half-run actions, but actions keep their own counters,
			// such as CompositeAction's currentChild.
			stack.Clear();
			SetState(InvocationState.Unstarted);
		}

        /// <summary>
        /// Run a managed-code coroutine that will yield to Unity after invoking actions
        /// </summary>
        /// <returns></returns>
		public UnityEngine.Coroutine Run() {
			if(CanRun) {
				canYield = true;
				SetState(InvocationState.Running);
				// A live coroutine means this is a resume after Pause, so it continues rather than
				// starting a second Update.
				if(Running) {
					// it's already been run, i.e. a resume
					// start right after the yield statement
					// in Update
					coroutine.Resume();
				} else {
					// have it start Updating
					coroutine = environment.StartCoroutine<ActionInvocation>(Update());
				}
				return coroutine.coroutine;
			}
			return null;
		}

        /// <summary>
        /// Invoke an Action synchronously and perform no Unity operations (this is missing the Yield instruction to do such)
        /// </summary>
        /// <returns>The actions result.</returns>
		public object RunImmediate() {
			if(CanRun) {
				canYield = false;
				
				try {
					// Each action calls Return synchronously, so the whole tree completes inside
					// this call; Yield requests are ignored in this mode.
					Invoke(action);
				} catch (Exception e) {
					string message = string.Format("Error invoking '{0}': {1} [[\n{2}\n]]", action.Name, e.Message, e.StackTrace);
					try {
						log.Error(message, e);
					} catch {
						log.Error(message);
					}
					error = e;
					SetState(InvocationState.Error);
					throw new ActionInvocationException(message, e);
				}					
				// do finish
				if(stack.Count > 0) {
					string message = string.Format("LOGIC ERROR during evaluation of '{0}' (this means an Action in that tree is not properly implemented)!", action.Name);
					try {
						log.Error(message);
					} catch {
						log.Error(message);
					}
					error = null;
					SetState(InvocationState.Error);
					throw new ActionInvocationException(message, null);
				}
				// State is left unchanged on success, so an immediate run never reaches Complete
				// and can be run again without Reset.
				return result;
				
			} else {
				throw new InvalidOperationException("Cannot Run");
			}
		}

        /// <summary>
        /// Pause invocation of this Action
        /// </summary>
		public void Pause() {
			if(Running) {
				// State is set before the coroutine is paused so listeners see Paused even though
				// the current step may still be finishing.
				SetState(InvocationState.Paused);
				coroutine.Pause();
			}
		}

        /// <summary>
        /// Cancel invocation of this Action (note: UNSUPPORTED)
        /// </summary>
		public void Cancel() {
			if(Running) {
				SetState(InvocationState.Canceled);
				coroutine.Cancel();
				coroutine = null;
			}
		}
		
		/* exposed methods used by actions while executing */
		
		// Invoke an action on the sub tree. This will suspend execution of
		// the calling action until a later Return is called after sub-statements
		// have executed. This mechanism allows us to do things like evaluating
		// expressions, or chain conditional statements all implemented in C#.
		public void Invoke(Action action) {
			if(IsTraceEnabled) {
				Trace("Invoking '"+action.Name+"' ("+action.GetType()+")");
			}
			// Pushed before Start so that a Return called from within Start pops this action and
			// continues its parent.
			stack.Push(action);
			try {
				action.Start(this);
			} catch(Exception e) {
				try {
					string message = string.Format("Error Invoking '{0}': {1} [[\n{2}\n]]", action.Name, e.Message, e.StackTrace);
					log.Error(message, e);
				} catch {
					string message = string.Format("Error Invoking '{0}': {1} [[\n{2}\n]]", action.Name, e.Message, e.StackTrace);
					log.Error(message);
				}
				error = e;
				SetState(InvocationState.Error);
				// Rethrowing with "throw e" resets the stack trace; the original is logged above.
				// Every enclosing Invoke also catches and logs it again.
				throw e;
			}
		}
		
		// Return a result from the current action's execution. A typical generated
		// C# chain-eval method will look like the following:
		// 
		//	void Evaluate() {
		//		switch(currentChild++) {
		//			case 0:
		//				Invoke(child[0]);
		//				break;
		//			case 1:
		//				Invoke(child[1]);
		//				break;
		//			case 2:
		//				Return(child[2].Result);
		//				break;
		//	}
		// 
		//	void Resume() {
		//		switch(currentChild++) {
		//			case 0:
		//				Evaluate-Previous-Expression(ai);
		//				Evaluate();
		//				break;
		//			case 1:
		//				child[0].Resume(ai);
		//				break;
		//			case 2:
		//				child[1].Resume(ai);
		//				break;
		//		}
		//	}
		//
		// If there is a simulation attached and a synchronous child's execution
		// takes a long time, it will be ticked during a frame. So that large computations
		// don't stall the rest of the game engine.
		public void Return(object result) {
			// pop our action off stack and save result
			this.result = result;
			// The caller must have been invoked; calling Return more often than Invoke empties the
			// stack and throws InvalidOperationException.
			Action currentAction = stack.Pop();
			if(IsTraceEnabled) {
				Trace("returned from '"+currentAction.Name+"' -> "+result);
			}
			try {
				if(stack.Count>0) {
					// Continue runs nested inside Return, so deep chains of synchronous actions
					// grow the call stack with the tree's depth.
					stack.Peek().Continue(this, result);
				}
			} catch (System.Exception e) {
				try {
					// The message names the root action, not the one that failed to continue.
					string message = string.Format("Error Continuing '{0}': {1} [[\n{2}\n]]", action.Name, e.Message, e.StackTrace);
					log.Error(message, e);
				} catch {
					string message = string.Format("Error Continuing '{0}': {1} [[\n{2}\n]]", action.Name, e.Message, e.StackTrace);
					log.Error(message);
				}
				error = e;
				SetState(InvocationState.Error);
				throw e;
			}
		}
		
		// debug aid, prints a stack trace to the console
		private void PrintStack() {
			string stackString = String.Empty;
			foreach(var action in stack) {
				stackString += action.Name+"\n";
			}
			log.Info(action.Name+" current stack\n"+stackString);
		}

        /// <summary>
        /// Call a Unity YieldInstruction during the execution of an Action subtree.  This is required to
        /// do normal Unity operations.
        /// </summary>
        /// <param name="yi"></param>
        public void Yield(YieldInstruction yi) {
			// Only one pending yield is allowed per step; an action must call Yield at most once
			// before control returns to Update.
			if(currentYieldInstruction != null) {
				throw new InvalidOperationException("Cannot yield while still yielding on something else");
			} else {
				currentYieldInstruction = yi;
			}
		}
		
		/* private busy-work */

		public bool IsTraceEnabled { get { return log.IsDebugEnabled; } }

		/// <summary>
		/// Prints an indented string to the console indented by the number of
		/// stack frames currently in effect in order to print a visual rendering
		/// of the state of the action stack.
		/// </summary>
		/// <param name="msg"></param>
		public void Trace(string msg) {
			log.Debug(new string ('\t', stack.Count) + msg);
		}

		/// <summary>
		/// A managed coroutine that handles yields. Start a new coroutine managed
		/// by the ActionScript VM.
		/// </summary>
		private IEnumerator Update() {
			try {
				Invoke(action);
			} catch {
				// Invoke has already set the Error state and logged, so the coroutine just ends
				// here.
				coroutine = null;
				yield break;
			}
			while (currentYieldInstruction != null) {
				if(IsTraceEnabled) {
					Trace("Yielding for '"+stack.Peek().Name+"' "+UnityEngine.Time.realtimeSinceStartup);
				}
				// After the Unity wait finishes, the action on top of the stack is resumed, and it
				// may Yield again to keep the loop going.
				yield return currentYieldInstruction;
				currentYieldInstruction = null;
				if(IsTraceEnabled) {
					Trace("Resuming '"+stack.Peek().Name+"' "+UnityEngine.Time.realtimeSinceStartup);
				}
				try {
					stack.Peek().Resume(this);
				} catch(System.Exception e) {
					coroutine = null;
					try {
						string message = string.Format("Error invoking '{0}': {1} [[\n{2}\n]]", action.Name, e.Message, e.StackTrace);
						log.Error(message, e);
					} catch {
						string message = string.Format("Error invoking '{0}': {1} [[\n{2}\n]]", action.Name, e.Message, e.StackTrace);
						log.Error(message);
					}
					error = e;
					SetState(InvocationState.Error);
					yield break;
				}				
			}
			// do finish
			if(stack.Count > 0) {
				coroutine = null;
				string message = string.Format("LOGIC ERROR during evaluation of '{0}' (this means an Action in that tree is not properly implemented)!", action.Name);
				log.Error(message);
				error = null;
				SetState(InvocationState.Error);
				yield break;
			}
			// Complete is set only here, so only a coroutine run with Run reaches the Complete
			// state.
			SetState(InvocationState.Complete);
			// tell external coroutine anyone waiting for this invocation to be done
			coroutine = null;
			yield return this;
		}
		/// <summary>
        /// Get the most recent action of a given type on the invocation stack
		/// </summary>
		/// <returns>The depth of the found action, or -1 if none was found.</returns>
		/// <param name="action">The found action, or null.</param>
		/// <typeparam name="T">The type of action to look for.</typeparam>
		public int GetMosRecentAction<T>(out T action) where T: Action { 
			action = null;
			int i = 0;
			foreach(var stackAction in this.stack) {
				if(stackAction is T) {
					action = stackAction as T;
					// The stack enumerates from the top, so the returned depth counts from the
					// bottom: the top of a 3-deep stack gives 3, the bottom gives 1.
					return this.stack.Count - i;
				}
				i++;
			}
			return -1;
		}
	}
}
