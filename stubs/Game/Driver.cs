// Stand-in for the game assembly's Driver: it logs what the loader hands it.
using UnityEngine;

public class Driver : MonoBehaviour
{
    public void SetCDNPath(string path)
    {
        Debug.Log("Driver.SetCDNPath(" + path + ")");
    }

    public void SetStyle(int style)
    {
        Debug.Log("Driver.SetStyle(" + style + ")");
    }

    public void SetAppId(int appId)
    {
        Debug.Log("Driver.SetAppId(" + appId + ")");
    }

    public void SetMiniGame(int miniGameId, string miniGameName)
    {
        Debug.Log("Driver.SetMiniGame(" + miniGameId + ", " + miniGameName + ")");
    }
}
