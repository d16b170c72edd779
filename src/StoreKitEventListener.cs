/*
 * StoreKit listener keeping every default of PurchaseEventListener unchanged.
 */
using UnityEngine;
using Prime31;

public class StoreKitEventListener : PurchaseEventListener
{
}
