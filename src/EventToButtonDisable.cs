/*
 * Turns an event into enabling or disabling a button: it removes the child UIButton and tints the
 * child UIWidget between its original color and disableColor. While disabled it can also lock the
 * object's input.
 */
using UnityEngine;
using com.ValmeTor;
using com.ValmeTor.App;
using Telmeno;

public class EventToButtonDisable : EventListener
{
    public bool enableOnStart = false;
    public bool lockWhenDisable = true;
    public Color disableColor = Color.gray;
    private Color colorBackup = new Color(1F, 1F, 0.9F, 1F);

    private bool bSet;
    private bool bInit;

    void Init()
    {
        if (bInit)
            return;
        bInit = true;

        UIButton controlButton = GetComponentInChildren<UIButton>();
        if (controlButton != null)
        {
            UnityEngine.Object.Destroy(controlButton);
        }

        UIWidget widget = GetComponentInChildren<UIWidget>();
        if (widget)
        {
            colorBackup = widget.color;
        }
        else
        {
            // With no widget found, bInit is cleared so a later Start or event retries and
            // captures the original color then.
            bInit = false;
        }
    }

    void Start()
    {
        Init();
        // bSet means an event already chose the state before Start, so the default must not
        // override it.
        if (!bSet)
            Enable(enableOnStart);
    }

    protected override bool OnEvent(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        Init();
        // A paramString of "0" disables; any other value, null included, enables.
        Enable(paramString != "0");
        return true;
    }

    void Enable(bool bEnable)
    {
        UIWidget widget = GetComponentInChildren<UIWidget>();
        if (widget != null)
        {
            if (bEnable)
                widget.color = colorBackup;
            else
                widget.color = disableColor;
        }

        if (lockWhenDisable)
            Telmeno.UILocker.LockRecursive(gameObject, "EventToButtonDisable-" + this.gameObject.name, !bEnable);
				
		bSet = true;
    }
}
