/*
 * UIBase screen that stores a server type string, which GetNowServerType returns. It holds
 * constants for element names and three public VoidDelegate callback fields for other code to
 * assign. showUI defers to the base. The remaining handlers and methods have empty bodies.
 */
using UnityEngine;

public class LoginUI : UIBase
{
    /// <summary>
    /// Starts as an empty string, and nothing in this class assigns it.
    /// </summary>
    private string NowServerType = string.Empty;
    private const string DESIGNER_LOGIN = "DesignerLogin";
    private const string LOGIN_INPUT_ACCOUNT = "Login_Input_Account";
    private const string DIRECTLY_LOGIN = "DirectlyLogin";
    private const string SELECT_SERVER = "SelectServer";
    private const string SERVER_Select = "ServerSelect_";
    private const string ENTER_SERVER_PAGE = "Enter_ServerPage";
    private const string ENTER_LABEL = "Enter_Label";
    private const string UDID_LABEL = "UDIDLabel";
    public UIBase.VoidDelegate onTouchScreenClickCB;
    public UIBase.VoidDelegate onTouchDLCB;
    public UIBase.VoidDelegate onTouchAnnouncementReturn;

    public LoginUI() {}

    public string GetNowServerType()
    {
        return this.NowServerType;
    }

    public override void init() {}

    private void onBattleBtnClick(GameObject go) {}

    private void onStartBtnClick(GameObject go) {}

    private void onTouchDL(GameObject go) {}

    private void onTouchScreenClick(GameObject go) {}

    private void OnTouchEnterServerPage(GameObject go) {}

    public void OnTouchServer(string ServerTypeID, string ServerTypeDes, string ServerTypeURL) {}

    public override void showUI()
    {
        base.showUI();
    }

    public void showLogin() {}

    public void ShutDownMask() {}

    private void WriteLoginDay() {}
}
