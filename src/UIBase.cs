/*
 * Wraps one screen's root GameObject and gives name-based access to its children. The root is
 * fetched from UIManager by uiType the first time UIGameObject or UIUnitTable is read, and then
 * parsed into a flat Hashtable. That table holds the direct children, plus, recursively, the
 * children of any child that carries UIGroup. The name helpers look children up to attach
 * UIEventListener callbacks, toggle them, or reach into a group. showUI and hideUI switch the root
 * on and off and record a flag for IsHide, while the layout setters reparent the root or rewrite
 * one axis of its local position.
 */
using System;
using UnityEngine;
using System.Collections;

public class UIBase
{
    /// <summary>
    /// Set only by showUI and hideUI; it starts false, so a screen that was never shown counts as
    /// visible once its root exists.
    /// </summary>
    private bool m_isHide;
    private bool m_bRegisterTutorialUICB;

    /// <summary>
    /// A struct held in a field: UIManager.showUI edits it in place through the field, but editing
    /// a copy held in a local would leave the screen unchanged.
    /// </summary>
    public struct CentralUISetting
    {
        public bool m_isCentralUI;
		public UIType m_centralUIGroup;

        public void Set(bool b, UIType type)
        {
            m_isCentralUI = b;
            m_centralUIGroup = type;
        }

        public bool IsCentralUI
        {
            get
            {
                return m_isCentralUI;
            }
        }

        public UIType ParentUIType
        {
            get
            {
                return m_centralUIGroup;
            }
        }
    }

    // delegate中Go是注册回调的gameObject，可以在回调中使用go对象来获取回调时传入的参数，
    // 同时由于传入了gameObject，所以可以方便之后取消对应物件的回调，可以做到回调的insert不会有前后关系。
    public delegate void VoidDelegate(GameObject go);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);
    private GameObject mUIGObj;
    
    public UIType uiType;   //UI类型

    //记录子GameObject的用Hashtable
    private Hashtable mUIUnitTable = new Hashtable();

    public CentralUISetting centralUISetting;

    public UIBase()
    {

    }

    //===============================CentralUI===============================================
    /// <summary>
    /// Determine whether the UI is centralUI.
    /// </summary>
    public bool IsCentralUI()
    {
        return centralUISetting.IsCentralUI;
    }

    public UIType ParentUIType()
    {
        return centralUISetting.ParentUIType;
    }

    //=================================初始化====================================================
	public void initUIGObj(GameObject gObj)
    {
        // Replaces the whole table, so names from an earlier root are dropped when UIManager loads
        // a new root and calls this again.
        mUIGObj = gObj;

        //记录此UI下的子GameObject
        mUIUnitTable = parseUIUnit(gObj);
    }

    public virtual void init()
    {

    }

    public virtual void Update(float dt)
    {

    }

    //====================================UI GameObject=========================================
    /// <summary>
    /// 获取UI對象
    /// </summary>
    protected GameObject UIGameObject
    {
        get
        {
            // Unity's overloaded == also makes a destroyed root count as null, so a root destroyed
            // by unloading is fetched or reloaded here on next access.
            if (mUIGObj == null)
            {
                initUIGObj(UIManager.instance.getUIGObj(uiType));
            }
            return mUIGObj;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="UIBase"/> is hide.
    /// UIBase为单例情况下才好用
    /// </summary>
    /// <returns><c>true</c> if is hide; otherwise, <c>false</c>.</returns>
    public bool IsHide()
    {
        // Returns false while no root is held, so UIManager.Update still calls Update on such a
        // screen.
        if (mUIGObj != null && m_isHide)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 是否存在UI的GameObject
    /// </summary>
    protected bool isUIObjExist()
    {
        if (mUIGObj == null)
        {
            return false;
        }
        return true;
    }

    //====================================UIUnitHashtable========================================
    protected Hashtable UIUnitTable
    {
        get
        {
            if (mUIGObj == null)
            {
                initUIGObj(UIManager.instance.getUIGObj(uiType));
            }
            return mUIUnitTable;
        }
    }

    //Parse UI下的子GameObject
    private Hashtable parseUIUnit(GameObject gObj)
    {
        Hashtable table = new Hashtable();

        // Hashtable.Add throws on a duplicate key, so every name in the flattened set must be
        // unique. For example, if Group1 holds Icon and another direct child is also named Icon,
        // the parse throws.
        for (int i = 0; i < gObj.transform.childCount; i++)
        {
            GameObject child = gObj.transform.GetChild(i).gameObject;
            // Only UIGroup children are recursed into; the descendants of any other child are not
            // indexed.
            if (child.GetComponent<UIGroup>() != null) //children list of UIGroup
            {
                Hashtable unitTable = parseUIUnit(child);
                // The group keeps a table of just its own subtree, which getUnitInGroup reads. The
                // same entries are also merged into this flat table, so a group child is reachable
                // here by name too.
                child.GetComponent<UIGroup>().UIUnitTable = unitTable;
                table.Add(child.name, child);

                foreach (DictionaryEntry entry in unitTable)
                {
                    table.Add(entry.Key, entry.Value);   
                }
            }
            else
            {
                table.Add(child.name, child);
            }
        }

        return table;
    }

    public bool checkHasUnit(string name)
    {
        return UIUnitTable.ContainsKey(name);
    }

    //通过名字获取在Hashtable中保存的GameObject
    public GameObject getUnitByName(string name) //比如UI->Label
    {
        // A missing name is logged and gives null. The name-based callers all pass that null on to
        // a null check, so a missing child is reported but does not throw.
        if (!checkHasUnit(name))
        {
            Debug.LogError("can not find " + name + " in " + UIGameObject.name);
            return null;
        }

        return (GameObject)UIUnitTable[name];
    }

    public GameObject getUnitInGroup(string groupName, string name) //比如UI->Group1->图标
    {
        GameObject group = getUnitByName(groupName);
        if (group == null || group.GetComponent<UIGroup>() == null)
            return null;

        // The group itself is found in the flat table. The Hashtable indexer gives null for an
        // absent key, so a missing name inside the group returns null without a log.
        return group.GetComponent<UIGroup>().UIUnitTable[name] as GameObject;
    }

    //====================================Click Press Drag===========================================
    /// <summary>
    /// 设置子对象的点击回调
    /// </summary>
    /// <param name="name">对象名</param>
    /// <param name="func">回调Delegate</param>
    public void setClickCB(string name, UIEventListener.VoidDelegate func)
    {
        setClickCB(getUnitByName(name), func);
    }

    /// <summary>
    /// 设置子对象的按压回调的回调
    /// </summary>
    /// <param name="name">对象名</param>
    /// <param name="func">回调Delegate</param>
    public void setPressCB(string name, UIEventListener.BoolDelegate func)
    {
        setPressCB(getUnitByName(name), func);
    }

    /// <summary>
    /// 设置子对象的滑动回调的回调
    /// </summary>
    /// <param name="name">对象名</param>
    /// <param name="func">回调Delegate</param>
    public void setDragCB(string name, UIEventListener.VectorDelegate func)
    {
        setDragCB(getUnitByName(name), func);
    }

    /// <summary>
    /// 设置子对象的鼠标触屏的回调的回调
    /// </summary>
    /// <param name="name">对象名</param>
    /// <param name="func">回调Delegate</param>
    public void setTouchCB(string name, UIEventListener.VoidDelegate func)
    {
        setTouchCB(getUnitByName(name), func);
    }

    public void setTouchCB(GameObject obj, UIEventListener.VoidDelegate func)
    {

    }

    public void setClickCB(GameObject obj, UIEventListener.VoidDelegate func)
    {
        if (obj != null)
        {
            // Assignment replaces any earlier handler, so each object keeps one click handler; the
            // press and drag setters behave the same way.
            UIEventListener.Get(obj).onClick = func;
        }
    }

    public void setPressCB(GameObject obj, UIEventListener.BoolDelegate func)
    {
        if (obj != null)
        {
            UIEventListener.Get(obj).onPress = func;
        }
    }

    public void setDragCB(GameObject obj, UIEventListener.VectorDelegate func)
    {
        if (obj != null)
        {
            UIEventListener.Get(obj).onDrag = func;
        }
    }

    #region Layout
    /// <summary>
    /// Walks every descendant depth-first and sets the pivot on each widget. Where a widget has a
    /// BoxCollider, the collider is destroyed at once rather than at frame end, and NGUITools adds
    /// a new one sized to the re-pivoted widget.
    /// </summary>
    private void AdjustPivot(GameObject gameObj, UIWidget.Pivot pivot)
    {
        for (int i = 0; i < gameObj.transform.childCount; i++)
        {
            GameObject child = gameObj.transform.GetChild(i).gameObject;
            UIWidget widget = child.GetComponent<UIWidget>();
            if (widget != null)
            {
                widget.pivot = pivot;

                Collider collider = child.GetComponent<Collider>();
                BoxCollider boxCollider = collider as BoxCollider;
                if (boxCollider != null)
                {
                    UnityEngine.Object.DestroyImmediate(collider);
                    NGUITools.AddWidgetCollider(child);
                }
            }
            AdjustPivot(child, pivot);
        }
    }

    /// <summary>
    /// 设置UI锚点
    /// </summary>
    /// <param name="layoutType">锚点类型</param>
    public void SetAnchorType(UIAnchorType layoutType)
    {
        Transform anchor = UIGameObject.transform;// ;default ANCHOR_CENTER is self-center
        // For TOP and BOTTOM, the parent becomes the matching anchor found by UIManager.init, so
        // those anchors must exist.
        switch (layoutType)
        {
            case UIAnchorType.UI_ANCHOR_TOP:
                anchor = UIManager.instance.UIAnchorTop.transform;
                break;
            case UIAnchorType.UI_ANCHOR_BOTTOM:
                anchor = UIManager.instance.UIAnchorBottom.transform;
                break;
        }

        UIGameObject.transform.parent = anchor;
        // Zeroing the local position puts the screen on the anchor's origin, whatever offset it
        // had before.
        UIGameObject.transform.localPosition = Vector3.zero;
    }

    #endregion
    
    //================================Show/Hide===============================================
    /// <summary>
    /// 显示UI
    /// </summary>
    public virtual void showUI()
    {
        // Reading UIGameObject may load the prefab first, so showing a screen that was never
        // loaded creates it.
        UIGameObject.SetActive(true);
        m_isHide = false;
    }

    /// <summary>
    /// Toggles one indexed child rather than the whole screen; the hideUI name overload below works
    /// the same way.
    /// </summary>
    protected void showUI(string name)
    {
        GameObject unit = getUnitByName(name);
        if (unit != null)
        {
            unit.SetActive(true);
        }
    }


    /// <summary>
    /// 隐藏UI
    /// </summary>
    public virtual void hideUI()
    {
        UIGameObject.SetActive(false);
        m_isHide = true;
    }

    protected void hideUI(string name)
    {
        GameObject unit = getUnitByName(name);
        if (unit != null)
        {
            unit.SetActive(false);
        }
    }

    //=================================Other===========================================
    /// <summary>
    /// 设置UI的depth
    /// </summary>
    /// <param name="depth">depth值由大到小</param>
    public void setDepth(int depth)
    {
        // Writes the same local z as setPosZ. For example, (100, 50, 0) with setDepth(-10) becomes
        // (100, 50, -10).
        Vector3 pos = UIGameObject.transform.localPosition;
        pos.z = depth;
        UIGameObject.transform.localPosition = pos;
    }

    /// <summary>
    /// 设置UI的X位置
    /// </summary>
    /// <param name="posx"></param>
    public void setPosX(int posx)
    {
        // localPosition returns a Vector3 copy, which is a struct, so the value is read, changed
        // and assigned back; the compiler rejects setting .x on the property directly.
        Vector3 pos = UIGameObject.transform.localPosition;
        pos.x = posx;
        UIGameObject.transform.localPosition = pos;
    }

    /// <summary>
    /// 设置UI的Y位置
    /// </summary>
    /// <param name="posy"></param>
    public void setPosY(int posy)
    {
        Vector3 pos = UIGameObject.transform.localPosition;
        pos.y = posy;
        UIGameObject.transform.localPosition = pos;
    }

    /// <summary>
    /// 设置UI的Z位置
    /// </summary>
    /// <param name="posz"></param>
    public void setPosZ(int posz)
    {
        Vector3 pos = UIGameObject.transform.localPosition;
        pos.z = posz;
        UIGameObject.transform.localPosition = pos;
    }

    /// <summary>
    /// 按图集中图片大小重置
    /// </summary>
    protected void reScaleSprite(GameObject go)
    {
        // Needs a UISprite on go. The scale is set to the sprite's pixel size in its atlas, so a
        // 64×32 sprite gives localScale (64, 32, 1).
        UISpriteData sunshineInAtlas = go.GetComponent<UISprite>().GetAtlasSprite();
        Vector3 scale = new Vector3(sunshineInAtlas.width, sunshineInAtlas.height, 1);
        go.transform.localScale = scale;
    }
}
