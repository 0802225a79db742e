/*
 * Routes named notifications from posters to registered callbacks through one shared manager that
 * is created on first use. Callers register with AddObserver, post with PostNotification and
 * unregister with RemoveObserver. Each of these static entry points goes through SharedManager, so
 * every caller shares one dictionary that maps names to callback lists. A post wraps the sender,
 * the name and optional data in a Notification and calls the callbacks for that name in the order
 * they were registered. Removal matches callbacks by their delegate Target.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Notification 
{
	public object sender;
	public string name;
	public object data;
	
	public Notification(object aSender, string aName)
	{
		sender = aSender;
		name = aName;
		data = null;
	}
	
	public Notification(object aSender, string aName, object aData)
	{
		sender = aSender;
		name = aName;
		data = aData;
	}
}

public class NotificationManager 
{
	/// <summary>
	/// Keys are notification names. AddObserver creates a list the first time a name is used, and
	/// removal deletes a name once its list is empty.
	/// </summary>
	Dictionary <string, List<Action<Notification>>> notifications = new Dictionary<string, List<Action<Notification>>>();
	
	public NotificationManager()
	{

	}
	
	private static NotificationManager sharedManager = null;
	/// <summary>
	/// Any static entry point creates the instance on first access, so no setup call is needed.
	/// </summary>
	private static NotificationManager SharedManager 
	{
		get 
		{
			if (sharedManager == null)
			{
				sharedManager = new NotificationManager();
			}
			return sharedManager;
		}
	}


	public static void AddObserver(string name, Action<Notification> callback)
	{
		SharedManager._AddObserver(name, callback);
	}
	
	private void _AddObserver(string name, Action<Notification> callback)
	{
		// A null or empty name is logged and ignored, so nothing is stored for it.
		if (name == null || name == String.Empty)
		{
			Debug.Log("Null name specified for notification in AddObserver.");
			return;
		}
		
		if (!notifications.ContainsKey(name))
		{
			notifications[name] = new List<Action<Notification>>();
		}
		
		List<Action<Notification>> notificationList = notifications[name];
		// Duplicates are allowed. A callback added twice is called twice per post, and a removal
		// by target drops both copies.
		notificationList.Add(callback);
	}
	
	/// <summary>
	/// The name passed is null, so the observer's callbacks are removed under every name.
	/// Static-method callbacks have a null Target and would match a null observer.
	/// </summary>
	public static void RemoveObserver(object observer)
	{
		SharedManager._RemoveObserver(observer, null);
	}
	
	/// <summary>
	/// With a name, only that name's list is searched; without one, every list is searched. In both
	/// cases matches are collected first and removed afterwards.
	/// </summary>
	public void _RemoveObserver(object observer, string name)
	{
		List<Action<Notification>> removeList = new List<Action<Notification>>();
		
		if (name != null && name != String.Empty)
		{
			List<Action<Notification>> notificationList = notifications[name];
			
			if (notificationList != null) 
			{
				// Matches go into removeList first, because removing from the list inside this
				// foreach would invalidate its enumerator.
				foreach (Action<Notification> item in notificationList)
				{
					if (item.Target == observer) 
					{
						removeList.Add(item);
					}
				}
				
				foreach (Action<Notification> item in removeList)
				{
					notificationList.Remove(item);
				}
				
				removeList.Clear();
				
				if (notificationList.Count == 0)
				{
					notifications.Remove(name);
				}
			}
		} 
		else 
		{
			List<String> keysToRemove = new List<String>();
			
			// Keys with empty lists are gathered in keysToRemove and deleted after the loop,
			// because the dictionary cannot change while it is being enumerated.
			foreach (KeyValuePair<string, List<Action<Notification>>> item in notifications)
			{
				string key = item.Key;
				List<Action<Notification>> notificationList = item.Value;
				
				foreach (Action<Notification> value in notificationList) 
				{
					if (value.Target == observer) 
					{
						removeList.Add(value);
					}
				}
				
				foreach (Action<Notification> value in removeList)
				{
					notificationList.Remove(value);
				}
				
				// Cleared so that the next key's pass starts with no callbacks left over from this
				// one.
				removeList.Clear();
				
				if (notificationList.Count == 0)
				{
					keysToRemove.Add(key);
				}
			}
			
			foreach (string key in keysToRemove)
			{
				notifications.Remove(key);
			}
			keysToRemove.Clear();
		}
	}
	
	public static void PostNotification(object aSender, string aName)
	{
		PostNotification(aSender, aName, null);
	}
	
	public static void PostNotification(object aSender, string aName, object aData)
	{
		SharedManager.PostNotification(new Notification(aSender, aName, aData));
	}
	
	private void PostNotification(Notification aNotification)
	{
		// A post without a name logs an error and calls no callbacks.
		if (aNotification.name == null || aNotification.name == String.Empty)
		{
			Debug.LogError("Null name sent to PostNotification.");
			return;
		}
		
		if (notifications.ContainsKey(aNotification.name))
		{
			List<Action<Notification>> notificationList = notifications[aNotification.name];
			// Copying to an array lets callbacks add or remove observers during the post without
			// breaking the loop. Callbacks added during a post are not called for that post.
			Action<Notification>[] notificationListArray = notificationList.ToArray();
			
			foreach (Action<Notification> value in notificationListArray) 
			{
				// Each callback's exception is logged and the loop goes on, so one failing
				// observer does not stop the rest.
				try {
					value(aNotification);
				} catch (Exception ex) 
				{
					Debug.LogError("Exception when posting notification " + aNotification.name + ": " + ex.Message + "\n" + ex.StackTrace);
				}
			}
		}
	}
}
