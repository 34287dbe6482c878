// Stand-in for the Unity engine's Animator and state machine behaviours: no registry serves Unity.
// A controller is the host's description of the states (no clips are played); the animator moves through them in the frame loop.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// The states of an animator, described by the host (the start or a test): the first one is the default state.
	/// </summary>
	public partial class RuntimeAnimatorController : Object
	{
		internal readonly List<AnimatorState> states = new List<AnimatorState>();

		/// <summary>
		/// A state entered when one of the enterOn parameters is triggered or set true; after length seconds it moves
		/// to next, or with no next it stays at its end.
		/// </summary>
		public AnimatorState State(string name, float length, string next = null, params string[] enterOn)
		{
			var state = new AnimatorState { name = name, length = length, next = next, enterOn = enterOn };
			states.Add(state);
			return state;
		}

		internal AnimatorState Find(string name) => states.Find(s => s.name == name);
	}

	public partial class AnimatorState
	{
		internal string name, next;
		internal float length;
		internal string[] enterOn;
		internal readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
		internal readonly List<KeyValuePair<float, string>> events = new List<KeyValuePair<float, string>>();

		/// <summary>A behaviour on this state; each animator runs its own copy.</summary>
		public AnimatorState With(StateMachineBehaviour behaviour)
		{
			behaviours.Add(behaviour);
			return this;
		}

		/// <summary>An animation event: calls the named method on the animator's object when the state's time passes time seconds.</summary>
		public AnimatorState Event(float time, string function)
		{
			events.Add(new KeyValuePair<float, string>(time, function));
			events.Sort((a, b) => a.Key.CompareTo(b.Key));
			return this;
		}
	}

	public partial struct AnimatorStateInfo
	{
		private readonly string stateName;

		public AnimatorStateInfo(string stateName, float normalizedTime)
		{
			this.stateName = stateName;
			this.normalizedTime = normalizedTime;
		}

		public float normalizedTime { get; }

		public bool IsName(string name) => name == stateName;
	}

	public partial class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
	}

	/// <summary>
	/// Keeps parameters and, with a controller, its current state: each frame it takes the transition a set trigger
	/// or bool asks for, advances the state's time, calls its animation events and behaviours, and moves on at its end.
	/// </summary>
	public partial class Animator : Behaviour
	{
		private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		private readonly HashSet<string> triggers = new HashSet<string>();
		private readonly Dictionary<AnimatorState, List<StateMachineBehaviour>> copies = new Dictionary<AnimatorState, List<StateMachineBehaviour>>();
		private RuntimeAnimatorController controller;
		private AnimatorState state;
		private float time;
		private int eventsFired;

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return controller; }
			set
			{
				controller = value;
				state = null;
				copies.Clear();
			}
		}

		public float speed { get; set; } = 1f;

		public void SetTrigger(string name)
		{
			parameters[name] = true;
			triggers.Add(name);
		}

		public void ResetTrigger(string name) => parameters[name] = false;
		public void SetBool(string name, bool value) => parameters[name] = value;
		public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && v is bool b && b;
		public void SetInteger(string name, int value) => parameters[name] = value;
		public int GetInteger(string name) => parameters.TryGetValue(name, out object v) && v is int i ? i : 0;

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
			new AnimatorStateInfo(state?.name ?? "", state == null ? 0f : state.length > 0f ? time / state.length : 1f);

		private void Update()
		{
			if (controller == null || controller.states.Count == 0)
				return;
			if (state == null)
				Enter(controller.states[0]);
			foreach (AnimatorState s in controller.states.ToArray())
			{
				string asked = System.Array.Find(s.enterOn, GetBool);
				if (asked != null && (s != state || triggers.Contains(asked)))
				{
					if (triggers.Remove(asked))
						parameters[asked] = false;
					Enter(s);
					break;
				}
			}
			time += Time.deltaTime * speed;
			for (; eventsFired < state.events.Count && state.events[eventsFired].Key <= time; eventsFired++)
				gameObject.SendMessage(state.events[eventsFired].Value);
			AnimatorState now = state;
			Call(b => b.OnStateUpdate(this, GetCurrentAnimatorStateInfo(0), 0));
			if (now == state && state.next != null && time >= state.length && controller.Find(state.next) is AnimatorState next)
				Enter(next);
		}

		/// <summary>As the engine does by default: a disabled animator starts again from its default state with its parameters cleared.</summary>
		private void OnDisable()
		{
			state = null;
			parameters.Clear();
			triggers.Clear();
		}

		private void Enter(AnimatorState next)
		{
			if (state != null)
				Call(b => b.OnStateExit(this, GetCurrentAnimatorStateInfo(0), 0));
			state = next;
			time = 0f;
			eventsFired = 0;
			Call(b => b.OnStateEnter(this, GetCurrentAnimatorStateInfo(0), 0));
		}

		private void Call(System.Action<StateMachineBehaviour> call)
		{
			if (!copies.TryGetValue(state, out var behaviours))
				copies[state] = behaviours = state.behaviours.ConvertAll(Instantiate);
			foreach (StateMachineBehaviour b in behaviours)
				call(b);
		}
	}
}
