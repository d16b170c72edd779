/*
 * Base store-callback listener whose methods do nothing and report ready, price-set and set-price
 * success; platform subclasses override them.
 */
using UnityEngine;

public class PurchaseEventListener
{
    public virtual void Init() { }
    public virtual bool IsReady() { return true; }
    public virtual bool IsPriceSet() { return true;}
    public virtual bool SetPrice() { return true; }
    public virtual void RegisterCallBacks() { }
    public virtual void UnRegisterCallBacks() { }
}
