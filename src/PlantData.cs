/*
 * Serializable inspector record of a plant prefab with plantTaketime and energyAmount values.
 */
using UnityEngine;
using Telmeno;

[System.Serializable]
public class PlantData{
    public GameObject prefabObj;
    public int plantTaketime;
    public int energyAmount;
}
