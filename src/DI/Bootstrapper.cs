/*
 * Creates a DIContainer object, which keeps itself across scene loads, and registers an
 * InputService built from the serialized asset as IInputService.
 */
using UnityEngine;
using Code.Input;
using UnityEngine.InputSystem;

namespace Code.DI
{
    public class Bootstrapper : MonoBehaviour
    {
        [SerializeField] private InputActionAsset inputActionAsset;
        private void Awake()
        {

            GameObject go = new GameObject("DIContainer");
            var container = go.AddComponent<DIContainer>();
            container.Register<IInputService>(new InputService(inputActionAsset));
        }
    }
}
