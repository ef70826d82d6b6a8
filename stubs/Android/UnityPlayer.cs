// Stand-in for Unity's Android player class com.unity3d.player.UnityPlayer (not the real one): it holds the activity and carries the Java side's messages to the scene.
using UnityEngine;

namespace com.unity3d.player
{
	/// <summary>
	/// The Java class that Main reaches through AndroidJavaClass.
	/// </summary>
	public static class UnityPlayer
	{
		/// <summary>
		/// The running activity; the host sets it to a ChordActivity.
		/// </summary>
		public static ChordActivity currentActivity;

		/// <summary>
		/// Finds the object by name and sends it the message, as the Java side does to reach Main and Ball.
		/// </summary>
		public static void UnitySendMessage(string objectName, string methodName, string arg)
		{
			GameObject target = GameObject.Find(objectName);
			if (target == null)
			{
				System.Console.Error.WriteLine("UnitySendMessage: no object named " + objectName);
				return;
			}
			target.SendMessage(methodName, arg);
		}
	}
}
