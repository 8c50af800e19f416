/*
 * Runs one car in a Unity scene. Callers latch control requests during a frame, and Update turns
 * them into throttle, brake, handbrake and steering on the EVP vehicle controller, then clears
 * them. The same Update derives forward, sideways and total speed from the rigidbody. It also
 * accumulates mileage, lap time and time spent above speed thresholds, and runs a drift scoring
 * run that ends in a win or a loss. Triggers on the road's start, goal and checkpoint objects
 * count laps and raise callbacks, and every collision records a loss. The GameManager round state
 * gates control: inputs act only while Playing, Ready and Goal brake, and round end banks timers
 * and ranks players from Photon properties.
 */
using System;
using System.Collections;
using UnityEngine;

public class RoarCar : MonoBehaviour
{
    /// <summary>
    /// Bound for the random target that AddVibrationCoroutine picks every 0.05 s. The value is in
    /// steer-input units, where ±1 is full lock, so 0.01 is one percent of full lock before
    /// GetSteeringWheelAngle scales it by speed.
    /// </summary>
    private const float SteerVibrationRange = 0.01f;

	/// <summary>
	/// When true, ReloadControl calls SimulateInput on each Playing frame. That call moves the car
	/// back to the start point after it has stayed below 0.3 speed for more than 2 seconds.
	/// </summary>
	public bool autoSteer = true;
	/// <summary>
	/// When false, RefreshCarController leaves steeringAngle alone, so whatever SetSteeringAngle
	/// stored goes to the controller unchanged.
	/// </summary>
	public bool usingInputSteer = true;

	// Public variables
    [Header("Information")]
	public int polarSearchLevel = 15000;

    // Car model parts
    public Transform steeringWheelTrf;
    public Indicator rpmIndicator;
    public Indicator speedIndicator;
    public GameObject tireSmoke;
    public Transform azimuthTrf;
    public GameObject wheels;
    public GameObject wheelsLow;
    public Camera observerCamera;
    public GameObject colliders;
    public GameObject explode;
    public GameObject particles;
    public AudioSource hitAudio;
    public NearMissDetector nearMissDetector;
    
    public GameObject leftSignal;
    public GameObject rightSignal;

    public AutoDeactivate[] particleClones;
    public CarGame.ShowCameraData[] showCameraList;

    /// <summary>
    /// Callbacks raised by this car. onPass fires only after a valid lap. onPassCheckpoint gets an
    /// index into the road's _roadDefinitions. onHit fires for every collision, before the loss is
    /// recorded. onResult gets true for a win. onBonus fires after a near-miss doubling.
    /// onNetEntityData relays NetEntity events.
    /// </summary>
    public Action<RoarCar> onPass;
    public Action<RoarCar, int> onPassCheckpoint;
    public Action<UnityEngine.Collision> onHit;
    public Action<bool> onResult;
    public Action onBonus;
    public Action<NetEntity, NetEntity.DataField, int> onNetEntityData;

    // Control properties
    private float steeringAngle = 0f;
	/// <summary>
	/// Latched inputs. The public SteerLeft, SpeedUp and similar methods set these, and
	/// RefreshCarController clears them after use, so a caller must set them again every frame to
	/// hold an input.
	/// </summary>
	private bool lastSteerLeft = false;
	private bool lastSteerRight = false;
	private bool lastSpeedUp = false;
	private bool lastBrakeInput = false;
	private bool lastDrift = false;
    /// <summary>
    /// Brake strength that overrides throttle and brake when it is above 0.1. Unlike the latches,
    /// it stays until SetEmergencyStop changes it.
    /// </summary>
    private float emergencyStop = 0f;

	// Inner variables
	private RoadDefinition theRoad;
	private EVP.VehicleController vehicleController;
	private EVP.VehicleAudio vehicleAudio;
    private EVP.VehicleTireEffects vehicleTireEffects;
	/// <summary>
	/// Round state seen at the last state-change callback, kept so that OnStateChanged can detect
	/// the move from Ready to Playing.
	/// </summary>
	private GameManager.eRoundState preState;
    /// <summary>
    /// Time the car was last seen moving at 0.3 speed or more, or the time the idle timer was last
    /// restarted. SimulateInput measures its 2-second limit from here.
    /// </summary>
    private float lastSimulateInputTime;

	/// <summary>
	/// Lap validation flags and their trigger times. A goal crossing counts only when both lines
	/// were touched and the pass line came strictly later than the back line.
	/// </summary>
	private bool startLineBack = false;
	private bool startLinePass = false;
	private float frameStartLineBackTime;
	private float frameStartLinePassTime;
    /// <summary>
    /// Time the current lap began. ResetThisCar sets it to 0, so the first lap is measured from
    /// zero on Time.time.
    /// </summary>
    private float lapStartTime = 0f;
    /// <summary>
    /// Start time of the current drift scoring run, where 0 means no run is active. A positive
    /// value enables score accumulation and near-miss doubling.
    /// </summary>
    private float passingTime = 0f;
	private Rigidbody theRigidbody;
    private Vector3 lastPos;
    private int lastGear;
    /// <summary>
    /// A value of -1 means the timer is off. Otherwise it holds the Time.time at which
    /// GetVelocityKph first reached 50 (for the high timer) or 100 (for the highest timer).
    /// </summary>
    private float highVelocityStartTime = -1f;
    private float highestVelocityStartTime = -1f;
    /// <summary>
    /// Steering-wheel jitter state: the smoothed value, the random target, and the SmoothDamp
    /// velocity that GetSteeringWheelAngle carries between calls.
    /// </summary>
    private float steerVibration = 0f;
    private float steerAccel = 0f;
    private float steerVibrationVelocity = 0f;
    private CarExpansion carExpansion;
    private NetEntity netEntity;

    /// <summary>
    /// Run is set by reset and restart, and Drifting when a scoring run begins. Win and Lose are
    /// set only by SetResult.
    /// </summary>
    public enum State
    {
        Run,
        Drifting,
        Lose,
        Win
    }

    /// <summary>
    /// Caches the sibling components. The NetEntity subscription has no null check, so this object
    /// needs a NetEntity component. The observer camera starts hidden.
    /// </summary>
    private void Awake()
    {
        theRigidbody = GetComponent<Rigidbody>();
		vehicleController = GetComponent<EVP.VehicleController>();
		vehicleAudio = GetComponent<EVP.VehicleAudio>();
        vehicleTireEffects = GetComponent<EVP.VehicleTireEffects>();

        SetCarExpansion(GetComponent<CarExpansion>());
        SetNetEntity(GetComponent<NetEntity>());

        GetNetEntity().onNetEntityData += OnNetEntityCallback;

        if (null != observerCamera)
        {
            observerCamera.gameObject.SetActive(false);
        }
    }

    // Use this for initialization
    void Start()
    {
        theRoad = RoadDefinition.Instance;
        lastSimulateInputTime = Time.time;

        if (null != nearMissDetector)
        {
            nearMissDetector.onCollide += OnNearMissDetectorCollide;
        }

        if (null != GameManager.Instance)
        {
            GameManager.Instance._OnStateChanged += OnStateChanged;
            GameManager.Instance._OnRoundFinished += RecordThisRoad;
            preState = GameManager.Instance.RoundState;
            GameManager.Instance.AddCar(this);
        }

        // ResetThisCar seeds lastPos from the current position, so the first CarControl adds no
        // mileage for the spawn point.
        ResetThisCar();
        // This coroutine is never stopped here, so the vibration target keeps changing for as long
        // as the object runs coroutines.
        StartCoroutine(AddVibrationCoroutine());
    }

    /// <summary>
    /// Undoes the registrations made in Start, so GameManager stops calling into a destroyed car.
    /// </summary>
    private void OnDestroy()
    {
        if (null != GameManager.Instance)
        {
            GameManager.Instance.RemoveCar(this);
            GameManager.Instance._OnStateChanged -= OnStateChanged;
            GameManager.Instance._OnRoundFinished -= RecordThisRoad;
        }
    }

    private void OnStateChanged()
    {
        // Time spent in Ready must not count as being stuck, so the idle timer restarts on
        // entering Playing.
        if (preState == GameManager.eRoundState.Ready && GameManager.Instance.RoundState == GameManager.eRoundState.Playing)
        {
            lastSimulateInputTime = Time.time;
        }

        preState = GameManager.Instance.RoundState;
    }

    /// <summary>
    /// Round-finish handler. A speed timer still open while the speed is at or above its threshold
    /// is closed and added to its total. A positive drift score is banked as a win, which adds it
    /// to the total before the ranking is computed.
    /// </summary>
    private void RecordThisRoad()
    {
        if (GetVelocityKph() >= 50.0f && highVelocityStartTime > 0.0f)
        {
            float time = Time.time - highVelocityStartTime;
            SetAchievementHighVelocityTime(GetAchievementHighVelocityTime() + time);
            highVelocityStartTime = -1.0f;
        }

        if (GetVelocityKph() >= 100.0f && highestVelocityStartTime > 0.0f)
        {
            float time = Time.time - highestVelocityStartTime;
            SetAchievementHighestHighVelocityTime(GetAchievementHighestHighVelocityTime() + time);
            highestVelocityStartTime = -1.0f;
        }

        if (GetScore() > 0.0f)
        {
            SetResult(true);
        }

        // The ranking counts the other players whose published "score" is higher than this car's
        // total, as the leaderboard sorts them.
        int ranking = 1;
        // Example: other players publish 300 and 120 and this car's total is 200, so only the 300
        // counts and the ranking is 2. Players without a score are skipped.
        foreach (PhotonPlayer player in PhotonNetwork.playerList)
        {
            object score = player.customProperties["score"];
            if (player != PhotonNetwork.player && null != score && (int)score > GetTotalScore())
            {
                ++ranking;
            }
        }
        SetRanking(ranking);
    }

    /// <summary>
    /// Forwards every NetEntity event unfiltered to onNetEntityData, when there are listeners.
    /// </summary>
    private void OnNetEntityCallback(NetEntity entity, NetEntity.DataField type, int count)
    {
        if (null != onNetEntityData)
        {
            onNetEntityData(entity, type, count);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // CarControl runs first because it refreshes the ahead, lateral and velocity values.
        // ReloadControl and UpdateDriftScore then read those values in the same frame.
        CarControl();
        ReloadControl();
        UpdateIndicator();
        UpdateHighVelocityTime();
        RefreshShiftParticles();
        UpdateDriftScore();
    }

    /// <summary>
    /// On an upshift into gear 2, 3 or 4, the particles switch on with a 40% chance. Nothing here
    /// switches them off again.
    /// </summary>
    private void RefreshShiftParticles()
    {
        if (null != particles && GetGear() > 1 && GetGear() < 5 && GetGear() > lastGear && UnityEngine.Random.Range(0.0f, 1.0f) < 0.4f)
        {
            particles.SetActive(true);
        }

        // lastGear is updated every frame, so a shift is detected only in the frame in which it
        // happens.
        lastGear = GetGear();
    }

    /// <summary>
    /// A near miss counts only during a drift run, and it doubles the current score. Example: 1200
    /// becomes 2400, and the 25000 cap is applied on the next UpdateDriftScore.
    /// </summary>
    private void OnNearMissDetectorCollide()
    {
        if (passingTime > 0.0f)
        {
            SetScore(GetScore() * 2.0f);

            if (null != onBonus)
            {
                onBonus();
            }
        }
    }

    /// <summary>
    /// A run starts when the sideways speed exceeds 3.5 while moving forward. On each frame of a
    /// run, velocity² × ahead × 0.1 / 30 × |elapsed + 2| is added. The amount is per frame and not
    /// scaled by deltaTime. Example: velocity 20, ahead 18, 1 s in: 400 × 18 × 0.1 / 30 × 3 = 72.
    /// The run ends as a win once the sideways speed falls below 1, or once the score reaches
    /// 25000, where it is capped.
    /// </summary>
    private void UpdateDriftScore()
    {
        if (passingTime > 0.0f)
        {
            // The +2 gives the first frame a weight of 2, and the weight grows by 1 for each
            // second of drifting.
            float diff = Time.time - passingTime + 2.0f;
            SetScore(GetScore() + GetVelocity() * GetVelocity() * GetAhead() * 0.1f * (1.0f / 30.0f) * Mathf.Abs(diff));

            if (Mathf.Abs(GetLateral()) < 1.0f)
            {
                SetResult(true);
            }
            else if (GetScore() >= 25000.0f)
            {
                SetScore(25000.0f);
                SetResult(true);
            }
        }
        else if (Mathf.Abs(GetLateral()) > 3.5f && GetAhead() > 0.0f)
        {
            passingTime = Time.time;
            SetState(RoarCar.State.Drifting);
        }
    }

    // Observe road
    void CarControl()
    {
        // Mileage adds the straight-line distance between frames in every round state, including
        // before a round starts. Lap time is updated only once both a road and a GameManager
        // exist.
        UpdateGlobalInfo();

        SetMileage(GetMileage() + Vector3.Distance(transform.position, lastPos));
        lastPos = transform.position;

		if (null == theRoad || null == GameManager.Instance)
		{
			return;
		}

        SetCurrentLapTime(Time.time - lapStartTime);
    }

    void ReloadControl()
    {
        if (null == GameManager.Instance)
        {
            return;
        }

        // OnStop in Goal sets mustStop before the check below, so Goal always brakes
        // in the same frame.
        vehicleController.brakeInput = 0f;
        GameManager.eRoundState gameState = GameManager.Instance.RoundState;

        if (gameState == GameManager.eRoundState.Goal)
        {
            OnStop();
        }

        // This returns before RefreshCarController. Latched inputs are not cleared on this path, and
        // steering is not updated; mustStop is, so one OnStop brakes for one frame.
        if (mustStop || GameManager.eRoundState.Ready == gameState)
        {
            vehicleController.throttleInput = 0f;
            vehicleController.brakeInput = 1f;
            mustStop = false;
            return;
        }
        else if (GameManager.eRoundState.Playing != gameState)
        {
            return;
        }

        // SimulateInput may move the car to the start point before this frame's inputs are
        // applied.
        if (autoSteer)
        {
            SimulateInput();
        }

		vehicleController.throttleInput = 0f;
		vehicleController.brakeInput = 0f;
		vehicleController.handbrakeInput = 0.0f;

		// Brake while moving forward faster than 1.5 means a full brake. At lower or reverse
		// speeds it means reverse throttle of -0.6.
		if (lastBrakeInput)
		{
            if (GetAhead() > 1.5f)
            {
                vehicleController.throttleInput = 0.0f;
                vehicleController.brakeInput = 1.0f;
            }
            else
            {
                vehicleController.throttleInput = -0.6f;
            }
		}
		else if (lastSpeedUp)
		{
            // Same rule mirrored: accelerating while rolling backward faster than 1.5 brakes fully
            // first.
            if (GetAhead() < -1.5f)
            {
                vehicleController.throttleInput = 0.0f;
                vehicleController.brakeInput = 1.0f;
            }
            else
            {
                float maxSpeedKmSec = 10.0f;

                if (GameManager.GameMode == GameManager.eGameSubMode.Story)
                {
                    maxSpeedKmSec = 5.0f;
                }

                // Sliding sideways adds throttle. Example: lateral 3 gives 0.7 + 3/10 = 1.0, or
                // 0.7 + 3/5 = 1.3 in Story.
                vehicleController.throttleInput = 0.7f + Mathf.Abs(GetLateral()) / maxSpeedKmSec;
            }
		}
		else
		{
			vehicleController.throttleInput = 0.0f;
			vehicleController.brakeInput = 0.0f;
		}

		// The handbrake is independent of throttle and brake, so drifting can combine with either.
		if (lastDrift)
        {
            vehicleController.handbrakeInput = 1.0f;
        }

        // An emergency stop replaces throttle and brake but leaves the handbrake set.
        if (emergencyStop > 0.1f)
        {
            vehicleController.throttleInput = 0.0f;
            vehicleController.brakeInput = emergencyStop;
        }

        // Applies steering and drift friction, then clears the latches for the next frame.
        RefreshCarController();
    }

    private void UpdateIndicator()
    {
        if (null != rpmIndicator)
        {
            rpmIndicator.value = GetEngineRpm();
        }

        if (null != speedIndicator)
        {
            speedIndicator.value = GetVelocityKph();
        }
    }

    /// <summary>
    /// Each threshold keeps a timer that opens when the speed reaches the threshold and closes when
    /// it drops below, adding the elapsed time to its total. Example: the speed reaches 50 at 10.0
    /// s and drops at 13.5 s, adding 3.5 s. Outside Playing the method returns, so open timers keep
    /// running but are neither opened nor closed.
    /// </summary>
    private void UpdateHighVelocityTime()
    {
        if (null == GameManager.Instance)
        {
            return;
        }

        if (GameManager.Instance.RoundState != GameManager.eRoundState.Playing)
        {
            return;
        }

        if (GetVelocityKph() >= 50.0f)
        {
            if (highVelocityStartTime < 0.0f)
            {
                highVelocityStartTime = Time.time;
            }
        }
        else if (highVelocityStartTime > 0.0f)
        {
            float time = Time.time - highVelocityStartTime;
            SetAchievementHighVelocityTime(GetAchievementHighVelocityTime() + time);
            highVelocityStartTime = -1.0f;
        }

        if (GetVelocityKph() >= 100.0f)
        {
            if (highestVelocityStartTime < 0.0f)
            {
                highestVelocityStartTime = Time.time;
            }
        }
        else if (highestVelocityStartTime > 0.0f)
        {
            float time = Time.time - highestVelocityStartTime;
            SetAchievementHighestHighVelocityTime(GetAchievementHighestHighVelocityTime() + time);
            highestVelocityStartTime = -1.0f;
        }
    }

    /// <summary>
    /// A win sets Win and adds a positive score to the total, while a loss sets Lose and discards
    /// the score. Either result fires onResult and ends the run by zeroing passingTime and score.
    /// Collisions call this even when no run is active.
    /// </summary>
    private void SetResult(bool value)
    {
        if (value)
        {
            SetState(State.Win);

            if (GetScore() > 0.0f)
            {
                SetTotalScore(GetTotalScore() + GetScore());
            }
        }
        else
        {
            SetState(State.Lose);
        }

        if (null != onResult)
        {
            onResult(value);
        }

        passingTime = 0.0f;
        SetScore(0.0f);
    }

    /// <summary>
    /// This and the other m-flags below are snapshots of the latches, taken in RefreshCarController
    /// before the latches are cleared, so other code can read the frame's input later. They are
    /// updated only on the Playing path, so in other states they keep their last values.
    /// </summary>
    private bool mIsSteeringLeft;
    private void SetSteeringLeft(bool value)
    {
        mIsSteeringLeft = value;
    }

    public bool IsSteeringLeft()
    {
        return mIsSteeringLeft;
    }

    private bool mIsSteeringRight;
    private void SetSteeringRight(bool value)
    {
        mIsSteeringRight = value;
    }

    public bool IsSteeringRight()
    {
        return mIsSteeringRight;
    }

    private bool mIsBraking;
    private void SetBraking(bool value)
    {
        mIsBraking = value;
    }

    public bool IsBraking()
    {
        return mIsBraking;
    }

    /// <summary>
    /// Reads the controller directly, so the value includes emergency-stop and Ready/Goal braking.
    /// </summary>
    public float GetBrakeInput()
    {
        return vehicleController.brakeInput;
    }

    /// <summary>
    /// True for 0.4 s after PlayHitAudio plays the hit sound.
    /// </summary>
    private bool mBeHit;
    private void SetBeHit(bool value)
    {
        mBeHit = value;
    }

    public bool IsBeHit()
    {
        return mBeHit;
    }

    /// <summary>
    /// The signals can switch on only when WithHighVelocity is true. Otherwise both are switched
    /// off, whatever show says.
    /// </summary>
    public void ShowSignals(bool show)
    {
        bool active = false;

        if (WithHighVelocity())
        {
            active = show;
        }

        if (null != leftSignal)
        {
            leftSignal.SetActive(active);
        }

        if (null != rightSignal)
        {
            rightSignal.SetActive(active);
        }
    }

    /// <summary>
    /// Both signals are always set together, so the right one alone stands for both.
    /// </summary>
    public bool IsSignalShown()
    {
        if (null != rightSignal)
        {
            return rightSignal.activeSelf;
        }

        return false;
    }

    private bool mIsStopping;
    private void SetStopping(bool value)
    {
        mIsStopping = value;
    }

    public bool IsStopping()
    {
        return mIsStopping;
    }

    public float GetThrottleInput()
    {
        return vehicleController.throttleInput;
    }

    public float GetSteeringAngle()
    {
        return steeringAngle;
    }

    /// <summary>
    /// No clamping here. The ±1 limit is applied only by the input steering in
    /// RefreshCarController.
    /// </summary>
    public void SetSteeringAngle(float value)
    {
        steeringAngle = value;
    }

    /// <summary>
    /// Each call advances the SmoothDamp step, so calling it more than once per frame smooths
    /// faster. The jitter is scaled by forward speed and reaches full size at 70 km/h; when
    /// reversing the factor clamps to 0. Example: angle 0.5 with no jitter gives -35 degrees.
    /// </summary>
    public float GetSteeringWheelAngle()
    {
        steerVibration = Mathf.SmoothDamp(steerVibration, steerAccel, ref steerVibrationVelocity, 0.05f);
        float vibration = steerVibration * Mathf.Clamp01(GetVelocityKmh() / 70.0f);
        return (steeringAngle + vibration) * -70.0f;
    }

    IEnumerator AddVibrationCoroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.05f);
            steerAccel = UnityEngine.Random.Range(-SteerVibrationRange, SteerVibrationRange);
        }
    }

    /// <summary>
    /// Steering ramps rather than jumps. Steering toward the other side moves at 9.5 per second
    /// until the angle crosses zero, then at 2.5 per second, clamped to ±1, so going from 0 to full
    /// lock takes 0.4 s. With both directions pressed, the angle is left as is. With neither
    /// pressed, it returns at 3 per second and snaps to 0 once within 4 × deltaTime (about 0.067 at
    /// 60 fps).
    /// </summary>
    private void RefreshCarController()
    {
        SetSteeringLeft(lastSteerLeft);
        SetSteeringRight(lastSteerRight);
        SetBraking(lastBrakeInput);
        SetStopping(mustStop);

        if (usingInputSteer && !(lastSteerLeft && lastSteerRight))
        {
            if (lastSteerLeft)
            {
                if (steeringAngle > 0.0f)
                {
                    steeringAngle -= 9.5f * Time.deltaTime;
                }
                else
                {
                    steeringAngle -= 2.5f * Time.deltaTime;
                }

                if (steeringAngle < -1.0f)
                {
                    steeringAngle = -1.0f;
                }
            }
            else if (lastSteerRight)
            {
                if (steeringAngle < 0.0f)
                {
                    steeringAngle += 9.5f * Time.deltaTime;
                }
                else
                {
                    steeringAngle += 2.5f * Time.deltaTime;
                }

                if (steeringAngle > 1.0f)
                {
                    steeringAngle = 1.0f;
                }
            }
            else if (Mathf.Abs(steeringAngle) < 4.0f * Time.deltaTime)
            {
                steeringAngle = 0.0f;
            }
            else if (steeringAngle > 0.0f)
            {
                steeringAngle -= 3.0f * Time.deltaTime;
            }
            else if (steeringAngle < 0.0f)
            {
                steeringAngle += 3.0f * Time.deltaTime;
            }
        }

        vehicleController.steerInput = steeringAngle;

        // Drifting lowers the sideways friction of wheels 2 and 3 to 0.3, and every other frame
        // restores it to 1.0.
        if (lastDrift)
        {
            vehicleController.wheels[2].sidewayFrictionFactor = 0.3f;
            vehicleController.wheels[3].sidewayFrictionFactor = 0.3f;
        }
        else
        {
            vehicleController.wheels[2].sidewayFrictionFactor = 1.0f;
            vehicleController.wheels[3].sidewayFrictionFactor = 1.0f;
        }

        // Clearing here makes every input last for a single frame.
        lastSteerLeft = false;
        lastSteerRight = false;
        lastSpeedUp = false;
        lastBrakeInput = false;
        lastDrift = false;
        mustStop = false;

        if (null != steeringWheelTrf)
        {
            steeringWheelTrf.localEulerAngles = new Vector3(steeringWheelTrf.localEulerAngles.x, steeringWheelTrf.localEulerAngles.y, GetSteeringWheelAngle());
        }
    }

    /// <summary>
    /// Respawns a car that has stayed below 0.3 speed for more than 2 s. Resetting the timer
    /// afterwards means the next respawn needs another 2 s of idling.
    /// </summary>
    private void SimulateInput()
    {
        if (GetVelocity() < 0.3f)
        {
            if (Time.time - lastSimulateInputTime > 2.0f)
            {
                RestartThisCar();
                lastSimulateInputTime = Time.time;
            }
        }
        else
        {
            lastSimulateInputTime = Time.time;
        }
    }

    /// <summary>
    /// Each of these input methods only sets a latch, which the next ReloadControl consumes during
    /// Playing.
    /// </summary>
    public void SteerLeft()
    {
        lastSteerLeft = true;
    }

    public void SteerRight()
    {
        lastSteerRight = true;
    }

    public void SpeedUp()
    {
        lastSpeedUp = true;
    }

    public void Brake()
    {
        lastBrakeInput = true;
    }

    public void Drift()
    {
        lastDrift = true;
    }

    private bool mustStop = false;
    /// <summary>
    /// Takes effect on the next ReloadControl, which brakes fully for that one frame in any state
    /// it reaches and then clears the request.
    /// </summary>
    public void OnStop()
    {
        mustStop = true;
    }

    /// <summary>
    /// Values of 0.1 or less have no effect, and the value persists until it is set again.
    /// </summary>
    public void SetEmergencyStop(float value)
    {
        emergencyStop = value;
    }

	/// <summary>
	/// Projects the rigidbody velocity onto the car's forward and right axes. The vertical part is
	/// left out of the total speed. Example: ahead 4 and lateral 3 give a velocity of 5. Real
	/// velocity is the mean angular velocity of the driven wheels, or 0 when no wheel is driven.
	/// </summary>
	private void UpdateGlobalInfo()
	{
        SetAhead(Vector3.Dot(theRigidbody.velocity, transform.forward));
        SetLateral(Vector3.Dot(theRigidbody.velocity, transform.right));
        SetVelocity(Mathf.Sqrt(GetAhead() * GetAhead() + GetLateral() * GetLateral()));

        float wheelAngularVelocity = 0.0f;
        int drivenWheelCount = 0;

        foreach (EVP.WheelData aWheel in vehicleController.wheelData)
        {
            if (true == aWheel.wheel.drive)
            {
                ++drivenWheelCount;
                wheelAngularVelocity += aWheel.angularVelocity;
            }
        }

        if (0 == drivenWheelCount)
        {
            SetRealVelocity(0.0f);
        }
        else
        {
            SetRealVelocity(wheelAngularVelocity / drivenWheelCount);
        }
	}

    /// <summary>
    /// A lap counts when the goal is entered after startLineBack and then startLinePass, with the
    /// pass time strictly later. Example: back at 10.2 s, pass at 10.5 s, then the goal gives a
    /// lap. Hitting both in the same frame does not count. A goal entry without that order changes
    /// nothing. Any other trigger is looked up by a linear search of the checkpoints, and an
    /// unmatched one is ignored.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (null == theRoad)
        {
            return;
        }

        if (other.gameObject == theRoad.goalLine)
        {
            bool finishChecked = startLineBack && startLinePass && frameStartLinePassTime > frameStartLineBackTime;

            if (finishChecked)
            {
                SetLapTime(Time.time - lapStartTime);
                lapStartTime = Time.time;
                FinishLinePass();
            }

            if (finishChecked && null != onPass)
            {
                onPass(this);
            }
        }
        else if (other.gameObject == theRoad.startLineBack)
        {
            startLineBack = true;
            frameStartLineBackTime = Time.time;
        }
        else if (other.gameObject == theRoad.startLinePass)
        {
            startLinePass = true;
            frameStartLinePassTime = Time.time;
        }
        else
        {
            int index = -1;

            for (int i = 0; i < theRoad._roadDefinitions.Count; ++i)
            {
                if (theRoad._roadDefinitions[ i ].gameObject == other.gameObject)
                {
                    index = i;
                    break;
                }
            }

            if (index >= 0 && null != onPassCheckpoint)
            {
                onPassCheckpoint(this, index);
            }
        }
    }

    /// <summary>
    /// Every collision, of any kind, raises onHit and then records a loss, which discards any
    /// running drift score.
    /// </summary>
    void OnCollisionEnter(UnityEngine.Collision collision)
    {
        if (null != onHit)
        {
            onHit(collision);
        }

        SetResult(false);
    }

    /// <summary>
    /// Clearing the flags means the next lap must touch both start lines again.
    /// </summary>
    private void FinishLinePass()
    {
        SetPassTimes(GetPassTimes() + 1);
        startLineBack = false;
        startLinePass = false;
        frameStartLineBackTime = 0.0f;
        frameStartLinePassTime = 0.0f;
    }

    //-------------------------------------------------

    private bool useNitro = false;
    /// <summary>
    /// Returns false while nitro is already active, so only one boost coroutine runs. Returns true
    /// when a boost has started.
    /// </summary>
    public bool UseNitro()
    {
        if (useNitro)
        {
            return false;
        }

        useNitro = true;
        StartCoroutine(NitroCoroutine());
        return true;
    }

    public void ReleaseNitro()
    {
        useNitro = false;
    }

    /// <summary>
    /// Saves the tuning, doubles max speed, force curve shape and downforce, and sets tire friction
    /// to a fixed 2.0 instead of doubling it. The saved values are written back once ReleaseNitro
    /// clears the flag.
    /// </summary>
    IEnumerator NitroCoroutine()
    {
        float savingMaxSpeed = vehicleController.maxSpeedForward;
        float savingForceCurveShape = vehicleController.forceCurveShape;
        float savingAeroDownforce = vehicleController.aeroDownforce;
        float savingTireFriction = vehicleController.tireFriction;

        vehicleController.maxSpeedForward = savingMaxSpeed * 2.0f;
        vehicleController.forceCurveShape = savingForceCurveShape * 2.0f;
        vehicleController.aeroDownforce = savingAeroDownforce * 2.0f;
        vehicleController.tireFriction = 2.0f;

        // Checked once per frame. The saved values come back on the first frame after
        // ReleaseNitro.
        while (useNitro)
        {
            yield return null;
        }

        vehicleController.maxSpeedForward = savingMaxSpeed;
        vehicleController.forceCurveShape = savingForceCurveShape;
        vehicleController.aeroDownforce = savingAeroDownforce;
        vehicleController.tireFriction = savingTireFriction;
    }

    //-------------------------------------------------

    public void ResetThisCar()
    {
        SetPassTimes(0);
        startLineBack = false;
        startLinePass = false;
        frameStartLineBackTime = 0.0f;
        frameStartLinePassTime = 0.0f;
        lapStartTime = 0.0f;
        SetGrounded(true);
        lastSimulateInputTime = Time.time;
        lastPos = transform.position;

        SetMileage(0.0f);
        SetAchievementHighVelocityTime(0.0f);
        SetAchievementHighestHighVelocityTime(0.0f);
        highVelocityStartTime = -1.0f;
        highestVelocityStartTime = -1.0f;
        SetState(State.Run);
    }

    /// <summary>
    /// Places the car at the start point, facing along its forward axis. The rigidbody velocity is
    /// not touched here.
    /// </summary>
    public void RestartThisCar()
    {
        SetState(State.Run);
        transform.position = RoadDefinition.Instance._StartPoint.position;
        transform.LookAt(transform.position + RoadDefinition.Instance._StartPoint.forward);
        // lastPos follows the pose, so the jump adds no mileage.
        lastPos = transform.position;
    }

    public void ShowObserverCamera(bool observing)
    {
        if (null != observerCamera)
        {
            observerCamera.gameObject.SetActive(observing);
        }
    }

    public void ShowColliders(bool show)
    {
        if (null != colliders)
        {
            colliders.SetActive(show);
        }
    }

    public void ShowExplode(bool show)
    {
        if (null != explode)
        {
            explode.SetActive(show);
        }
    }

    /// <summary>
    /// The sound plays only when there is no CarExpansion or when its HornOn is true. A second hit
    /// within 0.4 s is cleared early by the first hit's coroutine.
    /// </summary>
    public void PlayHitAudio()
    {
        if (null != GetCarExpansion() && !GetCarExpansion().HornOn())
        {
            return;
        }

        if (null != hitAudio)
        {
            hitAudio.Play();
            SetBeHit(true);
            StartCoroutine(CancelBeHitCoroutine());
        }
    }

    IEnumerator CancelBeHitCoroutine()
    {
        yield return new WaitForSeconds(0.4f);
        SetBeHit(false);
    }

    /// <summary>
    /// Pass straight through to the vehicle controller's ESP settings.
    /// </summary>
    public void SetESPEnabled(bool enable)
    {
        vehicleController.espEnabled = enable;
    }

    public bool IsESPEnabled()
    {
        return vehicleController.espEnabled;
    }

    public void SetESPRatio(float ratio)
    {
        vehicleController.espRatio = ratio;
    }

    public float GetESPRatio()
    {
        return vehicleController.espRatio;
    }

    /// <summary>
    /// Number of valid laps since the last ResetThisCar.
    /// </summary>
    private int mPassTimes;
    private void SetPassTimes(int value)
    {
        mPassTimes = value;
    }

    public int GetPassTimes()
    {
        return mPassTimes;
    }

    /// <summary>
    /// Set at round finish to 1 plus the number of other players with a higher published score.
    /// </summary>
    private int mRanking;
    private void SetRanking(int value)
    {
        mRanking = value;
    }

    public int GetRanking()
    {
        return mRanking;
    }

    /// <summary>
    /// Duration of the last completed lap. mCurrentLapTime below tracks the lap in progress on each
    /// frame.
    /// </summary>
    private float mLapTime;
    private void SetLapTime(float value)
    {
        mLapTime = value;
    }

    public float GetLapTime()
    {
        return mLapTime;
    }

    private float mCurrentLapTime;
    private void SetCurrentLapTime(float value)
    {
        mCurrentLapTime = value;
    }

    public float GetCurrentLapTime()
    {
        return mCurrentLapTime;
    }

    /// <summary>
    /// Set to true by ResetThisCar; nothing here sets it to false.
    /// </summary>
    private bool mGrounded;
    private void SetGrounded(bool value)
    {
        mGrounded = value;
    }

    public bool IsGrounded()
    {
        return mGrounded;
    }

    /// <summary>
    /// Reads GameManager.Instance without a null check, so a GameManager must exist.
    /// </summary>
    public float GetRaceTime()
    {
        if (GameManager.Instance.RoundState == GameManager.eRoundState.Goal)
        {   
            // In Goal this is measured up to lapStartTime, not to now. In Ready it is always
            // 0.
            return lapStartTime - GameManager.Instance.TotalStartTime;
        }
        else if (GameManager.eRoundState.Ready == GameManager.Instance.RoundState)
        {
            return 0.0f;
        }

        return Time.time - GameManager.Instance.TotalStartTime;
    }

    /// <summary>
    /// Score of the current drift run. SetResult zeroes it, and only a win carries it into
    /// mTotalScore.
    /// </summary>
    private float mScore;
    public float GetScore()
    {
        return mScore;
    }

    private void SetScore(float value)
    {
        mScore = value;
    }

    private float mTotalScore;
    public float GetTotalScore()
    {
        return mTotalScore;
    }

    private void SetTotalScore(float value)
    {
        mTotalScore = value;
    }

    /// <summary>
    /// Sum of per-frame straight-line distances in world units.
    /// </summary>
    private float mMileage;
    public float GetMileage()
    {
        return mMileage;
    }

    private void SetMileage(float value)
    {
        mMileage = value;
    }

    private RoarCar.State mState;
    private void SetState(RoarCar.State value)
    {
        mState = value;
    }

    public RoarCar.State GetState()
    {
        return mState;
    }

    private float mRealVelocity;
    private void SetRealVelocity(float value)
    {
        mRealVelocity = value;
    }

    public float GetRealVelocity()
    {
        return mRealVelocity;
    }

    private float mVelocity;
    public float GetVelocity()
    {
        return mVelocity;
    }

    private void SetVelocity(float value)
    {
        mVelocity = value;
    }

    private float mAheadVelocity;
    public float GetAhead()
    {
        return mAheadVelocity;
    }

    private void SetAhead(float value)
    {
        mAheadVelocity = value;
    }

    private float mSideVelocity;
    public float GetLateral()
    {
        return mSideVelocity;
    }

    private void SetLateral(float value)
    {
        mSideVelocity = value;
    }

    /// <summary>
    /// Forward speed × 3.6, so a forward speed of 20 gives 72, and the value is negative when
    /// reversing. GetVelocityKph multiplies this by 1.2, giving 86.4 for the same speed.
    /// </summary>
    public float GetVelocityKmh()
    {
        return GetAhead() * 3.6f;
    }

    /// <summary>
    /// The 50 and 100 thresholds on this value correspond to forward speeds of about 11.6 and 23.1.
    /// </summary>
    public float GetVelocityKph()
    {
        return GetVelocityKmh() * 1.2f;
    }

    private float mAchievementHighVelocityTime;
    public float GetAchievementHighVelocityTime()
    {
        return mAchievementHighVelocityTime;
    }

    private void SetAchievementHighVelocityTime(float value)
    {
        mAchievementHighVelocityTime = value;
    }

    private float mAchievementHighestHighVelocityTime;
    public float GetAchievementHighestHighVelocityTime()
    {
        return mAchievementHighestHighVelocityTime;
    }

    private void SetAchievementHighestHighVelocityTime(float value)
    {
        mAchievementHighestHighVelocityTime = value;
    }

    /// <summary>
    /// Reads the gear simulated by VehicleAudio, and returns 0 when there is no such component.
    /// </summary>
    public int GetGear()
    {
        if (null != vehicleAudio)
        {
            return vehicleAudio.simulatedGear;
        }

        return 0;
    }

    /// <summary>
    /// The RPM is truncated to an int, and the value is 0 without VehicleAudio.
    /// </summary>
    public int GetEngineRpm()
    {
        if (null != vehicleAudio)
        {
            return (int)vehicleAudio.simulatedEngineRpm;
        }

        return 0;
    }

    private void SetCarExpansion(CarExpansion value)
    {
        carExpansion = value;
    }

    public CarExpansion GetCarExpansion()
    {
        return carExpansion;
    }

    private void SetNetEntity(NetEntity value)
    {
        netEntity = value;
    }

    public NetEntity GetNetEntity()
    {
        return netEntity;
    }

    public EVP.TireFxData[] GetTireFxData()
    {
        return vehicleTireEffects.FxData;
    }

    /// <summary>
    /// Reports the expansion's HornOn result, or false when there is no CarExpansion.
    /// </summary>
    public bool WithNitro()
    {
        if (null != GetCarExpansion())
        {
            return GetCarExpansion().HornOn();
        }

        return false;
    }

    /// <summary>
    /// Reports the expansion's LightsOn result, or false when there is no CarExpansion.
    /// </summary>
    public bool WithHighVelocity()
    {
        if (null != GetCarExpansion())
        {
            return GetCarExpansion().LightsOn();
        }

        return false;
    }

    /// <summary>
    /// Turns off tire smoke and engine audio, applies full brake, and makes the rigidbody kinematic
    /// so physics no longer moves the car.
    /// </summary>
    public void StopCar()
    {
        if (null != tireSmoke)
        {
            tireSmoke.SetActive(false);
        }

        EVP.VehicleAudio vehicleAudio = GetComponent<EVP.VehicleAudio>();

        if (null != vehicleAudio)
        {
            vehicleAudio.enabled = false;
        }

        vehicleController.brakeInput = 1.0f;
        theRigidbody.isKinematic = true;
    }

    /// <summary>
    /// Unlike the other toggles, this one has no null checks on wheels, wheelsLow or
    /// steeringWheelTrf, so all three must be assigned. Tire smoke is kept off.
    /// </summary>
    public void ShowModel()
    {
        wheels.SetActive(true);
        wheelsLow.SetActive(true);
        steeringWheelTrf.gameObject.SetActive(true);

        if (null != tireSmoke)
        {
            tireSmoke.SetActive(false);
        }
    }
}
