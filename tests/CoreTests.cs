/*
 * Checks the dependency container, the input service and the records store directly, without
 * loading a scene. Each test starts from a new, empty prefs file in the temp folder, so records
 * written by one test cannot reach another. The input test reads the action asset beside the
 * executable and plays device values through HostSetValue, checking that actions of a disabled map
 * change nothing. The records tests write through RecordsService and read back through Load, once
 * after rereading the file.
 */
using System;
using System.IO;
using System.Linq;
using Code.DI;
using Code.Example;
using Code.Input;
using Code.Records;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Code.Tests
{
    public class CoreTests
    {
        [SetUp]
        public void FreshPrefs() => PlayerPrefs.HostFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");

        [Test]
        public void ContainerKeepsTheFirstServiceWarnsOnASecondAndThrowsForAMissingOne()
        {
            var container = new GameObject("DIContainer").AddComponent<DIContainer>();
            // Standard output is captured only around the two Register calls, where the duplicate
            // warning is written, and restored before the asserts.
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            container.Register("first");
            container.Register("second");
            Console.SetOut(console);

            Assert.That(container.Resolve<string>(), Is.EqualTo("first"));
            Assert.That(log.ToString(), Does.Contain("already registered"));
            // Assert.Throws matches the exact type, so Resolve must throw Exception itself, not a
            // subclass.
            Assert.Throws<Exception>(() => container.Resolve<IInputService>());
        }

        [Test]
        public void InputServiceReadsTheActionsOfEnabledMapsOnly()
        {
            var asset = InputActionAsset.FromJson(File.ReadAllText(Scenes.InputAssetPath));
            var input = new InputService(asset);
            var move = asset.actionMaps[1].FindAction("Move");
            var switchCamera = asset.actionMaps[1].FindAction("SwitchCamera");
            var calls = 0;
            Action<InputAction.CallbackContext> handler = _ => calls++;
            input.DebugBindAction(1, 2, handler);
            // The map is still disabled, so the stored value fires nothing and MoveInput stays
            // zero.
            move.HostSetValue(new Vector2(0, 1));
            Assert.That(input.MoveInput, Is.EqualTo(Vector2.zero));

            input.EnableMap(ActionMapping.Gameplay);
            move.HostSetValue(new Vector2(1, 1));
            asset.actionMaps[1].FindAction("Look").HostSetValue(new Vector2(2, 3));
            switchCamera.HostSetValue(1f);
            Assert.That((input.MoveInput, input.LookInput, input.SwitchCameraPressed), Is.EqualTo((new Vector2(1, 1), new Vector2(2, 3), true)));
            input.DebugUnbindAction(1, 2, handler);
            switchCamera.HostSetValue(null);
            switchCamera.HostSetValue(1f);
            // Only the press at 862 reached the handler; after the unbind, the release and the
            // second press add nothing.
            Assert.That(calls, Is.EqualTo(1));

            // Disabling cancels every held action; the service is expected to drop all three
            // inputs back to zero and false.
            input.DisableMap(ActionMapping.Gameplay);
            Assert.That((input.MoveInput, input.LookInput, input.SwitchCameraPressed), Is.EqualTo((Vector2.zero, Vector2.zero, false)));
            input.EnableMap(ActionMapping.MainMenu);
            asset.actionMaps[0].FindAction("Parallax").HostSetValue(new Vector2(4, 5));
            Assert.That(input.MainMenuParalax, Is.EqualTo(new Vector2(4, 5)));
        }

        [Test]
        public void RecordsKeepTheFiveFastestAndTheOlderFirstOnATie()
        {
            foreach (var (name, ms) in new[] { ("A", 5000L), ("B", 3000L), ("C", 9000L), ("D", 3000L), ("E", 1000L), ("F", 7000L) })
            {
                RecordsService.AddRecord(name, ms);
            }
            // Setting HostFile to itself rereads the file, so the order asserted next is what
            // AddRecord saved, not just what is in memory.
            PlayerPrefs.HostFile = PlayerPrefs.HostFile;
            // Sorted by time: E 1000, B 3000, D 3000, A 5000, F 7000; C at 9000 is sixth and
            // dropped, and B precedes D because it was added first.
            Assert.That(RecordsService.Load().Select(r => r.name), Is.EqualTo(new[] { "E", "B", "D", "A", "F" }));
            // 125045 ms is 2 min 5 s 45 ms, shown as minutes:seconds:milliseconds.
            Assert.That(new Record("Ann", 125045).formattedTime, Is.EqualTo("02:05:045"));
        }

        /// <summary>
        /// Truncated JSON and the literal null must both load as an empty list, not throw.
        /// </summary>
        [TestCase("[{\"name\":")]
        [TestCase("null")]
        public void CorruptOrNullRecordsReadAsEmpty(string stored)
        {
            PlayerPrefs.SetString("RaceRecords", stored);
            Assert.That(RecordsService.Load(), Is.Empty);
        }
    }
}
