/*
 * Dresses a character model in a costume by copying meshes and materials from a prefab loaded at
 * Resources path "Prefabs/Avatar/<playerName>/<costumeName>". The upper index picks the prefab for
 * cap, helmet, mask, head and eye visibility; the under index picks it for body and both hands.
 * ChangeCostume sets indices by part and refreshes in store mode, while ReplaceCostume, run from
 * Start and OnEnable, reloads the last indices kept in static fields for "Gretel" and "Hansel".
 * UpdateCostume clamps the indices, loads the prefabs, applies them and writes the indices back to
 * those statics.
 */
using UnityEngine;
using System.Collections;

public class CostumeExchange : MonoBehaviour
{
#region insp
	[Auto]
	public GameObject playerCap; //帽子
	[Auto]
	public GameObject playerHelmet; //头盔
	[Auto]
	public GameObject playerMask; //发型面具
	[Auto]
	public GameObject playerHead; //脸
	[Auto]
	public GameObject playerBody; //身体
	[Auto]
	public GameObject playerHandR; //R手
	[Auto]
	public GameObject playerHandL; //L手
	/// <summary>
	/// All entries are switched on or off together, following hasEyes of the upper costume.
	/// </summary>
	public GameObject[] playerEyes; //眼睛
	public string playerName; //角色名
	/// <summary>
	/// Slot 0 holds the prefab the upper parts are copied from; in store mode the array has
	/// Costumes.Length + 1 slots, with slot i + 1 loaded for Costumes[i].
	/// </summary>
	public GameObject[] costumeUpperPrefab; //上衣
	/// <summary>
	/// Index into Costumes, clamped to 0 through Costumes.Length - 1 on each refresh.
	/// </summary>
	private int costumeUpperNumber;
	public GameObject[] costumeUnderPrefab; //裤子
	private int costumeUnderNumber;
	public bool costumeHasEyes;
	
	/// <summary>
	/// Static, so shared by all instances; UpdateCostume writes them and ReplaceCostume reads them,
	/// which carries a choice across re-enabling and between instances of the same character.
	/// </summary>
	public static int gretelUpperNumber = 0;
	public static int gretelUnderNumber = 0;
	
	public static int hanselNumber = 0;
	public static int hanselUpperNumber = 0;
	public static int hanselUnderNumber = 0;
	public static int gretelNumber = 0;
#endregion

	[Auto]
	public CostumeState[] Costumes;
	private Hashtable stateTable = new Hashtable();
	public int HatIndex{
		get{ return costumeUpperNumber; }
	}
	public int ClothesIndex{
		get{ return costumeUnderNumber; }
	}
	void Start ()
	{
		ReplaceCostume();
	}

	void OnEnable()
	{
		ReplaceCostume();
	}

	void Update () {



	}
	/// <summary>
	/// Finds the first costume whose costumeName matches; when none does, idx stays 0, so costume 0
	/// is applied.
	/// </summary>
	public void ChangeCostume(int part, string costumeName){
		int cnt = Costumes.Length;
		int idx = 0;
		for(int i = 0; i < cnt; i++)
		{
			if(Costumes[i].costumeName == costumeName)
			{
				idx = i;
				break;
			}
		}
		ChangeCostume(part, idx);
	}
	
	/// <summary>
	/// Part 0 sets both indices, 1 only the upper, 2 only the under; any other part leaves both
	/// unchanged but still refreshes. Out-of-range values are clamped, e.g. with 4 costumes an
	/// index of 9 becomes 3 and -2 becomes 0.
	/// </summary>
	public void ChangeCostume(int part, int costumeIndex){
		switch(part){
			case 0:
				costumeUpperNumber = costumeIndex;
				costumeUnderNumber = costumeIndex;
				break;
			case 1:
				costumeUpperNumber = costumeIndex;
				break;
			case 2:
				costumeUnderNumber = costumeIndex;
				break;
		}
		if (costumeUpperNumber > Costumes.Length - 1) {
			costumeUpperNumber = Costumes.Length - 1;
		}
		if (costumeUnderNumber > Costumes.Length - 1) {
			costumeUnderNumber = Costumes.Length - 1;
		}
		if (costumeUpperNumber < 0) {
			costumeUpperNumber = 0;
		}
		if (costumeUnderNumber < 0) {
			costumeUnderNumber = 0;
		}
		UpdateCostume(true);
	}
	
	public void ReplaceCostume()
	{
		// Only these two names restore saved indices; for any other name the instance's current
		// indices are reapplied.
		if (playerName == "Gretel") {

			costumeUpperNumber = gretelUpperNumber;
			costumeUnderNumber = gretelUnderNumber;
		}
		if (playerName == "Hansel") {
			
			costumeUpperNumber = hanselUpperNumber;
			costumeUnderNumber = hanselUnderNumber;
		}
		UpdateCostume(false);
	}
	
	/// <summary>
	/// isInStore keeps the multi-slot arrays built for the store; otherwise both arrays shrink to
	/// the single worn prefab.
	/// </summary>
	private void UpdateCostume(bool isInStore){
		if (costumeUpperNumber > Costumes.Length - 1) {
			costumeUpperNumber = Costumes.Length - 1;
		}
		if (costumeUnderNumber > Costumes.Length - 1) {
			costumeUnderNumber = Costumes.Length - 1;
		}
		if (costumeUpperNumber < 0) {
			costumeUpperNumber = 0;
		}
		if (costumeUnderNumber < 0) {
			costumeUnderNumber = 0;
		}
		if(isInStore){
			// Rebuilds the arrays only when neither already has Costumes.Length + 1 slots, so
			// repeated store refreshes reuse the prefabs loaded earlier and reload only slot 0.
			if(costumeUpperPrefab.Length != Costumes.Length+1 && costumeUnderPrefab.Length != Costumes.Length+1){
				//有变化，则显示了不同物品，数组里是原来和购物中的所有物品
				costumeUpperPrefab = new GameObject[Costumes.Length + 1];
				costumeUnderPrefab = new GameObject[Costumes.Length + 1];
				for(int i=0;i<Costumes.Length;i++){
					costumeUpperPrefab[i + 1] = Resources.Load("Prefabs/Avatar/"+playerName+"/"+Costumes[i].costumeName) as GameObject;
					costumeUnderPrefab[i + 1] = Resources.Load("Prefabs/Avatar/"+playerName+"/"+Costumes[i].costumeName) as GameObject;
					StartCoroutine (WaitForSecond (0.05f));
				}
			}
			costumeHasEyes = Costumes[costumeUpperNumber].hasEyes;
			costumeUpperPrefab[0] = Resources.Load("Prefabs/Avatar/"+playerName+"/"+Costumes[costumeUpperNumber].costumeName) as GameObject;
			costumeUnderPrefab[0] = Resources.Load("Prefabs/Avatar/"+playerName+"/"+Costumes[costumeUnderNumber].costumeName) as GameObject;
		}else{
			//没有变化，则显示的是参观服装界面上的物品

			costumeHasEyes = Costumes[costumeUpperNumber].hasEyes;
			// Replacing the arrays with one-slot arrays means the next store refresh finds a
			// different length and reloads every costume.
			costumeUpperPrefab = new GameObject[] {Resources.Load("Prefabs/Avatar/"+playerName+"/"+Costumes[costumeUpperNumber].costumeName) as GameObject};
			costumeUnderPrefab = new GameObject[] {Resources.Load("Prefabs/Avatar/"+playerName+"/"+Costumes[costumeUnderNumber].costumeName) as GameObject};
		}
		
		//开始换装
		
		if (costumeUpperPrefab [0].transform.Find (playerCap.name) != null) {
			// Each part is matched to a child of the prefab with the same name: when found, the
			// part is shown with that child's mesh and material, otherwise it is hidden.
			playerCap.SetActive (true);
			playerCap.GetComponent<MeshFilter>().sharedMesh = costumeUpperPrefab [0].transform.Find (playerCap.name).GetComponent<MeshFilter>().sharedMesh;
			playerCap.GetComponent<MeshRenderer>().sharedMaterial = costumeUpperPrefab [0].transform.Find (playerCap.name).GetComponent<MeshRenderer> ().sharedMaterial;
		} else {
			playerCap.SetActive (false);

		}
		
		if (costumeUpperPrefab [0].transform.Find (playerHelmet.name) != null) {
			playerHelmet.SetActive (true);
			playerHelmet.GetComponent<MeshFilter>().sharedMesh = costumeUpperPrefab [0].transform.Find (playerHelmet.name).GetComponent<MeshFilter>().sharedMesh;
			playerHelmet.GetComponent<MeshRenderer>().sharedMaterial = costumeUpperPrefab [0].transform.Find (playerHelmet.name).GetComponent<MeshRenderer> ().sharedMaterial;
		} else {
			playerHelmet.SetActive (false);
		}
		
		if (costumeUpperPrefab [0].transform.Find (playerMask.name) != null) {
			playerMask.SetActive (true);
			playerMask.GetComponent<MeshFilter>().sharedMesh = costumeUpperPrefab [0].transform.Find (playerMask.name).GetComponent<MeshFilter>().sharedMesh;
			playerMask.GetComponent<MeshRenderer>().sharedMaterial = costumeUpperPrefab [0].transform.Find (playerMask.name).GetComponent<MeshRenderer> ().sharedMaterial;
		} else {
			playerMask.SetActive (false);
		}
		
		if (costumeUpperPrefab [0].transform.Find (playerHead.name) != null) {
			playerHead.SetActive (true);
			// Head and body are skinned on the character but take their mesh from the prefab
			// child's MeshFilter and their material from its MeshRenderer.
			playerHead.GetComponent<SkinnedMeshRenderer>().sharedMesh = costumeUpperPrefab [0].transform.Find (playerHead.name).GetComponent<MeshFilter>().sharedMesh;
			playerHead.GetComponent<SkinnedMeshRenderer>().sharedMaterial = costumeUpperPrefab [0].transform.Find (playerHead.name).GetComponent<MeshRenderer>().sharedMaterial;
		} else {
			playerHead.SetActive (false);
		}
		
		// Body and hands come from the under prefab, not the upper one.
		if (costumeUnderPrefab [0].transform.Find (playerBody.name) != null) {
			playerBody.SetActive (true);
			playerBody.GetComponent<SkinnedMeshRenderer>().sharedMesh = costumeUnderPrefab [0].transform.Find (playerBody.name).GetComponent<MeshFilter>().sharedMesh;
			playerBody.GetComponent<SkinnedMeshRenderer>().sharedMaterial = costumeUnderPrefab [0].transform.Find (playerBody.name).GetComponent<MeshRenderer>().sharedMaterial;
		} else {
			playerBody.SetActive (false);
		}
		
		if (costumeUnderPrefab [0].transform.Find (playerHandR.name) != null) {
			playerHandR.SetActive (true);
			playerHandR.GetComponent<MeshFilter>().sharedMesh = costumeUnderPrefab [0].transform.Find (playerHandR.name).GetComponent<MeshFilter>().sharedMesh;
			playerHandR.GetComponent<MeshRenderer>().sharedMaterial = costumeUnderPrefab [0].transform.Find (playerHandR.name).GetComponent<MeshRenderer>().sharedMaterial;
		} else {
			playerHandR.SetActive (false);
		}
		
		if (costumeUnderPrefab [0].transform.Find (playerHandL.name) != null) {
			playerHandL.SetActive (true);
			playerHandL.GetComponent<MeshFilter>().sharedMesh = costumeUnderPrefab [0].transform.Find (playerHandL.name).GetComponent<MeshFilter>().sharedMesh;
			playerHandL.GetComponent<MeshRenderer>().sharedMaterial = costumeUnderPrefab [0].transform.Find (playerHandL.name).GetComponent<MeshRenderer>().sharedMaterial;
		} else {
			playerHandL.SetActive (false);
		}
		
		
		if (!costumeHasEyes) {
			
			for (int eyesNum=0; eyesNum<playerEyes.Length; eyesNum++) {
				
				playerEyes [eyesNum].SetActive (false);
			}
			
		} else {
			
			for (int eyesNum=0; eyesNum<playerEyes.Length; eyesNum++) {
				
				playerEyes [eyesNum].SetActive (true);
			}
			
		}
		
		// Saving back here lets ReplaceCostume on any instance with the same name restore this
		// costume later.
		if (playerName == "Gretel") {
			
			gretelUpperNumber = costumeUpperNumber;
			gretelUnderNumber = costumeUnderNumber;
		}
		if (playerName == "Hansel") {
			
			hanselUpperNumber = costumeUpperNumber;
			hanselUnderNumber = costumeUnderNumber;
		}
	}
	
	IEnumerator WaitForSecond(float seconds){
		
		yield return new WaitForSeconds (seconds);
	}
	
	
}
