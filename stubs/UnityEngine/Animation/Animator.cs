// Stand-in for the Unity engine's Animator and state machine behaviours (parameters kept, states fired by the host): no registry serves Unity.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class RuntimeAnimatorController : Object
	{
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
	/// Keeps parameters; plays no clips. States move only when the host (start program or test) fires them:
	/// AddBehaviour attaches a behaviour to a state, FireStateEnter/FireStateUpdate/FireStateExit call it.
	/// </summary>
	public partial class Animator : Behaviour
	{
		private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		private readonly List<KeyValuePair<string, StateMachineBehaviour>> behaviours = new List<KeyValuePair<string, StateMachineBehaviour>>();
		private string stateName = "";
		private float normalizedTime;

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public float speed { get; set; } = 1f;

		public void SetTrigger(string name) => parameters[name] = true;
		public void ResetTrigger(string name) => parameters[name] = false;
		public void SetBool(string name, bool value) => parameters[name] = value;
		public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && v is bool b && b;
		public void SetInteger(string name, int value) => parameters[name] = value;
		public int GetInteger(string name) => parameters.TryGetValue(name, out object v) && v is int i ? i : 0;

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(stateName, normalizedTime);

		/// <summary>Attaches a behaviour to the named state (null: to every state).</summary>
		public void AddBehaviour(string state, StateMachineBehaviour behaviour) => behaviours.Add(new KeyValuePair<string, StateMachineBehaviour>(state, behaviour));

		public T GetBehaviour<T>() where T : StateMachineBehaviour
		{
			foreach (var b in behaviours)
				if (b.Value is T t)
					return t;
			return null;
		}

		/// <summary>Makes the named state current at time 0 and calls OnStateEnter on its behaviours.</summary>
		public void FireStateEnter(string state)
		{
			stateName = state;
			normalizedTime = 0f;
			Fire((b, info) => b.OnStateEnter(this, info, 0));
		}

		/// <summary>Moves the current state to the given normalized time and calls OnStateUpdate on its behaviours.</summary>
		public void FireStateUpdate(float time)
		{
			normalizedTime = time;
			Fire((b, info) => b.OnStateUpdate(this, info, 0));
		}

		/// <summary>Calls OnStateExit on the current state's behaviours; no state is current afterwards.</summary>
		public void FireStateExit()
		{
			Fire((b, info) => b.OnStateExit(this, info, 0));
			stateName = "";
		}

		private void Fire(System.Action<StateMachineBehaviour, AnimatorStateInfo> call)
		{
			AnimatorStateInfo info = GetCurrentAnimatorStateInfo(0);
			foreach (var b in behaviours.ToArray())
				if (b.Key == null || b.Key == stateName)
					call(b.Value, info);
		}
	}
}
