/*
 * At startup it broadcasts the bundle version for display, with a suffix chosen by which server
 * the configured server path matches: no suffix for the first match, Test Server for the second,
 * Unknown IP otherwise.
 */
using UnityEngine;
using Telmeno;

public class OptionPanel : MonoBehaviour
{

  
  void Start()
  {
    if (UtilityConfig.DEMO_SERVER_PATH.Contains("game-server.example"))
    {
      EventManager.Broadcast("SetVersionText", gameObject, true, CurrentBundleVersion.version);
    }
    else if (UtilityConfig.DEMO_SERVER_PATH.Contains("203.0.113.10"))
    {
      EventManager.Broadcast("SetVersionText", gameObject, true, CurrentBundleVersion.version + " Test Server");
    }
    else
    {
      EventManager.Broadcast("SetVersionText", gameObject, true, CurrentBundleVersion.version + " Unknown IP");
    }
    

  }
  

  void Update()
  {
    
  }
}
