/*
 * Runs in edit mode and treats its two bool fields as one-shot buttons: setButtonNow copies
 * buttonRoot's children into buttonArray by index, and setLineNow draws a line from lineTemplate
 * between each consecutive pair of non-null buttons. Only one action runs per Update, with the
 * button copy first.
 */
using UnityEngine;

[ExecuteInEditMode]
public class StageButtonLine : MonoBehaviour {
	public	bool		setLineNow = false;
	[AutoAttribute]
	public	GameObject[]	buttonArray;
	public	GameObject	lineTemplate;
	
	public	bool		setButtonNow = false;
	public	GameObject	buttonRoot;
	
	void Update () {
		if (buttonArray == null || lineTemplate == null) {
			return;
		}
		if (setButtonNow) {
			setButtonNow = false;
			if(buttonRoot != null){
				for(int i=0; i<buttonRoot.transform.childCount; i++){
					buttonArray.SetValue(buttonRoot.transform.GetChild(i).gameObject, i);
				}
			}			
		}
		else if (setLineNow) {
			setLineNow = false;
			int index = 0;
			GameObject pre = null;
			foreach (GameObject obj in buttonArray) {
				if (obj != null) {
					if (index > 0 && pre != null) {
						GameObject tObj = Instantiate(lineTemplate) as GameObject;
						UIWidget tUIWidget = tObj.GetComponent<UIWidget>();
						tObj.transform.parent = transform;
						tObj.transform.localRotation = Quaternion.identity;
						tObj.transform.localScale = Vector3.one;
						
						Vector3	cObjPos = obj.transform.position;
						Vector3	pObjPos = pre.transform.position;
						
						Vector3	dirPos = cObjPos - pObjPos;
						Vector3	midPos = (cObjPos + pObjPos) / 2.0f;
						
						
						tObj.transform.position = midPos;
						if (tUIWidget != null) {
							UIRoot tUIRoot = NGUITools.FindInParents<UIRoot>(transform);
							// Width scales the world distance by half the UIRoot's manual height
							// to get widget pixels.
							tUIWidget.width = (int)(dirPos.magnitude * tUIRoot.manualHeight * 0.5f);
						}
						if (dirPos.x == 0.0f) {
							tObj.transform.eulerAngles = new Vector3(0, 0, 90);
						}
						else {
							// Atan gives an angle from -90 to 90 degrees, which is enough for a
							// line with no direction; a step of (1, 1) gives 45 degrees, and a
							// vertical step takes the branch above.
							float lineRate = dirPos.y / dirPos.x;
							float degree = Mathf.Atan(lineRate) * Mathf.Rad2Deg;
							tObj.transform.eulerAngles = new Vector3(0, 0, degree);
						}
					}
					pre = obj;
					index++;
				}
			}
		}
	}
}
