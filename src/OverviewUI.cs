/*
 * UIBase screen whose init binds a click on the "SLB_Overview_Background" element. The click is
 * passed on to onTouchScreenClickCB.
 */
using UnityEngine;

public class OverviewUI : UIBase
{
    public UIBase.VoidDelegate onTouchScreenClickCB;
    private const string OVERVIEW_TOUCH_SCREEN = "SLB_Overview_TouchScreen";
    private const string OVERVIEW_GROUP = "SLB_Overview_Background";

    public OverviewUI()
    {
    }

    public override void init()
    {
        base.setClickCB("SLB_Overview_Background", new UIEventListener.VoidDelegate(this.onTouchScreenClick));
    }

    private void onTouchScreenClick(GameObject go)
    {
        // Clicks that arrive before a callback is assigned are dropped.
        if (this.onTouchScreenClickCB != null)
        {
            this.onTouchScreenClickCB(go);
        }
    }

    public override void showUI()
    {
        base.showUI();
    }
}
