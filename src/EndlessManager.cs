/*
 * Keeps five random area prefabs laid end to end along z, each areaSize long, and recycles them as
 * the player advances. When the player's z passes m_currArea*areaSize, the oldest area is
 * destroyed and a new random one is placed two areas ahead. m_areaList is a ring buffer whose
 * pointer always marks the rearmost area.
 */
using UnityEngine;

public class EndlessManager : MonoBehaviour {
    public Transform[] prefabList;
    private int prefabSize;
    private GameObject m_playerObj;
    /// <summary>
    /// Slot of the oldest area, advanced and wrapped after each replacement.
    /// </summary>
    private int m_listPointer = 0;
    public float areaSize = 105f;
    /// <summary>
    /// Areas start at z 0 to 420; passing z 210 makes this 3, destroys the area at 0 and spawns one
    /// at (3+2)*105 = 525.
    /// </summary>
    private int m_currArea = 2;
    private Object[] m_areaList = new Object[5];
	// Use this for initialization
	void Start () {
	    prefabSize = prefabList.Length;
	    for(int i=0; i<5; i++){
    	    m_areaList[i] = Instantiate(prefabList[Random.Range(0,prefabSize)].gameObject, new Vector3(0, 0, i*areaSize), Quaternion.identity);
	    }
	    m_playerObj = GameObject.FindGameObjectWithTag("Player");
	}
	
	// Update is called once per frame
	void Update () {
	    if(m_playerObj.transform.position.z > m_currArea * areaSize){
	        m_currArea++;
	        
	        Destroy(m_areaList[m_listPointer]);
	        m_areaList[m_listPointer] = Instantiate(prefabList[Random.Range(0,prefabSize)].gameObject, new Vector3(0, 0, (m_currArea+2)*areaSize), Quaternion.identity); 
	        
	        m_listPointer++;
	        if(m_listPointer>=5){
	            m_listPointer = 0;
	        }
	    }
	}
}
