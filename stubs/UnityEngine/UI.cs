// Stand-in for Unity's UI and events (UnityEngine.UI, UnityEngine.Events): the controls hold
// their values and call their listeners; nothing is drawn. Also the namespaces that scripts
// name in a using line without using a type from them, each with one empty type.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke()
        {
            foreach (UnityAction l in listeners.ToArray())
            {
                l();
            }
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> l in listeners.ToArray())
            {
                l(arg0);
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Text : MonoBehaviour
    {
        public string text { get; set; } = string.Empty;
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : MonoBehaviour
    {
        public Texture texture { get; set; }
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; private set; } = new ButtonClickedEvent();

        internal override void Cloned()
        {
            base.Cloned();
            onClick = new ButtonClickedEvent();
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
    }

    /// <summary>
    /// Turning a toggle on turns off the active others of its group (a disabled toggle is out of
    /// its group); every change calls the listeners.
    /// </summary>
    public class Toggle : MonoBehaviour
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool m_IsOn = true;

        public ToggleGroup group { get; set; }
        public ToggleEvent onValueChanged { get; private set; } = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }
                m_IsOn = value;
                if (value && group != null)
                {
                    foreach (Toggle other in PlayerLoop.Components(false).OfType<Toggle>())
                    {
                        if (other != this && other.group == group)
                        {
                            other.isOn = false;
                        }
                    }
                }
                onValueChanged.Invoke(value);
            }
        }

        internal override void Cloned()
        {
            base.Cloned();
            onValueChanged = new ToggleEvent();
        }
    }

    public class Dropdown : MonoBehaviour
    {
        public int value { get; set; }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Named by a using line only; the host loads the one scene.
    /// </summary>
    public static class SceneManager
    {
    }
}

namespace UnityEngine.Experimental.Rendering
{
    /// <summary>
    /// Named by a using line only.
    /// </summary>
    public enum GraphicsFormat
    {
        None
    }
}

namespace AssetBundles
{
    /// <summary>
    /// The asset-bundle add-on's namespace, named by a using line only.
    /// </summary>
    public static class AssetBundleManager
    {
    }
}
