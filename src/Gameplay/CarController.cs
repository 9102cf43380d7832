/*
 * Drives the player's car with physics forces from the injected input service and switches the
 * main camera between a driver view and a chase view. Start resolves IInputService from the
 * DIContainer, so the container must exist before then. Update toggles the view, FixedUpdate
 * applies engine, braking and steering, and LateUpdate places the camera for the chosen view.
 */
using UnityEngine;
using Code.Input;
using Code.DI;

namespace Code.Gameplay
{
    [RequireComponent(typeof(Rigidbody))]
    public class CarController : MonoBehaviour
    {
        [Header("Physics")]
          [SerializeField] private float motorForce = 150000f;
          [SerializeField] private float brakeForce = 300000f;
          [SerializeField] private float maxSteerAngle = 25f;
          [SerializeField] private float turnSpeed = 50f;

          [Header("Wheels")]
          [SerializeField] private Transform frontLeftWheel;
          [SerializeField] private Transform frontRightWheel;

          [Header("Camera")]
          [SerializeField] private Transform driverCameraPoint;
          [SerializeField] private Camera mainCamera;

          [SerializeField] private float thirdPersonDistance = 6f;
          [SerializeField] private float thirdPersonHeight = 2.5f;
          [SerializeField] private float cameraFollowSpeed = 4f;

        private Rigidbody _rb;
        private bool _isFirstPerson = false;
        private IInputService _inputService;
        private float _lastSwitchTime = 0f;
        private const float SwitchCooldown = 0.5f;

        private void Awake()
        {
            _rb = GetComponent<Rigidbody>();
        }

        private void Start()
        {
            DIContainer diContainer = FindFirstObjectByType<DIContainer>();
            _inputService = diContainer.Resolve<IInputService>();
            SwitchToThirdPerson();
        }

        private void Update()
        {
            // SwitchCameraPressed stays true while the button is held, so the 0.5 s cooldown keeps
            // one hold from flipping the view every frame; holding it toggles about twice a
            // second.
            if (_inputService.SwitchCameraPressed && Time.time - _lastSwitchTime >= SwitchCooldown)
            {
                _isFirstPerson = !_isFirstPerson;
                if (_isFirstPerson)
                {
                    SwitchToFirstPerson();
                }
                else
                {
                    SwitchToThirdPerson();
                }
                _lastSwitchTime = Time.time;
            }
        }

        private void FixedUpdate()
        {

            Vector2 moveInput = _inputService.MoveInput;
            
            // Example: throttle 0.5 with the default motorForce pushes 75000 along the car's
            // forward axis.
            Vector3 engineForce = transform.forward * (moveInput.y * motorForce);
            _rb.AddForce(engineForce);

            // With throttle under 0.1 either way, a force opposite the velocity slows the car, and
            // stops being applied below speed 0.3.
            if (Mathf.Abs(moveInput.y) < 0.1f)
            {
                if (_rb.linearVelocity.magnitude > 0.3f)
                {
                    _rb.AddForce(-_rb.linearVelocity * (brakeForce * Time.fixedDeltaTime));
                }
            }

            float steerVal = moveInput.x;
            // Steering is inverted while the throttle is negative, and this one value drives both
            // the wheel visuals and the body rotation.
            if (moveInput.y < 0) steerVal = -moveInput.x;
            
            float wheelSteerAngle = steerVal * maxSteerAngle;

            if (frontLeftWheel) 
                frontLeftWheel.localRotation = Quaternion.Euler(0, wheelSteerAngle, 0);
            
            if (frontRightWheel)
                frontRightWheel.localRotation = Quaternion.Euler(0, wheelSteerAngle, 0);

            // The body turns only above speed 0.5, so a standing car cannot spin in place; full
            // steer at turnSpeed 50 turns 50 degrees per second.
            if (_rb.linearVelocity.magnitude > 0.5f)
            {
                float turnMagnitude = steerVal * turnSpeed * Time.fixedDeltaTime;
                _rb.MoveRotation(_rb.rotation * Quaternion.Euler(0, turnMagnitude, 0));
            }
        }

        private void LateUpdate()
        {
            if (!mainCamera) return;
            
            if (_isFirstPerson)
            {
                
                if (driverCameraPoint != null)
                {
                    // Copies the anchor's local pose, which equals its world pose only if the
                    // camera and anchor share a parent.
                    mainCamera.transform.localPosition = driverCameraPoint.localPosition;
                    mainCamera.transform.localRotation = driverCameraPoint.localRotation;
                }
            }
            else
            {
                // Chase view: 5 up and 8 back from the camera's parent, tilted 20 degrees down.
                Vector3 targetPos = new Vector3(0, 5f, -8f);
                Vector3 targetRot = new Vector3(20, 0, 0);

                mainCamera.transform.localPosition = targetPos;
                mainCamera.transform.localRotation = Quaternion.Euler(targetRot);
            }
        }
        
        /// <summary>
        /// Only the field of view changes here; LateUpdate sets the position.
        /// </summary>
        private void SwitchToFirstPerson()
        {
            if (mainCamera != null)
            {
                mainCamera.fieldOfView = 75f;
            }
        }
        
        private void SwitchToThirdPerson()
        {
            if (mainCamera != null)
            {
                mainCamera.fieldOfView = 60f;
            }
        }
    }
}
