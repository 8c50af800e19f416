/*
 * Runs one race round as a scene-wide singleton. Awake registers the instance, and Start reads the
 * static GameMode, spawns the player's car and connects its events. In KartRace and TimeAttack,
 * Start then runs a three-second countdown before play begins. The round state moves from Ready to
 * Playing to Goal, with Paused in between, and each change raised through these methods calls
 * _OnStateChanged. Play time is measured from the Time.time saved in ResetRound, and TimeAttack
 * keeps a time budget that grows at checkpoints. Update ends the round when that budget or the
 * arena timer runs out, and FinishGame stores time, money and achievements through Settings.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Bradalin;

public class GameManager : MonoBehaviour
{
    public enum eGameSubMode
    {
        Story,
        KartRace,
        TimeAttack,
    }

    public enum eGameITEM_MODE
    {
        OFF,
        ON,
        RANDOM,
    }

    public enum eRoundState
    {
        Ready,
        Playing,
        Goal,
        Paused,
    }

    public SmoothFollowCS _TPC;
    public const int Character_Max_Count = 13;
    public const int Round_Ai = 1;
    public const int Round_Total = 3;

    static GameManager _instance;
    /// <summary>
    /// Static, so it keeps its value when the scene reloads and a new manager is created; Start
    /// reads it to decide how the road and car are set up.
    /// </summary>
    static eGameSubMode _GameMode = eGameSubMode.Story;

    private eRoundState _roundState;
    private Camera _playingCamera;
    private int _countdown;

    public RoarCar _Car;
    public EVP.TireMarksRenderer _TireMark;
    public CarGame.DriftCar _TPController;
    public eGameITEM_MODE _GameItemMode;

    public System.Action _OnStateChanged;
    public System.Action _OnRoundFinished;
    public System.Action<bool> _OnDriftFinished;
    public System.Action _OnBonus;
    public System.Action<NetEntity, NetEntity.DataField, int> _OnNetEntityData;

    private List<RoarCar> _carList;
    private int _roadDefinitionIndexPassed;
    private RoarCar _PlayingCar;

    public RoarCar PlayingCar
    {
        set
        {
            _PlayingCar = value;
        }

        get
        { 
            return _PlayingCar; 
        }
    }

    public static GameManager Instance
    {
        private set
        {
            _instance = value;
        }

        get
        {
            return _instance;
        }
    }

    public static eGameSubMode GameMode
    {
        set
        {
            _GameMode = value;
        }
        
        get
        {
            return _GameMode;
        }
    }

    public GameManager.eRoundState RoundState
    {
        private set
        {
            _roundState = value;
        }

        get
        {
            return _roundState;
        }
    }

    public static uint MakeFlag(string name)
    {
        // Returns 0x00010001 for any name. That value has area code 1 in bits 16 to 23 and name
        // code 1 in bits 0 to 7, which IsArea and GetNameString both recognise.
        uint flag = 0x00010000;
        uint nameFlag = 0x00000001;
        flag = flag | nameFlag;
        return flag;
    }

    public static bool IsArea(uint flag)
    {
        // Masks bits 16 to 23 and shifts them down. For example, 0x00010001 gives 1 and returns
        // true, while 0x02000001 gives 0 and returns false.
        uint areaFlag = 0x00FF0000 & flag;
        uint code = areaFlag >> 16;
        return code == 0x01;
    }

    public static uint GetNameFlag(uint flag)
    {
        uint nameFlag = 0x000000FF & flag;
        return nameFlag;
    }

    public static string GetNameString(uint flag)
    {
        // Only name code 1 has a string; any other low byte, such as the 2 in 0x00010002, gives
        // string.Empty.
        uint nameFlag = 0x000000FF & flag;
        
        if (nameFlag == 0x00000001)
        {
            return "t1";
        }

        return string.Empty;
    }

    // 1인칭 3인칭 방식선택
    void Request3rdPerson()
    {
        // Switches the value that Refresh3rdPersonMode uses to choose the camera: ON becomes OFF,
        // and OFF or RANDOM becomes ON. The new value is saved, and Start loads it again in modes
        // other than Story.
        if (_GameItemMode == eGameITEM_MODE.ON)
        {
            _GameItemMode = eGameITEM_MODE.OFF;
        }
        else
        {
            _GameItemMode = eGameITEM_MODE.ON;
        }
        
        // 저장.
        Settings.setGameItemMode(_GameItemMode);
    }

    // 1인칭 3인칭 선택기능에 사용됨.
    public void RequestRotateCameraMode()
    {
        // The mode is switched before the refresh so that the cameras match the new value.
        Request3rdPerson();
        Refresh3rdPersonMode();
    }

    private void Refresh3rdPersonMode()
    {
        // Nothing changes without a car or a follow camera. A RANDOM mode matches neither branch
        // below, so the cameras stay as they are.
        if (PlayingCar == null || _TPC == null)
        {
            return;
        }

        if (_GameItemMode == eGameITEM_MODE.ON)
        {
            // ON: the car's observer camera becomes PlayingCamera, or PlayingCamera is null if the
            // car has none. The follow camera is switched off, the car's colliders are hidden and
            // the car steers from input.
            PlayingCar.ShowObserverCamera(true);
            _TPC.gameObject.SetActive(false);
            _playingCamera = null;
            if (null != PlayingCar.observerCamera)
            {
                _playingCamera = PlayingCar.observerCamera;
            }
            PlayingCar.ShowColliders(false);
            PlayingCar.usingInputSteer = true;
        }
        else if (_GameItemMode == eGameITEM_MODE.OFF)
        {
            // OFF: the follow camera is removed from its parent so it no longer moves with that
            // transform. It then follows azimuthTrf and supplies PlayingCamera, while input
            // steering is turned off and the colliders are shown.
            _TPC.target = PlayingCar.azimuthTrf;
            PlayingCar.ShowObserverCamera(false);
            _TPC.gameObject.transform.parent = null;
            _TPC.gameObject.SetActive(true);
            _TPC.enabled = true;
            _playingCamera = null;
            if (null != _TPC.gameObject)
            {
                _playingCamera = _TPC.gameObject.GetComponent<Camera>();
            }
            PlayingCar.ShowColliders(true);
            PlayingCar.usingInputSteer = false;
        }
    }

    public Camera PlayingCamera
    {
        private set
        {
            _playingCamera = value;
        }

        get
        {
            return _playingCamera;
        }
    }

    public int Countdown
    {
        private set
        {
            _countdown = value;
        }

        get
        {
            return _countdown;
        }
    }

    public bool IsPlayingState()
    {
        return RoundState == eRoundState.Playing;
    }

    public void PauseGame()
    {
        // Pausing works only from Playing. It sets the global timeScale to 0, which also stops
        // Time.time, and it mutes all audio.
        if (RoundState != eRoundState.Playing)
        {
            return;
        }

        RoundState = eRoundState.Paused;
        Pause();
        AudioListener.pause = true;

        if (_OnStateChanged != null)
        {
            _OnStateChanged();
        }
    }

    public void ResumePauseGame()
    {
        // Sets the state to Ready and restores timeScale so that the WaitForSeconds in the
        // countdown can advance. Audio stays paused until BackPauseGame runs at the end of the
        // countdown. That countdown also calls ResetRound, so resuming restarts the round clock
        // and every registered car.
        RoundState = eRoundState.Ready;
        Resume();

        if (_OnStateChanged != null)
        {
            _OnStateChanged();
        }

        StartCoroutine(GameStartCountDown());
    }

    public void BackPauseGame()
    {
        // Sets Playing whatever the current state is, so the countdown can call it after a Ready
        // state.
        RoundState = eRoundState.Playing;

        Resume();

        AudioListener.pause = false;

        if (_OnStateChanged != null)
        {
            _OnStateChanged();
        }
    }

    public void FinishGame()
    {
        // Guards against finishing twice, since Update, HandleOnPass and other callers can all
        // reach this.
        if (RoundState == eRoundState.Goal)
        {
            return;
        }

        RoundState = eRoundState.Goal;
        
        // Stores the finish moment, so that PlayTime in the Goal state stays fixed at TotalTime
        // minus TotalStartTime.
        TotalTime = Time.time;

        if (_OnRoundFinished != null)
        {
            _OnRoundFinished();
        }

        // Save user time.
        if (null != _Car)
        {
            // Adds the car's high-velocity time to the saved running total, cutting off the
            // fraction. The 50000 test comes first, so at most one of the two achievements is
            // reported per finish; a total of 12000, for example, reports only ReportAchievement2.
            Settings.setUserTime(Settings.getUserTime() + (int)_Car.GetAchievementHighVelocityTime());

            if (Settings.getUserTime() >= 50000)
            {
                CarGame.Achievements.ReportAchievement1();
            }
            else if (Settings.getUserTime() >= 10000)
            {
                CarGame.Achievements.ReportAchievement2();
            }

            // UpdatePlayInfo reads _Car, so it runs only inside this null check.
            UpdatePlayInfo();
        }

        if (_OnStateChanged != null)
        {
            _OnStateChanged();
        }
    }

    void UpdatePlayInfo()
    {
        switch (GameMode)
        {
            case eGameSubMode.KartRace:
                // Stars are a tenth of the score with the fraction dropped; a score of 1234 gives
                // 123.
                StarPlus = (int)(_Car.GetTotalScore() / 10f);
                break;

            case eGameSubMode.TimeAttack:

                if (RemainingTime > 0f)
                {
                    StarPlus = (int)(_Car.GetTotalScore() / 10f);
                }

                break;
        }

        // Apply stars.
        Settings.setMoney(Settings.getMoney() + StarPlus);

        // String Save.
        Settings.save();

        if (GameMode == eGameSubMode.TimeAttack)
        {
			CarGame.Achievements.ReportScore1((long)_Car.GetTotalScore()); // 타임어택 전용 랭킹.
        }
        else if (GameMode == eGameSubMode.KartRace)
        {		
			CarGame.Achievements.ReportScore2((long)_Car.GetTotalScore());
        }
    }

    void Awake()
    {      
        // Instance is set in Awake, so other objects can use it from their Start methods. _carList
        // is also created here, before any AddCar call.
        Instance = this;

        RoundState = eRoundState.Ready;

        _carList = new List<RoarCar>();
    }

    void Start()
    {
        // timeScale is global and Pause is static, so a paused earlier scene could leave it at 0;
        // resetting it here prevents that.
        Resume();

        // Game settings.
        Application.targetFrameRate = 60;
        AudioListener.volume = Settings.getVolume();
        CarGame.PlayGamesService.Initialize();
        CarGame.PlayGamesService.SignInSilently();
        

        // HandleOnPass finishes the round after Round_Total laps.
        MaxCheckpointCount = Round_Total;

        // Story starts in Playing at once, with no countdown and without loading the saved item
        // mode. The other modes stay in Ready until the countdown ends.
        if (GameMode == eGameSubMode.Story)
        {
            RoundState = eRoundState.Playing;
        }
        else
        {
            RoundState = eRoundState.Ready;
            _GameItemMode = Settings.getGameItemMode();
        }    

        switch (GameMode)
        {
            case eGameSubMode.Story:
                ShowPlayRoad();
                break;

            case eGameSubMode.KartRace:
                ShowKartRaceRoad();
                break;

            case eGameSubMode.TimeAttack:
                ShowTimeAttackRoad();
                break;
        }

        if (GameMode == eGameSubMode.KartRace || GameMode == eGameSubMode.TimeAttack)
        {
            // The race modes enter play through the countdown, which also sets the TimeAttack
            // budget in ResetRound.
            ResumePauseGame();
        }

        // Runs after the road setup, because the refresh needs PlayingCar to exist.
        Refresh3rdPersonMode();
    }

    private void Update()
    {
        // Checked every frame, but only while Playing. A paused or finished round never ends here,
        // and FinishGame ignores repeated calls.
        if (GameMode == eGameSubMode.TimeAttack)
        {
            if (RoundState == eRoundState.Playing && RemainingTime <= 0)
            {
                FinishGame();
            }
        }
        else if (GameMode == eGameSubMode.KartRace)
        {
            if (RoundState == eRoundState.Playing && MultiplayerArena.getTimeLasts() <= 0)
            {
                FinishGame();
            }
        }
    }

    void OnDestroy()
    {
    }

    public static void Pause()
    {
        // Pause
        Time.timeScale = 0;
    }

    public static void Resume()
    {
        // Resume
        Time.timeScale = 1.0f;
    }

    public void CreateMyCar(string name)
    {
        // Any earlier car is destroyed first, so only one player car exists. This path does not
        // add the car to _carList or subscribe to its events.
        if (null != _Car)
        {
            Destroy(_Car.gameObject);
        }

        Settings.setCarName(name);
        _Car = CarRepository.GetInstance().GetInstantiateCarPrefab(Settings.getCarName());
        CarExpansion extCar = _Car.GetComponent<CarExpansion>();

        if (null != extCar)
        {
            string json = Settings.getCarConfig(Settings.getCarName());

            // The saved expansion config is applied if one exists; otherwise the car's initial
            // expansions are saved as the config for this car name.
            if (!string.IsNullOrEmpty(json))
            {
                extCar.ApplyExpansion(json);
            }
            else
            {
                Settings.setCarConfig(Settings.getCarName(), extCar.initialExpansions);
            }
        }

        PlayingCar = _Car;
        _Car.ShowModel();
        _Car.autoSteer = true;
        _Car.transform.position = RoadDefinition.Instance._StartPoint.position;
        // Looking at the position plus the start point's forward vector turns the car to face
        // along that forward direction.
        _Car.transform.LookAt(_Car.transform.position + RoadDefinition.Instance._StartPoint.forward);
    }

    private void ShowPlayRoad()
    {
        CreateMyCar(Settings.getCarName());
    }

    void ShowKartRaceRoad()
    {
        _Car = CarRepository.GetInstance().GetInstantiateCarPrefab(Settings.getCarName());
        CarExpansion extCar = _Car.GetComponent<CarExpansion>();

        if (null != extCar)
        {
            string cache = Settings.getCarConfig(Settings.getCarName());

            if (!string.IsNullOrEmpty(cache))
            {
                extCar.ApplyExpansion(cache);
            }
        }

        PlayingCar = _Car;
        _Car.ShowModel();
        _Car.autoSteer = false;
        _Car.onPass += new System.Action<RoarCar>(HandleOnPass);
        _Car.onResult += new System.Action<bool>(HandleOnResult);
        // The delegate's current list of handlers is combined into the car's event. Handlers added
        // to _OnBonus after this line therefore do not reach the car.
        _Car.onBonus += _OnBonus;
        _Car.onNetEntityData += new System.Action<NetEntity, NetEntity.DataField, int>(HandleOnNetEntityData);
        Transform startPoint = RoadDefinition.Instance._StartPoint;

        // Random.Range with int arguments excludes the upper bound. With 4 start points, for
        // example, it picks an index from 0 to 3; with none, _StartPoint is used.
        if (RoadDefinition.Instance._StartPoints != null && RoadDefinition.Instance._StartPoints.Length > 0)
        {
            int point = UnityEngine.Random.Range(0, RoadDefinition.Instance._StartPoints.Length);
            startPoint = RoadDefinition.Instance._StartPoints[point];
        }

        _Car.transform.position = startPoint.position;
        _Car.transform.LookAt(_Car.transform.position + startPoint.forward);
    }

    void ShowTimeAttackRoad()
    {
        _Car = CarRepository.GetInstance().GetInstantiateCarPrefab(Settings.getCarName());
        CarExpansion extCar = _Car.GetComponent<CarExpansion>();

        if (null != extCar)
        {
            string cache = Settings.getCarConfig(Settings.getCarName());
            if (!string.IsNullOrEmpty(cache))
            {
                extCar.ApplyExpansion(cache);
            }
        }

        PlayingCar = _Car;
        _Car.ShowModel();
        _Car.autoSteer = false;
        _Car.onPass += new System.Action<RoarCar>(HandleOnPass);
        // In TimeAttack, onResult goes straight to _OnDriftFinished and skips HandleOnResult, so
        // the score achievements there are reported only in KartRace.
        _Car.onResult += _OnDriftFinished;
        _Car.onPassCheckpoint += new System.Action<RoarCar, int>(AddTimeTAMode);
        _Car.onBonus += _OnBonus;
        _Car.transform.position = RoadDefinition.Instance._StartPoint.position;
        _Car.transform.LookAt(_Car.transform.position + RoadDefinition.Instance._StartPoint.forward);
    }

    void HandleOnNetEntityData(NetEntity netEntity, NetEntity.DataField field, int value)
    {
        if (_OnNetEntityData != null)
        {
            _OnNetEntityData(netEntity, field, value);
        }
    }

    IEnumerator GameStartCountDown()
    {
        // Countdown counts down 3, 2, 1, 0 at one-second steps of scaled time.
        Countdown = 3;

        for (int count = 1; count <= 3; ++count)
        {
            yield return new WaitForSeconds(1.0f);

            Countdown = 3 - count;
        }

        // ResetRound comes first, so the start time and cars are fresh at the moment the state
        // becomes Playing.
        ResetRound();
        BackPauseGame();

        yield break;
    }

    void HandleOnPass(RoarCar car)
    {
        if (null != _Car && GameMode != eGameSubMode.Story)
        {
            // Story is excluded. In the other modes, the round ends once the car's pass count
            // reaches MaxCheckpointCount, which Start sets to Round_Total.
            if (_Car.GetPassTimes() >= _maxCheckpointCount)
            {
                FinishGame();
            }
        }
    }

    void AddTimeTAMode(RoarCar car, int idx)
    {
        if (null != _Car && GameMode == eGameSubMode.TimeAttack)
        {
            // Only the next expected checkpoint counts, so checkpoints passed out of order add no
            // time. With 5 definitions and 7 passed, for example, only idx 2 is accepted.
            int currentIndex = _roadDefinitionIndexPassed % RoadDefinition.Instance._roadDefinitions.Count;

            if (currentIndex == idx)
            {
                float plusTime = RoadDefinition.Instance._roadDefinitions[currentIndex].checkTime;

                if (RoadDefinition.Instance._spawnTimeList != null && RoadDefinition.Instance._spawnTimeList.Count > 0)
                {
                    // The factor is picked by how many times this checkpoint has been passed, up
                    // to the last list entry. The scaled time is written back, so factors build on
                    // each other: with checkTime 10 and list [1, 0.8, 0.5], successive passes add
                    // 10, 8, 4 and then 2.
                    int spawnTimeIndex = RoadDefinition.Instance._spawnTimeList.Count - 1; //중간체크포인트 타임이후

                    if (RoadDefinition.Instance._roadDefinitions[currentIndex].count < spawnTimeIndex)
                    {
                        spawnTimeIndex = RoadDefinition.Instance._roadDefinitions[currentIndex].count;
                    }

                    plusTime *= RoadDefinition.Instance._spawnTimeList[spawnTimeIndex];
                    RoadDefinition.Instance._roadDefinitions[currentIndex].checkTime = plusTime;
                }

                // Raising the budget increases RemainingTime by the same amount.
                _TAStartTime += plusTime;
                RoadDefinition.Instance._roadDefinitions[currentIndex].count++;
                _roadDefinitionIndexPassed++;
            }
        }
    }

    void HandleOnResult(bool win)
    {
        if (_OnDriftFinished != null)
        {
            _OnDriftFinished(win);
        }

        // Only the highest tier reached is reported; a score of 6000, for example, reports
        // ReportAchievement4 alone.
        if (_Car.GetScore() >= 20000)
        {
            CarGame.Achievements.ReportAchievement3();
        }
        else if (_Car.GetScore() >= 5000)
        {
            CarGame.Achievements.ReportAchievement4();
        }
        else if (_Car.GetScore() >= 1000)
        {
            CarGame.Achievements.ReportAchievement5();
        }
    }

    public ReadOnlyCollection<RoarCar> CarList
    {
        get
        {
            // Returns a read-only wrapper over the live list, so callers see later additions but
            // cannot change the list.
            return _carList.AsReadOnly();
        }
    }

    public void AddCar(RoarCar car)
    {
        _carList.Add(car);
    }

    public void RemoveCar(RoarCar car)
    {
        _carList.Remove(car);
    }

    public int CarCount
    {
        get
        {
            return _carList.Count;
        }
    }

    private int _maxCheckpointCount;

    public int MaxCheckpointCount
    {
        private set
        {
            _maxCheckpointCount = value;
        }

        get
        {
            return _maxCheckpointCount;
        }
    }

    private int _starPlus;

    public int StarPlus
    {
        private set
        {
            _starPlus = value;
        }

        get
        {
            return _starPlus;
        }
    }

    private float _startTime = 0.0f;

    private float _totalTime = 0.0f;

    private float _TAStartTime = 0.0f;

    public float TotalTime
    {
        private set
        {
            _totalTime = value;
        }

        get
        {
            return _totalTime;
        }
    }

    public float TotalStartTime
    {
        private set
        {
            _startTime = value;
        }

        get
        {
            return _startTime;
        }
    }

    public float TA_TotalStartTime
    {
        private set
        {
            _TAStartTime = value;
        }

        get
        {
            return _TAStartTime;
        }
    }

    public float PlayTime
    {
        get
        {
            // Ready gives 0, and Goal gives the fixed finish time. Playing and Paused both count
            // from Time.time, which does not advance while timeScale is 0.
            if (Instance.RoundState == eRoundState.Ready)
            {
                return 0;
            }

            if (Instance.RoundState == eRoundState.Goal)
            {
                return TotalTime - TotalStartTime;
            }

            return Time.time - TotalStartTime;
        }
    }

    public float RemainingTime
    {
        get
        {
            // The budget minus elapsed time. For example, a start of 60 plus 10 from checkpoints,
            // after 65 seconds of play, leaves 5.
            return TA_TotalStartTime - PlayTime;
        }
    }

    private void ResetRound()
    {
        // Reset game if it is restart.
        _startTime = Time.time;
        // Clears the finish time and the checkpoint index, so AddTimeTAMode expects the first
        // checkpoint again.
        _totalTime = 0;
        _roadDefinitionIndexPassed = 0;

        if (GameMode == eGameSubMode.TimeAttack)
        {
            // The TimeAttack budget restarts from the road's _lastStartTime. The other modes leave
            // _TAStartTime unchanged.
            _TAStartTime = RoadDefinition.Instance._lastStartTime;
        }

        foreach (RoarCar car in _carList)
        {
            car.ResetThisCar();
        }
    }
}
