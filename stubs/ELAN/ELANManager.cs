// Stand-in for the ELAN local notification plugin (ELANManager): the device's list of scheduled
// notifications, kept in memory. A notification sent with the ID of one already scheduled replaces it.
using System.Collections.Generic;

public static class ELANManager
{
	static readonly List<ELANNotification> s_scheduled = new List<ELANNotification>();

	internal static void Schedule(ELANNotification notification)
	{
		s_scheduled.RemoveAll(n => n.ID == notification.ID);
		s_scheduled.Add(notification);
	}

	public static void CancelAllNotifications()
	{
		s_scheduled.Clear();
	}
}
