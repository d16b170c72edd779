// Stand-in for UnityEngine's Android Java bridge (AndroidJavaObject, AndroidJavaClass). No Java
// runs here: the bridge answers for the one device the game asks about, an activity whose package
// manager lists no installed packages. Anything else it is asked is not there, and throws.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		protected readonly string m_ClassName;

		public AndroidJavaObject(string className, params object[] args) { m_ClassName = className; }

		public T Call<T>(string methodName, params object[] args)
		{
			switch (m_ClassName + "." + methodName)
			{
				case "android.app.Activity.getPackageManager": return (T)(object)new AndroidJavaObject("android.content.pm.PackageManager");
				case "android.content.pm.PackageManager.getInstalledPackages": return (T)(object)new AndroidJavaObject("java.util.List");
				case "java.util.List.size": return (T)(object)0;
			}
			throw new InvalidOperationException("java.lang.NoSuchMethodError: " + m_ClassName + "." + methodName);
		}

		public T Get<T>(string fieldName)
		{
			throw new InvalidOperationException("java.lang.NoSuchFieldError: " + m_ClassName + "." + fieldName);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }

		public T GetStatic<T>(string fieldName)
		{
			if (m_ClassName == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
				return (T)(object)new AndroidJavaObject("android.app.Activity");
			throw new InvalidOperationException("java.lang.NoSuchFieldError: " + m_ClassName + "." + fieldName);
		}
	}
}
