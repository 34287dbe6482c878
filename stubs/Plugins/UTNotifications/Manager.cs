// Stand-in for the UTNotifications plug-in: no device notifications here, so schedules are kept in memory.
using System;
using System.Collections.Generic;

namespace UTNotifications
{
	public partial class ReceivedNotification
	{
		public readonly string title;
		public readonly string text;
		public readonly int id;
		public readonly IDictionary<string, string> userData;

		public ReceivedNotification(string title, string text, int id, IDictionary<string, string> userData)
		{
			this.title = title;
			this.text = text;
			this.id = id;
			this.userData = userData;
		}
	}

	public partial class Manager
	{
		public delegate void OnSendRegistrationIdHandler(string providerName, string registrationId);
		public delegate void OnNotificationClickedHandler(ReceivedNotification notification);

		public static Manager Instance { get; } = new Manager();

		/// <summary>
		/// Never raised by this stub; UTNotifications raises these when a push registration id
		/// arrives and when a notification is opened.
		/// </summary>
		public event OnSendRegistrationIdHandler OnSendRegistrationId;
		public event OnNotificationClickedHandler OnNotificationClicked;

		private readonly Dictionary<int, (DateTime triggerDateTime, ReceivedNotification notification)> scheduled = new Dictionary<int, (DateTime, ReceivedNotification)>();

		public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
		{
			return true;
		}

		public void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
		{
			scheduled[id] = (triggerDateTime, new ReceivedNotification(title, text, id, userData));
			UnityEngine.EngineHost.Tell("notification " + id + " scheduled for " + triggerDateTime.ToString("u") + ": " + title + " / " + text);
		}

		public void CancelNotification(int id)
		{
			scheduled.Remove(id);
		}

		public void CancelAllNotifications()
		{
			scheduled.Clear();
		}
	}
}
