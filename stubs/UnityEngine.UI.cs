// Stand-in for Unity's UI package (UnityEngine.UI) and UnityEngine.Events: the widgets' state as
// plain records and their events. Nothing is drawn; the host presses buttons and moves sliders.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    /// <summary>A call set in the scene: a method of an object, by name, with fixed arguments.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;
        public string[] arguments;

        internal void Invoke(object dynamicArgument)
        {
            if (target == null) return;
            var candidates = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == method);
            var mi = candidates.FirstOrDefault(m => m.GetParameters().Length == arguments.Length && arguments.Length > 0)
                     ?? candidates.FirstOrDefault(m => m.GetParameters().Length == (dynamicArgument == null ? 0 : 1))
                     ?? candidates.First(m => m.GetParameters().Length == 0);
            var ps = mi.GetParameters();
            var args = arguments.Length > 0
                ? ps.Select((p, i) => Convert.ChangeType(arguments[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray()
                : ps.Length == 1 ? new[] { dynamicArgument } : null;
            try { mi.Invoke(target, args); }
            catch (TargetInvocationException e) { Host.LogException(e.InnerException); }
        }
    }

    [Serializable]
    public class UnityEventBase
    {
        [SerializeField] List<PersistentCall> calls = new List<PersistentCall>();

        /// <summary>Adds a call as a scene would hold it; Instantiate points it at the copy of its target.</summary>
        public void AddPersistentListener(Object target, string method, params object[] arguments) =>
            calls.Add(new PersistentCall { target = target, method = method, arguments = arguments.Select(a => Convert.ToString(a, CultureInfo.InvariantCulture)).ToArray() });

        /// <summary>
        /// Only persistent calls run here. Unity's UnityEvent also runs listeners added at runtime
        /// with AddListener, and nothing here can add such listeners.
        /// </summary>
        protected void InvokeCalls(object dynamicArgument) { foreach (var c in calls.ToList()) c.Invoke(dynamicArgument); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void Invoke() => InvokeCalls(null);
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0) => InvokeCalls(arg0);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public class Outline : MonoBehaviour { }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : Events.UnityEvent<float> { }
        float current;
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        /// <summary>Clamped to the range; a change calls onValueChanged.</summary>
        public float value
        {
            get => current;
            set
            {
                var v = Mathf.Clamp(value, minValue, maxValue);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}
