/*
 * Disables the UI camera on "UILayer" while any named lock is held and re-enables it once all are
 * released. The names sit in a shared set, so repeated locks under one name count once.
 */
using UnityEngine;

public static class NGUICameraLocker
{
	public enum LockerName
	{
		LOCKER_FB,
	}
	private static UICamera uiCam = null;

	private static System.Collections.Generic.HashSet<string> m_flags = new System.Collections.Generic.HashSet<string>();

    private static void Init()
    {
        // The lookup runs lazily and is cached; while it finds nothing, each later call tries
        // again.
        if (uiCam == null)
            uiCam = UICamera.FindCameraForLayer(LayerMask.NameToLayer("UILayer"));
    }

    public static bool IsLock()
    {
        return m_flags.Count > 0;
	}

	public static void LockFacebook()
	{
		Lock(LockerName.LOCKER_FB.ToString());
	}
	
	public static void UnlockFacebook()
	{
		Unlock(LockerName.LOCKER_FB.ToString());
	}
	
	public static void Lock(string flag)
	{
        Init();
        if (!m_flags.Contains(flag))
			m_flags.Add(flag);
		CheckLock();
	}
	
	public static void Unlock(string flag)
	{
        Init();
        if (m_flags.Contains(flag))
            m_flags.Remove(flag);
		CheckLock();
	}

	private static void CheckLock()
	{
		if (IsLock())
        {
            if (uiCam && uiCam.enabled)
				uiCam.enabled = false;
		}
		else
        {
            if (uiCam && !uiCam.enabled)
                uiCam.enabled = true;
        }
	}
}
