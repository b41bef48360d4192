// Stand-in for UnityEngine (the Unity engine): enums, small delegates and the attributes the scripts put on their
// classes and fields (HideInInspector, Tooltip, ContextMenu, ExecuteInEditMode, RequireComponent, SerializeField...).
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
    public enum TouchPhase { Moved = 1, Ended = 3, Canceled = 4 }
    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public enum KeyCode
    {
        Escape = 27, Alpha1 = 49, Alpha2, Alpha3, Alpha4, Alpha9 = 57, BackQuote = 96, F1 = 282, F5 = 286, LeftAlt = 308, Mouse0 = 323,
    }


    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public abstract class PropertyAttribute : Attribute { }
    public class TooltipAttribute : PropertyAttribute
    {
        /// <summary>
        /// Unlike Unity, which keeps the text in a tooltip field, this stub discards it.
        /// </summary>
        public TooltipAttribute(string tooltip) { }
    }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ContextMenu : Attribute
    {
        /// <summary>
        /// The menu item name is discarded, whereas Unity keeps it in menuItem.
        /// </summary>
        public ContextMenu(string itemName) { }
    }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
