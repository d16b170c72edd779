using UnityEngine;

// send login request to server
public class login : MonoBehaviour {

    private const int EV_LOGIN_RESP = 920201;
    
	// Use this for initialization
	void Start () {
        // Registers the reply type with the dispatcher so the response can be routed to
        // OnReceiveMsg.
        MessageDispatcher.AddEventListener(EV_LOGIN_RESP, OnReceiveMsg);
        MessageDispatcher.RegisterClass(EV_LOGIN_RESP, typeof(DLogin));
	}
	
	// Update is called once per frame
	void Update () {
	    
	}

    void OnClick()
    {
        Login();
    }

    void Login()
    {
        ULogin ul = new ULogin();
        ul.Send(null);
    }


    void OnReceiveMsg(DMessageBase msg)
    {
        if (msg is DLogin)
        {
 
        }
    }
}
