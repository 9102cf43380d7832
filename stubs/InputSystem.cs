// Stand-in for the Input System package: an asset of action maps read from .inputactions JSON,
// whose actions fire only while their map is enabled. HostSetValue plays a device's part.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset
    {
        public InputActionMap[] actionMaps { get; private set; }

        /// <summary>
        /// Only each action's name is read here; Unity's FromJson also reads bindings, ids and
        /// action types.
        /// </summary>
        public static InputActionAsset FromJson(string json) => new()
        {
            actionMaps = JObject.Parse(json)["maps"]
                .Select(m => new InputActionMap(m["actions"].Select(a => new InputAction((string)a["name"])).ToArray()))
                .ToArray()
        };
    }

    public class InputActionMap
    {
        public InputActionMap(InputAction[] actions)
        {
            this.actions = actions;
            foreach (var action in actions)
            {
                action.map = this;
            }
        }

        public InputAction[] actions { get; }
        public bool enabled { get; private set; }
        public InputAction FindAction(string actionNameOrId) => actions.FirstOrDefault(a => a.name == actionNameOrId);

        public void Enable() => SetEnabled(true);
        public void Disable() => SetEnabled(false);

        private void SetEnabled(bool value)
        {
            enabled = value;
            foreach (var action in actions)
            {
                action.Refresh();
            }
        }
    }

    public class InputAction
    {
        private object _value;
        private bool _inProgress;
        internal InputActionMap map;

        public InputAction(string name) => this.name = name;
        public string name { get; }
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        // Host: the control bound to this action takes a value, as a device would; null lets it go.
        public void HostSetValue(object value)
        {
            _value = value;
            Refresh();
        }

        internal void Refresh()
        {
            if (map.enabled && _value != null)
            {
                _inProgress = true;
                performed?.Invoke(new CallbackContext(_value));
            }
            else if (_inProgress)
            {
                _inProgress = false;
                canceled?.Invoke(default);
            }
        }

        public readonly struct CallbackContext
        {
            private readonly object _value;
            internal CallbackContext(object value) => _value = value;
            /// <summary>
            /// A value of another type gives default here, where Unity throws
            /// InvalidOperationException.
            /// </summary>
            public TValue ReadValue<TValue>() where TValue : struct => _value is TValue value ? value : default;
        }
    }
}
