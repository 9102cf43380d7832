/*
 * Wraps an InputActionAsset so gameplay code can poll input as properties instead of subscribing
 * to actions. The constructor hooks callbacks that copy each action's value into a property on
 * performed and reset it on canceled, so values change only while the owning map is enabled
 * through EnableMap. Maps are addressed by ActionMapping, whose number indexes the asset's map
 * list.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Code.Input
{
    /// <summary>
    /// Values must match the order of action maps in the asset, since EnableMap and the setup
    /// methods index actionMaps by them.
    /// </summary>
    public enum ActionMapping
    {
        MainMenu,
        Gameplay,
        UI
    }
    public interface IInputService
    {
        void EnableMap(ActionMapping actionMap);
        void DisableMap(ActionMapping actionMap);
        Vector2 MainMenuParalax { get; }
        Vector2 LookInput { get; }
        Vector2 MoveInput { get;  }
        bool SwitchCameraPressed { get; }
        /// <summary>
        /// Hooks a callback directly onto an action's performed event, picked by map and action
        /// index.
        /// </summary>
        void DebugBindAction(int mapId, int actionId, Action<InputAction.CallbackContext> action);
        void DebugUnbindAction(int mapId, int actionId, Action<InputAction.CallbackContext> action);
    }
    
    public class InputService : IInputService
    {
        public Vector2 MainMenuParalax { get; private set; }
        public Vector2 LookInput {get; private set;}
        public Vector2 MoveInput {get; private set;}
        public bool SwitchCameraPressed { get; private set; }
        private readonly InputActionAsset _inputActionAsset;
        private InputAction _lmbInteractAction;
        public InputService(InputActionAsset inputActionAsset)
        {
            _inputActionAsset = inputActionAsset;
            SetupInputCallbacks();
        }
        private void SetupInputCallbacks()
        {
            SetupMainMenuInputCallbacks();
            SetupGameplayInputCallbacks();
        }

        public void DebugBindAction(int mapId, int actionId, Action<InputAction.CallbackContext> action)
        {
            _inputActionAsset.actionMaps[mapId].actions[actionId].performed += action;
        }

        public void DebugUnbindAction(int mapId, int actionId, Action<InputAction.CallbackContext> action)
        {
            _inputActionAsset.actionMaps[mapId].actions[actionId].performed -= action;
        }

        private void SetupGameplayInputCallbacks()
        {
            var map = _inputActionAsset.actionMaps[(int)ActionMapping.Gameplay];
            BindVector2(map, "Look",   v => LookInput   = v);
            BindVector2(map, "Move",   v => MoveInput   = v);
            BindButton(map, "SwitchCamera" , v => SwitchCameraPressed = v);
        }
        private void SetupMainMenuInputCallbacks()
        {
            var map = _inputActionAsset.actionMaps[(int)ActionMapping.MainMenu];
            BindVector2(map, "Parallax", v => MainMenuParalax = v);
        }
        
        
        private void BindButton(InputActionMap map, string actionName, Action<bool> setter)
        {
            var action = map.FindAction(actionName);
            // Missing actions are skipped silently, leaving their property at its default value.
            if (action == null) return;

            // A default button fires performed on press and canceled on release, so the flag stays
            // true while held, not for one frame.
            action.performed += _ => setter(true);
            action.canceled  += _ => setter(false);
        }
        
        private void BindVector2(InputActionMap map, string actionName, Action<Vector2> setter)
        {
            var action = map.FindAction(actionName);
            if (action == null) return;

            action.performed += ctx => setter(ctx.ReadValue<Vector2>());
            // Resetting to zero on cancel makes a released stick read as no input rather than its
            // last value.
            action.canceled  += _   => setter(Vector2.zero);
        }
        
        
        public void EnableMap(ActionMapping actionMap)
        {
            _inputActionAsset.actionMaps[(int)actionMap].Enable();
        }
        public void DisableMap(ActionMapping actionMap)
        {
            _inputActionAsset.actionMaps[(int)actionMap].Disable();
        }
    }
}
