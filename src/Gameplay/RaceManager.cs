/*
 * Runs one race: a countdown driven by chained Invoke calls, then a running timer, then a win or
 * lose panel with restart and menu buttons. StartRace enables gameplay input and puts the AI car
 * on the current track's route; OnFinish and OnLose end the race once, stop the AI car and disable
 * gameplay input. A time is saved to the records only when the player leaves the win panel by a
 * button.
 */
using System.Linq;
using Code.DI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using Code.Input;
using Code.Records;
using Code.UI;
using TMPro;

namespace Code.Gameplay
{
    public class RaceManager : MonoBehaviour
    {
        [SerializeField] private TMP_Text countdownText;
        [SerializeField] private TMP_Text timerText;
        [SerializeField] private GameObject resultsWrapper;
        [SerializeField] private GameObject youLoseWrapper;
        [SerializeField] private float countdownDuration = 3;
        [SerializeField] private float startDelayAfterGo = 0.5f;
        [SerializeField] private AICarController aiCar;
        private float _startTime;
        private float _elapsedTime;
        private bool _isRaceActive;
        

        private IInputService _inputService;
        private void Awake()
        {
            DIContainer diContainer = FindFirstObjectByType<DIContainer>();
            _inputService = diContainer.Resolve<IInputService>();
            // Controls are found by exact child name under each panel; a missing child leaves that
            // field null.
            _nameField = resultsWrapper.transform.Find("EnterNameField")?.GetComponent<TMP_InputField>();
            _restartButton = resultsWrapper.transform.Find("RestartButton")?.GetComponent<Button>();
            _restartButtonLose = youLoseWrapper.transform.Find("RestartButton")?.GetComponent<Button>();
            _toMenuButton = resultsWrapper.transform.Find("ToMenuButton")?.GetComponent<Button>();
            _toMenuButtonLose = youLoseWrapper.transform.Find("ToMenuButton")?.GetComponent<Button>();
            resultsWrapper.SetActive(false);
            youLoseWrapper.SetActive(false);
        }

        private void Start()
        {
            StartCountdown();
        }

        private void Update()
        {
            if (_isRaceActive)
            {
                _elapsedTime = Time.time - _startTime;
                UpdateTimer();
            }
        }

        private void StartCountdown()
        {
            _isRaceActive = false;
            // This preset value is overwritten in StartRace, and while _isRaceActive is false
            // Update never reads it.
            _startTime = Time.time + countdownDuration;
            _startTime += startDelayAfterGo;
            // Each step schedules the next one second later, so GO shows after 3 s and the race
            // starts startDelayAfterGo later, 3.5 s with defaults; countdownDuration does not set
            // the step timing.
            countdownText.text = "3";
            Invoke(nameof(Show2), 1f);
        }
        private void Show2()
        {
            countdownText.text = "2";
            Invoke(nameof(Show1), 1f);
        }
        private void Show1()
        {
            countdownText.text = "1";
            Invoke(nameof(ShowGo), 1f);
        }
        private void ShowGo()
        {
            countdownText.text = "GO!";
            Invoke(nameof(StartRace), startDelayAfterGo);
        }
        private void StartRace()
        {
            _inputService.EnableMap(ActionMapping.Gameplay);
            _isRaceActive = true;
            _startTime = Time.time;
            countdownText.gameObject.SetActive(false);
            var data = FindFirstObjectByType<GameplayController>().currentTrack;
            // Places the AI near the first waypoint with a random offset inside a sphere of radius
            // 2, with Y zeroed by the scale so the offset stays horizontal.
            aiCar.transform.position = data.Waypoints[0] + Vector3.Scale(Random.insideUnitSphere * 2, new Vector3(1, 0, 1));
            aiCar.GetComponent<AICarController>().SetRoute(data.Waypoints.ToArray());
        }

        private void UpdateTimer()
        {
            // Example: 83.456 s gives 83456 ms, which splits into 1 minute, 23 seconds and 456 ms,
            // shown as 01:23:456.
            int totalMs = (int)(_elapsedTime * 1000);
            int minutes = totalMs / 60000;
            int seconds = (totalMs % 60000) / 1000;
            int millis = totalMs % 1000;

            timerText.text = $"{minutes:D2}:{seconds:D2}:{millis:D3}";
        }
        public void OnFinish()
        {
            // The active flag makes any later finish or lose call a no-op, so whichever of the
            // player's finish or the AI's arrival comes first decides the race.
            if (!_isRaceActive)
                return;
            _isRaceActive = false;
            countdownText.gameObject.SetActive(false);
            resultsWrapper.SetActive(true);
            
            // Its Update keeps running but now translates by zero each frame.
            aiCar.speed = 0f;

            var rect = resultsWrapper.GetComponent<RectTransform>();
            // The panel pops in from zero scale to full size over 0.3 s with an overshoot ease.
            rect.localScale = Vector3.zero;
            rect.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack);
            
            _inputService.DisableMap(ActionMapping.Gameplay);
            _restartButton.onClick.AddListener(RestartRace);
            _toMenuButton.onClick.AddListener(LoadMainMenu);
        }
        
        public void OnLose()
        {
            if (!_isRaceActive)
                return;
            _isRaceActive = false;
            countdownText.gameObject.SetActive(false);
            youLoseWrapper.SetActive(true);
            
            aiCar.speed = 0f;
            
            var rect = youLoseWrapper.GetComponent<RectTransform>();
            rect.localScale = Vector3.zero;
            rect.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack);
            
            _inputService.DisableMap(ActionMapping.Gameplay);
            _restartButtonLose.onClick.AddListener(RestartRaceLose);
            _toMenuButtonLose.onClick.AddListener(LoadMainMenuLose);
            
        }
        private void SaveResult()
        {
            // _elapsedTime stopped updating when the active flag was cleared, so the saved time is
            // the finish time even if the button is pressed later.
            long totalMs = (long)(_elapsedTime * 1000f);
            // Falls back to Player when there is no name field or the trimmed text is empty.
            string name = _nameField?.text?.Trim() ?? "Player";
            if (string.IsNullOrWhiteSpace(name)) name = "Player";

            RecordsService.AddRecord(name, totalMs);
        }

        private void RestartRace()
        {
            SaveResult();
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }
        /// <summary>
        /// The lose paths reload without calling SaveResult, so a loss never enters the records.
        /// </summary>
        private void RestartRaceLose()
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }

        private void LoadMainMenu()
        {
            SaveResult();
            SceneManager.LoadScene("MainMenu");
        }
        private void LoadMainMenuLose()
        {
            SceneManager.LoadScene("MainMenu");
        }

        private TMP_InputField _nameField;
        private Button _restartButton;
        private Button _toMenuButton;
        
        private Button _restartButtonLose;
        private Button _toMenuButtonLose;
    }
}
