// The start: a console that does Unity's part. It loads the build's scenes, then plays the
// commands read from standard input, one a line, until quit or the end of the input.
using System;
using System.Globalization;
using System.Linq;
using Code.Records;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Code.Example.Scenes;

namespace Code.Example
{
    public static class Program
    {
        private const string Help = "commands: wait SECONDS, move X Y, look X Y, camera, name TEXT, click restart, click menu, records, play, quit";

        public static void Main()
        {
            // Invariant culture lets float.Parse read "0.5" and makes Vector3 print "(5.0, 0.0,
            // 0.0)" on any machine; a comma-decimal locale would otherwise reject the commands'
            // numbers.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Scenes.Start();
            Console.WriteLine("build: 0 MainMenu, 1 Gameplay; loaded 0, then 1\n" + Help);
            string line;
            // ReadLine gives null at the end of input, and ?.Trim keeps it null, so piped input
            // ends the loop just as "quit" does.
            while ((line = Console.ReadLine()?.Trim()) != null && line != "quit")
            {
                // At most two parts: "name Ann Lee" keeps "Ann Lee" whole as rest, and a bare
                // command gets an empty rest.
                var words = line.Split(' ', 2);
                var rest = words.Length > 1 ? words[1] : "";
                // Bad input only reprints the help: float.Parse throws FormatException on "move a
                // b" or a bare "wait", and "move 1" leaves xy[1] out of range; any other exception
                // still ends the program.
                try
                {
                    Play(words[0], rest);
                }
                catch (Exception e) when (e is FormatException or IndexOutOfRangeException)
                {
                    Console.WriteLine(Help);
                }
            }
        }

        private static void Play(string command, string rest)
        {
            switch (command)
            {
                case "wait":
                    // Runs round(seconds / 0.02) frames, so "wait 3" plays 150 fixed steps, then
                    // prints the state.
                    Host.Run(float.Parse(rest));
                    Console.WriteLine(Screen());
                    break;
                case "move" or "look":
                    var xy = rest.Split(' ').Select(float.Parse).ToArray();
                    // A zero vector is sent as null, which releases the control so the action's
                    // canceled event fires, as when a stick returns to rest.
                    Hold(command == "move" ? "Move" : "Look", xy[0] == 0 && xy[1] == 0 ? null : new Vector2(xy[0], xy[1]));
                    break;
                case "camera":
                    // A tap: held for one fixed step so performed fires, then released so canceled
                    // fires.
                    Hold("SwitchCamera", 1f);
                    Host.Run(Time.fixedDeltaTime);
                    Hold("SwitchCamera", null);
                    break;
                case "name":
                    // Writes the text straight into the field under ResultsWrapper; nothing else
                    // happens until a button is clicked.
                    ResultsWrapper.transform.Find("EnterNameField").GetComponent<TMP_InputField>().text = rest;
                    break;
                // Any other click target falls through to default and prints the help.
                case "click" when rest is "restart" or "menu":
                    Console.Write(Click(rest == "menu" ? "ToMenuButton" : "RestartButton") ? "" : "no panel is open\n");
                    break;
                case "records":
                    // Numbered from 1 in the order Load returns them.
                    RecordsService.Load().Select((r, i) => $"{i + 1}. {r.name} {r.formattedTime}").ToList().ForEach(Console.WriteLine);
                    break;
                case "play":
                    SceneManager.LoadScene("Gameplay");
                    break;
                default:
                    Console.WriteLine(Help);
                    break;
            }
        }

        private static string Screen()
        {
            // Only Gameplay (build index 1) has the cars and texts read below; after a load of
            // MainMenu the static references still point at removed objects.
            if (SceneManager.GetActiveScene().buildIndex != 1)
            {
                return "scene " + SceneManager.GetActiveScene().name;
            }
            var player = PlayerCar.transform;
            // The countdown reads "-" while its object is inactive, whatever text it still holds.
            return $"scene Gameplay | countdown {(CountdownText.gameObject.activeSelf ? CountdownText.text : "-")} | timer {TimerText.text}"
                + $" | panel {OpenPanel?.name ?? "none"} | player {player.position} speed {player.GetComponent<Rigidbody>().linearVelocity.magnitude:F1}"
                + $" fov {player.Find("Camera").GetComponent<Camera>().fieldOfView} | AI {AiCar.transform.position}";
        }
    }
}
