using UnityEngine;

/// <summary>
/// A reward the player can be given, at once or with particles flying from a screen position.
/// </summary>
public interface IReward<T>
{
	T GetReward();
	void ApplyReward();
	void ApplyWithParticles(Vector3 originScreenPos);
}

namespace TorvaRa
{
	public interface IState
	{
		void Enter();
		void Execute();
		void Exit();
	}

	public interface IItem<T>
	{
	}

	/// <summary>
	/// Marks a type whose public properties CopyFrom may copy.
	/// </summary>
	public interface ICopyable<T>
	{
	}

	public interface iConditionalObject
	{
		bool MeetsCondition();
	}
}
