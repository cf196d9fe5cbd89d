// Stand-in for Unity's Java player class com.unity3d.player.UnityPlayer: the activity the game runs in.
namespace com.unity3d.player
{
    public class UnityPlayer
    {
        public static UnityPlayerActivity currentActivity = new UnityPlayerActivity();
    }

    public class UnityPlayerActivity
    {
    }
}
