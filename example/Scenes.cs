// The host's part: the build's scenes, made as their scene files would hold them, and what the
// player's devices and clicks do. The start and the tests both run the game through here.
using System;
using System.IO;
using System.Reflection;
using Code.DI;
using Code.Gameplay;
using Code.UI;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Code.Example
{
    public static class Scenes
    {
        /// <summary>
        /// Resolved beside the executable, so the .inputactions file must be copied to the output
        /// folder; Start and the input test both read it from here.
        /// </summary>
        public static readonly string InputAssetPath = Path.Combine(AppContext.BaseDirectory, "Input", "InputSystem_Actions.inputactions");
        /// <summary>
        /// Five waypoints along z; the last, at z 200, is also where the finish line is placed.
        /// </summary>
        public static readonly Vector3[] Track = { new(0, 0, 0), new(0, 0, 50), new(8, 0, 100), new(0, 0, 150), new(0, 0, 200) };
        public static InputActionAsset InputActions;
        /// <summary>
        /// Reassigned each time Gameplay is built; after a later load they still refer to the old,
        /// removed objects.
        /// </summary>
        public static GameObject PlayerCar, AiCar, ResultsWrapper, YouLoseWrapper;
        public static TMP_Text CountdownText, TimerText;

        // A fresh start of the player: lists the build, loads scene 0, then scene 1.
        public static void Start()
        {
            // Empties objects, pending Invokes and time first, so calling Start again begins from
            // nothing.
            Host.Clear();
            // A new asset on every start, so handlers bound to an earlier asset get no further
            // events.
            InputActions = InputActionAsset.FromJson(File.ReadAllText(InputAssetPath));
            // Cleared so repeated starts don't append duplicates; the add order sets the build
            // indices, MainMenu 0 and Gameplay 1, which OpenPanel and Screen test.
            SceneManager.HostBuild.Clear();
            SceneManager.HostBuild.Add(("MainMenu", BuildMainMenu));
            SceneManager.HostBuild.Add(("Gameplay", BuildGameplay));
            // Loading scene 1 right after scene 0 removes every object not marked
            // DontDestroyOnLoad, so only what the menu kept carries into Gameplay.
            SceneManager.LoadScene(0);
            SceneManager.LoadScene(1);
        }

        // The control bound to a Gameplay action takes a value; null lets it go.
        public static void Hold(string action, object value) => InputActions.actionMaps[1].FindAction(action).HostSetValue(value);

        /// <summary>
        /// Null outside Gameplay; when both panels are active, the results panel wins.
        /// </summary>
        public static GameObject OpenPanel => SceneManager.GetActiveScene().buildIndex != 1 ? null
            : ResultsWrapper.activeSelf ? ResultsWrapper : YouLoseWrapper.activeSelf ? YouLoseWrapper : null;

        // Clicks a button of the open panel; false when none is open.
        public static bool Click(string button)
        {
            var panel = OpenPanel;
            // onClick runs its listeners at once, so a click may load another scene before Click
            // returns.
            panel?.transform.Find(button).GetComponent<Button>().onClick.Invoke();
            return panel != null;
        }

        /// <summary>
        /// The asset reaches the Bootstrapper's field before its Awake, since Awake is deferred
        /// until the build ends.
        /// </summary>
        private static void BuildMainMenu() => Set(new GameObject("Bootstrapper").AddComponent<Bootstrapper>(), "inputActionAsset", InputActions);

        private static void BuildGameplay()
        {
            new GameObject("GameplayController").AddComponent<GameplayController>().currentTrack = new TrackData { Waypoints = new(Track) };
            var finish = Child("FinishLine", null, Track[^1]);
            // Trigger box 60 × 10 × 6 at (0, 0, 200). Against a car's 2 × 1.5 × 4 box, overlap
            // needs |dz| < (6 + 4) / 2 = 5, so a car enters once its centre passes z 195.
            var line = finish.AddComponent<BoxCollider>();
            line.isTrigger = true;
            line.size = new Vector3(60, 10, 6);
            finish.AddComponent<FinishTrigger>();

            PlayerCar = Car("PlayerCar", "Player", new Vector3(5, 0, 0));
            // Mass 1500: a force of 3000 adds 3000 × 0.02 / 1500 = 0.04 to the speed each frame.
            PlayerCar.AddComponent<Rigidbody>().mass = 1500;
            var car = PlayerCar.AddComponent<CarController>();
            Set(car, "frontLeftWheel", Child("FrontLeftWheel", PlayerCar, new Vector3(-0.8f, 0, 1.3f)).transform);
            Set(car, "frontRightWheel", Child("FrontRightWheel", PlayerCar, new Vector3(0.8f, 0, 1.3f)).transform);
            Set(car, "driverCameraPoint", Child("DriverCameraPoint", PlayerCar, new Vector3(-0.4f, 1.2f, 0.2f)).transform);
            // Named "Camera" so Screen can find it; placed 5 up and 8 behind the car.
            Set(car, "mainCamera", Child("Camera", PlayerCar, new Vector3(0, 5, -8)).AddComponent<Camera>());
            // The AI car gets no Rigidbody; its AICarController is added at the end, with the
            // RaceManager.
            AiCar = Car("AICar", "AI", new Vector3(-4, 0, -6));

            CountdownText = Ui("CountdownText", null).AddComponent<TMP_Text>();
            TimerText = Ui("TimerText", null).AddComponent<TMP_Text>();
            TimerText.text = "00:00:00";
            ResultsWrapper = Ui("ResultsWrapper", null);
            Ui("EnterNameField", ResultsWrapper).AddComponent<TMP_InputField>();
            YouLoseWrapper = Ui("YouLoseWrapper", null);
            // Both panels carry buttons of the same names, so Click works on whichever is open.
            foreach (var panel in new[] { ResultsWrapper, YouLoseWrapper })
            {
                Ui("RestartButton", panel).AddComponent<Button>();
                Ui("ToMenuButton", panel).AddComponent<Button>();
            }

            // All of this runs while the host is loading, so no Awake runs until every reference
            // below is set.
            var race = new GameObject("RaceManager").AddComponent<RaceManager>();
            Set(race, "countdownText", CountdownText);
            Set(race, "timerText", TimerText);
            Set(race, "resultsWrapper", ResultsWrapper);
            Set(race, "youLoseWrapper", YouLoseWrapper);
            Set(race, "aiCar", AiCar.AddComponent<AICarController>());
        }

        private static GameObject Car(string name, string tag, Vector3 position)
        {
            var car = Child(name, null, position);
            car.tag = tag;
            car.AddComponent<BoxCollider>().size = new Vector3(2, 1.5f, 4);
            return car;
        }

        /// <summary>
        /// With a null parent, localPosition is the world position.
        /// </summary>
        private static GameObject Child(string name, GameObject parent, Vector3 localPosition, params Type[] components)
        {
            var child = new GameObject(name, components);
            child.transform.parent = parent?.transform;
            child.transform.localPosition = localPosition;
            return child;
        }

        /// <summary>
        /// A RectTransform takes the place of the plain Transform, at the parent's origin.
        /// </summary>
        private static GameObject Ui(string name, GameObject parent) => Child(name, parent, default, typeof(RectTransform));

        // As a scene file does: fills a serialized field, private or not.
        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }
}
