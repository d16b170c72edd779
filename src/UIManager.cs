/*
 * Keeps a single UIManager that maps each UIType to a screen script in UIScriptTable and to its
 * instantiated prefab root in UIGObjTable. getUI creates the script by reflection and then calls
 * getUIGObj. getUIGObj instantiates the prefab under the center anchor and, when a script is
 * registered, calls its initUIGObj and init. showUI also tracks central screens: those sharing the
 * current parent group are stacked in a list, and a screen from another group transfer-hides that
 * list. Update passes frame time to each screen that does not report itself hidden, and unloading
 * destroys the root and drops both entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections; //Hashtable

/// <summary>
/// UI管理类
/// </summary>
public class UIManager
{
	//UI Anchor
    private const string ANCHOR_TOP = "UI_Anchor_Top";
    private const string ANCHOR_CENTER = "UI_Anchor_Center";
    private const string ANCHOR_BOTTOM = "UI_Anchor_Bottom";
    
    /// <summary>
    /// Created on first access. This is a plain class: init finds UIAnchor and the other scene
    /// references by name, so the anchors must be in the scene by then, because loadUIGObj
    /// parents every prefab under UIAnchor.
    /// </summary>
    public static UIManager instance
    {
        get
        {
            // The first access returns a new instance without calling init. The next access finds
            // UIAnchor null and calls init, which then runs on every access for as long as the
            // center anchor is not found.
            if (mInstance == null)
            {
                mInstance = new UIManager();
            }
            // The anchors die with their scene; those of the scene loaded since take their place.
            else if (mInstance.UIAnchor == null) mInstance.init();
            return mInstance;
        }
    }
	//UI完成初始化的回调函数类型
	public delegate void VoidDelegate();

    //UI完成初始化的回调函数
	private VoidDelegate initFinishedCB;

    static private UIManager mInstance;
	
    private Hashtable UIScriptTable = new Hashtable();
    private Hashtable UIGObjTable = new Hashtable();
    
    public GameObject UIAnchor;
    public GameObject UIAnchorTop;
    public GameObject UIAnchorBottom;
    
    public Camera UICam;

    //私有构造函数
    private UIManager()
    {
        
    }
	
	public static int UIWidth = 960;
    public static float MinAspect = 1.5f;

    //==================================CentralUI window===========================================
    private static UIBase m_curCentralUI;

    private List<UIBase> m_centralUIList = new List<UIBase>();

    /// <summary>
    /// Clears the central UI list.
    /// </summary>
    public void ClearCentralUIList()
    {
        m_centralUIList.Clear();
    }

    //====================================Common======================================
    /// <summary>
    /// 初始化
    /// </summary>
    public void init()
    {  
        // GameObject.Find only finds active objects and gives null when nothing matches.
        UIAnchor = GameObject.Find(ANCHOR_CENTER);
        UIAnchorTop = GameObject.Find(ANCHOR_TOP);
        UIAnchorBottom = GameObject.Find(ANCHOR_BOTTOM);
    }

	/// <summary>
	/// UIManager管理的所有UIBase更新函数
	/// </summary>
	/// <param name='dt'>
	/// 帧间隔时间
	/// </param>
    public void Update(float dt)
    {
        // Values are copied first because a screen's Update may load or unload a screen, which
        // changes UIScriptTable.
        foreach (UIBase ui in new ArrayList(UIScriptTable.Values))
        {
			if (!ui.IsHide())
            {
                ui.Update(dt);
            }
        }
    }


    private void onloadedPackage(UnityEngine.Object obj, string name, params object[] args)
    {
        if (initFinishedCB != null)
        {
            initFinishedCB();
        }
    }


    /// <summary>
    /// /注册的UI初始化完成的回调函数
    /// </summary>
    public void registerInitFinishedCB(VoidDelegate cb)
    {
        // Removing before adding means that registering the same delegate twice still leaves only
        // one subscription.
        initFinishedCB -= cb;       //防止重复注册
        initFinishedCB += cb;
    }

    /// <summary>
    /// /反注册的UI初始化完成的回调函数
    /// </summary>
    public void unregisterInitFinishedCB(VoidDelegate cb)
    {
        initFinishedCB -= cb;
    }

    private GameObject loadUIGObj(UIType type)
    {
        // The same string value of type serves as the prefab file name, as the GameObject name,
        // and as the class name in loadUIScript.
        string uiPath = UtilityConfig.instance.getPrefabsUIPath() + CommonFunc.GetStringValue(type);

        GameObject go = (GameObject)UnityEngine.Object.Instantiate(ResourceCenter.instance.getResource(uiPath, ".prefab"));

        go.name = CommonFunc.GetStringValue(type);
        // Needs UIAnchor set by init; if it is null, this line throws.
        go.transform.parent = this.UIAnchor.transform;
        // Setting the parent keeps the world scale, so the local scale is forced back to 1.
        go.transform.localScale = new Vector3(1, 1, 1);
        // The prefab was instantiated at its saved position, and reparenting kept that as a world
        // position. Copying it into localPosition makes it an offset from the anchor: a prefab
        // saved at (0, 100, 0) ends up 100 above the anchor.
        go.transform.localPosition = go.transform.position;

        return go;
    }

    #region Unload

    public void TransferUnloadUIGObj(UIType type)
    {
        // getUIGObj loads the prefab if it is absent, so unloading a type that was never loaded
        // instantiates it first.
        UITransfer transfer = getUIGObj(type).GetComponent<UITransfer>();
        if (transfer != null)
        {
            transfer.StartTransferUnloadUI(type);
        }
        else
        {
            Debug.LogWarning("TransferUnloadUIGObj: Can't find UITransfer: type=" + type);
            unloadUIGObj(type);
        }
    }

    /// <summary>
    /// 删除UI Prefab对象
    /// </summary>
    /// <param name="type">UIType</param>
    public void unloadUIGObj(UIType type)
    {
        // With no root stored, any script entry for the type is left in place.
        if (!UIGObjTable.ContainsKey(type))
            return;

        //删除UI GameObject
        UnityEngine.Object.Destroy(UIGObjTable[type] as GameObject);
        UIGObjTable.Remove(type);

        if (UIScriptTable.ContainsKey(type))
        {
            // Dropping the script means the next getUI creates a fresh UIBase instance with fresh
            // state.
            UIScriptTable.Remove(type);
        }
        else
        {
            // Reached when a root was loaded without a script, as getUIGObj can do when called
            // directly.
            Debug.LogError("unloadUIGObj: type=" + type);
        }
    }

    /// <summary>
    /// 删除所有UI Prefab对象
    /// </summary>
    public void unloadAllUIGObj()
    {
        // Keys are copied first because unloadUIGObj removes from UIGObjTable, and changing a
        // Hashtable while enumerating it throws InvalidOperationException.
        List<UIType> objs = new List<UIType>();
        foreach (UIType type in UIGObjTable.Keys)
        {
            objs.Add(type);
        }

        foreach (UIType type in objs)
        {
            unloadUIGObj(type);
        }
    }
    
    #endregion

	public GameObject getUIGObj(UIType type)
    {
        GameObject go;
        if (UIGObjTable.ContainsKey(type))
        {
            go = UIGObjTable[type] as GameObject;
            // A stored root that has been destroyed compares equal to null, so its entry is
            // removed and the prefab is loaded again.
            if(go != null)
                return go;
            
            UIGObjTable.Remove(type);
        }

        go = loadUIGObj(type);
        UIGObjTable.Add(type, go);

        // Only a script already registered is initialised. getUI registers the script before
        // calling this, so init runs on new screens, and it runs again after every reload.
        if (UIScriptTable.ContainsKey(type))
        {
            UIBase ui = UIScriptTable[type] as UIBase;
            ui.initUIGObj(go);
            ui.init();
        }

        return go;
    }

    /// <summary>
    /// 获得IUBase
    /// </summary>
    /// <param name="type">UIType</param>
    private UIBase loadUIScript(UIType type)
    {
		// If the type name does not resolve, Type.GetType returns null and
		// Activator.CreateInstance throws. If the class is not a UIBase, the cast gives null and
		// the next line throws.
		UIBase ui = Activator.CreateInstance(Type.GetType(CommonFunc.GetStringValue(type))) as UIBase;
        ui.uiType = type;
        return ui;
    }

    /// <summary>
    /// 获得UIBase
    /// </summary>
    public UIBase getUI(UIType type)
    {
        if (UIScriptTable.ContainsKey(type))
        {
            return UIScriptTable[type] as UIBase;
        }

        UIBase ui = loadUIScript(type);

        UIScriptTable.Add(type, ui);
        getUIGObj(type);
        return ui;
    }

    /// <summary>
    /// 从Hierarchy中拿UI
    /// </summary>
    /// <param name="type">UIType</param>
    public UIBase initUIUnit(UIType type)
    {
        UIBase ui = getUI(type);
        ui.hideUI();

        return ui;
    }

    /// <summary>
    /// 显示UI
    /// </summary>
    /// <param name="type">UIType</param>
    public UIBase showUI(string type)
    {
        // Enum.Parse is case-sensitive and throws ArgumentException for a name that is not a
        // UIType.
        return showUI((UIType)Enum.Parse(typeof(UIType), type));
    }
    
    /// <summary>
    /// 显示UI
    /// </summary>
    /// <param name="type">UIType</param>
    public UIBase showUI(UIType type)
    {
        UIBase ui = getUI(type);

        if (ui.IsCentralUI())
        {
            if (m_curCentralUI != null)
            {
                // A screen of the same group is appended without a check, so the list can hold one
                // screen more than once.
                if (m_curCentralUI.ParentUIType() == ui.ParentUIType())
                {
                    m_centralUIList.Add(ui);
                }
                else
                {
                    foreach (UIBase item in m_centralUIList)
                    {
                        // Each screen in the list is hidden, including the new one if it is
                        // already there; its own showUI at the end turns it back on.
                        TransferHideUI(item.uiType);
                    }

                    m_curCentralUI = ui;
                    m_curCentralUI.centralUISetting.m_centralUIGroup = ui.centralUISetting.m_centralUIGroup;
                    m_centralUIList.Clear();
                    m_centralUIList.Add(ui);
                }
            }
            else
            {
                m_curCentralUI = ui;
                // The first central screen's group is overwritten with its own uiType. For
                // example, if A has configured group G and is shown first, its group becomes A. A
                // later screen whose ParentUIType is A then stacks, while one with G
                // transfer-hides A.
                m_curCentralUI.centralUISetting.m_centralUIGroup = ui.uiType;
                m_centralUIList.Clear();
                m_centralUIList.Add(ui);
            }
        }

        ui.showUI();
        return ui;
    }

    /// <summary>
    /// 加载UI
    /// </summary>
    /// <param name="type">UIType</param>
    public void preloadToHierarchy(UIType type)
    {
        // The mask is only hidden if its root is already loaded, so this never forces UI_MASK to
        // load.
        if (UIGObjTable.ContainsKey(UIType.UI_MASK))
        {
            getUI(UIType.UI_MASK).hideUI();
        }

        UIBase ui = getUI(type);
        ui.hideUI();
    }

    /// <summary>
    /// 隐藏UI
    /// </summary>
    /// <param name="type">UIType</param>
    public void TransferHideUI(UIType type)
    {
        // As with the unload path, this loads the prefab if it is absent, and falls back to an
        // immediate hide when there is no UITransfer.
        UITransfer transfer = getUIGObj(type).GetComponent<UITransfer>();
        if (transfer != null)
        {
            transfer.StartTransferHideUI(type);
        }
        else
        {
            Debug.LogWarning("TransferHideUI: Can't find UITransfer: type=" + type);
            hideUI(type);
        }
    }

    /// <summary>
    /// 隐藏UI
    /// </summary>
    /// <param name="type">UIType</param>
    public void hideUI(UIType type)
    {
        //尝试关闭UIMask
        if (UIGObjTable.ContainsKey(UIType.UI_MASK))
        {
            getUI(UIType.UI_MASK).hideUI();
        }

        UIBase ui = getUI(type);
        ui.hideUI();
    }

    /// <summary>
    /// 隐藏UIGObjTable中的所有UI
    /// </summary>
    public void hideAllUI()
    {
        UIBase ui;
        foreach (UIType type in UIGObjTable.Keys)
        {
            // The Hashtable indexer gives null for an absent key, so roots without a script are
            // skipped.
            ui = UIScriptTable[type] as UIBase;
            if (ui != null)
            {
                ui.hideUI();
            }
        }
    }

    /// <summary>
    /// 判断是否有该UI
    /// </summary>
    public bool isUIExist(UIType type)
    {
        // Checks only the root table, so a type with a registered script but no root reports
        // false.
        if (UIGObjTable.ContainsKey(type))
        {
            return true;
        }
        return false;
    }

    public int GetUIRootHeight()
    {
        int height = 960;
        return height;
    }
}
