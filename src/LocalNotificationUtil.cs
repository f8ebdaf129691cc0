/*
 * Holds the two static native-clear hooks that AllNotificationClear calls after cancelling ELAN
 * notifications.
 */
using UnityEngine;

public class LocalNotificationUtil {
	
	public static void CancelAllNotification_Native(){ }
	
	public static void ClearAllNotification_Native(){ }
}
