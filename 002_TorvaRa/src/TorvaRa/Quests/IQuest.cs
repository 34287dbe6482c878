/*
 * A quest: its completion flag and start, end and loaded hooks.
 */
namespace TorvaRa.Quests
{
	public interface IQuest
	{
		bool IsComplete { get; }

		void OnStartQuest();
		void OnEndQuest(bool wasComplete);
		void OnQuestLoaded();
	}
}
