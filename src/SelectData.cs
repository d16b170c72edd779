/*
 * Plain holder for one selection: a flag marking it as a suit, plus its ID.
 */
using UnityEngine;

public class SelectData{

	public bool selectSuit;
	public string selectID;

	public SelectData(bool isSuit, string id){
		selectSuit = isSuit;
		selectID = id;
	}
}
