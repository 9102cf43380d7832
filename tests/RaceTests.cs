/*
 * NUnit tests that drive the race through helpers from Scenes. Host.Run advances the game by the
 * given seconds, Hold and Click feed input, and the asserts read the countdown, timer, cars,
 * panels and saved records. Each test starts with its own empty prefs file and a fresh
 * Scenes.Start. WinRace, shared by several tests, gets past the countdown and drives the player
 * straight ahead until some panel opens.
 */
using System;
using System.IO;
using System.Linq;
using Code.DI;
using Code.Example;
using Code.Input;
using Code.Records;
using NUnit.Framework;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Code.Example.Scenes;

namespace Code.Tests
{
    public class RaceTests
    {
        [SetUp]
        public void StartTheGame()
        {
            // A unique temporary file per test keeps records saved by one test out of another's
            // RecordsService.Load counts, which some tests expect to be zero or exactly one. It is
            // set before Scenes.Start so the game reads this file from the start.
            PlayerPrefs.HostFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            Scenes.Start();
        }

        /// <summary>
        /// A property rather than a field, so the service is resolved from whichever DIContainer
        /// exists at call time, including after a scene reload.
        /// </summary>
        private static IInputService Input => UnityEngine.Object.FindFirstObjectByType<DIContainer>().Resolve<IInputService>();

        /// <summary>
        /// The wait of 3.6 seconds is the countdown's 0.5 + 1 + 1 + 1 = 3.5 seconds plus 0.1 for
        /// the race to start. The loop stops early once a panel opens, and after 500 fixed steps it
        /// simply returns, leaving the caller's assert to fail.
        /// </summary>
        private static void WinRace()
        {
            Host.Run(3.6f);
            Hold("Move", new Vector2(0, 1));
            for (var i = 0; i < 500 && OpenPanel == null; i++)
            {
                Host.Run(Time.fixedDeltaTime);
            }
        }

        [Test]
        public void BootContainerSurvivesTheSceneLoad()
        {
            Assert.That(SceneManager.GetActiveScene().name, Is.EqualTo("Gameplay"));
            Assert.That(UnityEngine.Object.FindFirstObjectByType<Bootstrapper>(), Is.Null);
            Assert.That(Input, Is.InstanceOf<InputService>());
        }

        [Test]
        public void CountdownShowsEachStepThenStartsTheRace()
        {
            // The waits add up, so the steps show at 0.5 s ("3"), 1.5 s ("2"), 2.5 s ("1") and 3.5
            // s ("GO!").
            foreach (var (seconds, text) in new[] { (0.5f, "3"), (1f, "2"), (1f, "1"), (1f, "GO!") })
            {
                Host.Run(seconds);
                Assert.That(CountdownText.text, Is.EqualTo(text));
            }
            // The action map at index 1 stays disabled while "GO!" is still showing.
            Assert.That(InputActions.actionMaps[1].enabled, Is.False);

            Host.Run(0.1f);
            var placed = AiCar.transform.position;
            Assert.That(InputActions.actionMaps[1].enabled && !CountdownText.gameObject.activeSelf, Is.True);
            // At 3.6 s the AI starts within 3.5 units of the first track point, and one second
            // later it must be at least 10 units nearer the second.
            Assert.That((placed - Track[0]).magnitude, Is.LessThan(3.5f));
            Host.Run(1);
            // The timer reads minutes, seconds and milliseconds, so one second of racing shows as
            // 00:01 followed by three digits.
            Assert.That(TimerText.text, Does.Match(@"^00:01:\d{3}$"));
            Assert.That((AiCar.transform.position - Track[1]).magnitude, Is.LessThan((placed - Track[1]).magnitude - 10));
        }

        [Test]
        public void ThrottleBrakeAndSteeringDriveThePlayerCar()
        {
            Host.Run(3.6f);
            var car = PlayerCar.transform;
            var body = PlayerCar.GetComponent<Rigidbody>();
            var wheel = car.Find("FrontLeftWheel");
            Hold("Move", new Vector2(1, 0));
            Host.Run(0.2f);
            // Steering alone turns the front wheel by 25 degrees but does not change the heading
            // of a car that isn't moving.
            Assert.That(car.forward.x, Is.EqualTo(0).Within(1e-4), "a parked car does not turn");
            Assert.That((wheel.localRotation * Vector3.forward).x, Is.EqualTo(MathF.Sin(25 * MathF.PI / 180)).Within(1e-4));

            Hold("Move", new Vector2(0, 1));
            Host.Run(0.5f);
            var speed = body.linearVelocity.z;
            Assert.That(speed, Is.GreaterThan(40));
            // Passing null releases Move, and within 0.2 s the speed must fall below half.
            Hold("Move", null);
            Host.Run(0.2f);
            Assert.That(body.linearVelocity.magnitude, Is.LessThan(speed / 2));

            Hold("Move", new Vector2(1, 1));
            Host.Run(0.2f);
            var heading = car.forward.x;
            Assert.That(heading, Is.GreaterThan(0.01f));
            // With the throttle at -1 the heading turns back and the wheel's forward x goes
            // negative, even though the steering input stays at +1.
            Hold("Move", new Vector2(1, -1));
            Host.Run(0.2f);
            Assert.That(car.forward.x, Is.LessThan(heading));
            Assert.That((wheel.localRotation * Vector3.forward).x, Is.LessThan(0));
        }

        [Test]
        public void SwitchCameraTogglesTheViewAtMostEachHalfSecond()
        {
            Host.Run(3.6f);
            var camera = PlayerCar.transform.Find("Camera");
            // The button is held for 0.6 s. At 0.2 s the view has switched to the driver point
            // with a field of view of 75. By 0.6 s it has switched back to the offset (0, 5, -8)
            // with a field of view of 60.
            Hold("SwitchCamera", 1f);
            Host.Run(0.2f);
            Assert.That(camera.GetComponent<Camera>().fieldOfView, Is.EqualTo(75));
            Assert.That(camera.localPosition, Is.EqualTo(PlayerCar.transform.Find("DriverCameraPoint").localPosition));
            Host.Run(0.4f);
            Assert.That(camera.GetComponent<Camera>().fieldOfView, Is.EqualTo(60));
            Assert.That(camera.localPosition, Is.EqualTo(new Vector3(0, 5, -8)));
        }

        [Test]
        public void AiLosesOnlyAtTheEndOfItsRouteAndRestartingALossSavesNoRecord()
        {
            // At 15 s no panel is open yet. By 18 s the AI has finished, and the lose panel is
            // open with the AI held still.
            Host.Run(15);
            Assert.That(OpenPanel, Is.Null, "the AI is past its last but one waypoint");
            Host.Run(3);
            Assert.That(OpenPanel, Is.SameAs(YouLoseWrapper));
            var stopped = AiCar.transform.position;
            Host.Run(1);
            Assert.That(AiCar.transform.position, Is.EqualTo(stopped));
            Click("RestartButton");
            Assert.That((RecordsService.Load().Count, OpenPanel), Is.EqualTo((0, (GameObject)null)));
        }

        [Test]
        public void PlayerThroughTheFinishOpensTheResultsAndStopsTheRace()
        {
            WinRace();
            Assert.That(OpenPanel, Is.SameAs(ResultsWrapper));
            // At 0.16 s the panel's scale is above 1; one second later it has settled at exactly
            // one.
            Host.Run(0.16f);
            Assert.That(ResultsWrapper.transform.localScale.x, Is.GreaterThan(1), "OutBack overshoots");
            var (timer, ai) = (TimerText.text, AiCar.transform.position);
            Host.Run(1);
            Assert.That(ResultsWrapper.transform.localScale, Is.EqualTo(Vector3.one));
            // After a win the timer, the AI's position and the move input all stay frozen.
            Assert.That((TimerText.text, AiCar.transform.position, Input.MoveInput), Is.EqualTo((timer, ai, Vector2.zero)));
        }

        [Test]
        public void AiThroughTheFinishOpensTheLosePanel()
        {
            Host.Run(4);
            // Placing the AI on the last track point is enough to finish. After that, the player
            // reaching the same point must not open the results.
            AiCar.transform.position = Track[^1];
            Host.Run(Time.fixedDeltaTime);
            Assert.That(OpenPanel, Is.SameAs(YouLoseWrapper));
            PlayerCar.transform.position = Track[^1];
            Host.Run(Time.fixedDeltaTime);
            Assert.That(ResultsWrapper.activeSelf, Is.False, "a lost race is not won after");
        }

        [Test]
        public void RestartSavesTheTimeUnderTheTypedNameAndReloadsTheRace()
        {
            WinRace();
            // The typed name is saved trimmed, so " Ann " becomes "Ann", and the saved time must
            // equal the timer text.
            ResultsWrapper.transform.Find("EnterNameField").GetComponent<TMP_InputField>().text = " Ann ";
            var time = TimerText.text;
            Click("RestartButton");
            var record = RecordsService.Load().Single();
            Assert.That((record.name, record.formattedTime), Is.EqualTo(("Ann", time)));
            // After the restart the panel is closed and the countdown is back at "3".
            Host.Run(0.1f);
            Assert.That((OpenPanel, CountdownText.text), Is.EqualTo(((GameObject)null, "3")));
        }

        [TestCase(true)]
        [TestCase(false)]
        public void ToMenuLoadsTheMainMenuAndSavesOnlyAWinABlankNameAsPlayer(bool won)
        {
            // A win leaves the name field blank, so the record is saved as "Player". The loss
            // waits 18 s, as in the AI loss test, and saves nothing.
            if (won)
            {
                WinRace();
            }
            else
            {
                Host.Run(18);
            }
            Click("ToMenuButton");
            Assert.That(SceneManager.GetActiveScene().name, Is.EqualTo("MainMenu"));
            Assert.That(RecordsService.Load().Select(r => r.name), Is.EqualTo(won ? new[] { "Player" } : new string[0]));
        }
    }
}
