/*
 * Starts Umeng analytics on wake with an app key and the selected channel's name, then keeps the
 * first instance alive across scene loads.
 */
using UnityEngine;

public class UGame : MonoBehaviour {

    [SerializeField]
    public Channel channel = Channel.AppStore;
    string[] channelName = new string[3] { "AppStore", "TapTap", "GooglePlay" };
    string[] channelID = new string[3] { "YOUR_UMENG_APPKEY_APPSTORE", "YOUR_UMENG_APPKEY_TAPTAP", "0" };


    public enum Channel
    {
        AppStore,
        TapTap,
        GooglePlay
    }

    static UGame instance;

    void Awake()
    {
        // 初始化第三方SDK
        Umeng.Analytics.StartWithAppKeyAndChannelId(channel == Channel.AppStore ? channelID[0] : channelID[1], channelName[(int)channel]);

        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this);
        }
    }
}
