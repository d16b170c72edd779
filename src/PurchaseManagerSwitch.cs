using UnityEngine;
using Telmeno;

public class PurchaseManagerSwitch : MonoBehaviour
{
    static PurchaseEventListener purchaseListener = null;
    public bool DisablePurchase = false;

    static PurchaseManager purchaseManager = null;
	void Awake () {
        if (DisablePurchase == false)
        {
            #if UNITY_EDITOR || UNITY_ANDROID
            purchaseManager = new GoogleIABPurchaseManager();
            purchaseListener = new GoogleIABEventListener();
            #endif
            #if UNITY_IPHONE
            purchaseManager = new StoreKitPurchaseManager();
            purchaseListener = new StoreKitEventListener();
            #endif
            if (purchaseManager != null)
            {
                purchaseManager.RegisterEvents(gameObject);
            }
            if (purchaseListener != null)
            {
                purchaseListener.RegisterCallBacks();
            }
        }
	}

    void Start()
    {
        if (purchaseListener != null)
        {
            purchaseListener.Init();
        }
        if (purchaseManager != null)
        {
            purchaseManager.Init();
        }
    }

    void OnDestroy()
    {
        if (purchaseManager != null)
        {
            purchaseManager.UnRegisterEvents(gameObject);
        }
        if (purchaseListener != null)
        {
            purchaseListener.UnRegisterCallBacks();
        }
    }
	
	void Update () {
        if (purchaseManager != null)
        {
            purchaseManager.Update();
        }
    }

    public static bool IsDisablePurchase()
    {
        return (purchaseListener == null);
    }

    public static bool IsReady()
    {
        if (purchaseListener != null)
        {
            return purchaseListener.IsReady();
        }
        else
        {
            return false;
        }
    }

    public static bool IsPriceSet()
    {
        if (purchaseListener != null)
        {
            return purchaseListener.IsPriceSet();
        }
        else
        {
            return false;
        }
    }

    public static bool SetPrice()
    {
        if (purchaseListener != null)
        {
            return purchaseListener.SetPrice();
        }
        else
        {
            return false;
        }
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            Debug.Log("OnApplicationPause: true");
        }
        else
        {
            Debug.Log("OnApplicationPause: false");
        }
    }
}
