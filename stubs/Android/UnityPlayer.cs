// Stand-in for the Unity player's Java class com.unity3d.player.UnityPlayer: the current activity, and
// UnitySendMessage, which calls a method by name on a scene object with a string argument.
namespace com.unity3d.player
{
    public class UnityPlayerActivity { }

    public class UnityPlayer
    {
        public static UnityPlayerActivity currentActivity = new UnityPlayerActivity();

        public static void UnitySendMessage(string gameObject, string methodName, string message)
        {
            UnityEngine.GameObject target = UnityEngine.GameObject.Find(gameObject);
            if (target != null) target.SendMessage(methodName, message);
        }
    }
}
