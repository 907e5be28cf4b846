/*
 * Runs the sphere's intro spin and its win sequence, and records level progress in PlayerPrefs.
 * While animating, Update spins CameraRotationAnchor; after StopAnimations it finishes the turn,
 * snaps to identity and hands control back to the sphere and camera. Otherwise Update shows the
 * elapsed time, and FixedUpdate watches for the sphere to be assembled. The first assembled tick
 * starts the win effects, unlocks levels, writes the tutorial and regular flags and clears the
 * save. Later ticks reveal the buttons, statistics and unlock label on delays counted from that
 * first tick. Reset returns everything to its start state.
 */
using UnityEngine;
using DG.Tweening;
using System;
using UnityEngine.UI;

public class GameAnimator : MonoBehaviour
{
    public Sphere Sphere;
    public CameraBehaviour CameraBehaviour;
    public UIMainMenu UIMainMenu;
    public UIProModeToggle UIProModeToggle;
    public Transform CameraRotationAnchor;
    public float RotationSpeed;
    public float LastRotationMinSpeed;
    public float LastRotationSnapAngle;
    public float AssembledRotationSpeed;
    public GameObject LightFX;
    public float AssembledGOsDelay;
    public float StatisticsDelay;
    public float AssembledSecondRotationSpeed;
    public Text TimeText;
    public Text ProMovesText;
    public GameObject CongratulationsLabel;
    public GameObject ContinueButton;
    public Text UnlockLabel;
    public float UnlockLabelDelay;
    public GameObject RetryButton;
    public GameObject ShareButton;

    public string TwoColorSphereUnlockText;
    public string FourColorSphereUnlockText;

    private bool proMode;
    private float rotationSpeed;
    private bool lastRotation = false;
    private bool animating = false;
    private float _startRotationTime;
    /// <summary>
    /// Guards the one-time win setup in FixedUpdate and freezes the timer text in Update.
    /// </summary>
    private bool _finishAnimStarted = false;
    private bool _assembledShown = false;
    private bool _statisticsShown = false;
    private bool _unlockLabelShown = false;

    public bool EndOnGotAssembled = true;
    public bool StatisticsShown { get; private set; }
    
    void Awake()
    {
        // With vSync off, the 200 fps targetFrameRate is what caps the frame rate.
        QualitySettings.vSyncCount = 0;
        QualitySettings.maxQueuedFrames = 0;
        Application.targetFrameRate = 200;
    }

    /// <summary>
    /// Locks sphere and camera into their animation mode, which blocks camera touch input.
    /// </summary>
    public void StartAnimations()
    {
        Sphere.StartAnimation();
        CameraBehaviour.StartAnimation();
    }

    public void ActivateSphere()
    {
        Sphere.gameObject.SetActive(true);
    }

    public void StartAnimation()
    {
        animating = true;
    }

    /// <summary>
    /// Does not stop at once; it asks Update to finish the spin at the zero rotation.
    /// </summary>
    public void StopAnimations()
    {
        lastRotation = true;
    }

    public void Reset(bool animate = true)
    {
        animating = false;
        lastRotation = false;
        GetComponent<Animator>().SetTrigger("Reset");
        if (animate)
        {
            GetComponent<Animator>().SetTrigger("Disassemble");
            // The sphere is hidden right after disassembling, and ActivateSphere shows it again.
            StartAnimations();

            Sphere.gameObject.SetActive(false);
        }

        _finishAnimStarted = false;
        _assembledShown = false;
        _statisticsShown = false;
        StatisticsShown = false;

        CameraRotationAnchor.DOKill();
        LightFX.SetActive(false);
        LightFX.transform.DOKill();
        LightFX.transform.localScale = Vector3.one;
        DOTween.Kill("BloomAnimation");
        CameraBehaviour.Bloom.intensity = 0.0f;
        CongratulationsLabel.SetActive(false);
        UnlockLabel.gameObject.SetActive(false);
        ContinueButton.SetActive(false);
        RetryButton.SetActive(false);
        ShareButton.SetActive(false);
        // Makes the next win spin accelerate from rest.
        rotationSpeed = 0.0f;
        if (SphereInnerColorController.Instance != null)
        {
            SphereInnerColorController.Instance.Reset();
        }
    }

    public void RotateRandomSphereGroup()
    {
        Sphere.RotateRandomGroup();
    }

    void FixedUpdate()
    {
        if (!animating && EndOnGotAssembled && Sphere.SphereGotAssembled())
        {
            if (!_finishAnimStarted)
            {
                _startRotationTime = Time.time;
                Sphere.StartAnimation();
                CameraBehaviour.StartAnimation();
                CameraBehaviour.Bloom.enabled = true;
                if (LightFX != null)
                {
                    LightFX.SetActive(true);
                    LightFX.transform.DOPunchScale(Vector3.one, 4.0f, 0, 0.0f);
                    DOTween.To((v) =>
                    {
                        CameraBehaviour.Bloom.intensity = v;
                    }, 0.0f, 1.0f, 2.0f).SetId("BloomAnimation");
                    CameraRotationAnchor.DORotateQuaternion(Quaternion.identity, 4.0f);
                }

                if (SphereInnerColorController.Instance != null)
                {
                    SphereInnerColorController.Instance.StartWinAnimation();
                }
    
                if (Tutorial.CurrentTutorial != null)
                {
                    Tutorial.CurrentTutorial.Stop();
                }
               
                // LastAssembledType holds the highest sphere type ever assembled and only
                // increases.
                var lastAssembledType = PlayerPrefs.GetInt("LastAssembledType", 0);
				var sphereType = SphereSwitcher.Instance.CurrentSphereType;
                var intSphereType = (int)sphereType;
                if (intSphereType > lastAssembledType)
                {
                    PlayerPrefs.SetInt("LastAssembledType", intSphereType);
                }

				// Unlocks are cumulative: each type unlocks every level below it, and EightColors
				// also unlocks pro mode.
				switch(sphereType)
				{
				case SphereSwitcher.SphereType.TwoColors:
					UIMainMenu.UnlockLevel2();
					break;
				case SphereSwitcher.SphereType.FourColors:
					UIMainMenu.UnlockLevel2();
					UIMainMenu.UnlockLevel3();
					break;
				case SphereSwitcher.SphereType.EightColors:
					UIMainMenu.UnlockLevel2();
					UIMainMenu.UnlockLevel3();
					UIProModeToggle.UnlockProMode();
					break;
				}

				// Types below EightColors have a tutorial; winning while its tutorial flag is 1 counts
				// as a regular win of that level.
				if(intSphereType < (int)SphereSwitcher.SphereType.EightColors)
				{
					// The level index is the enum value minus one, so a type whose value is 2
					// reads Tutorial1.
					if(PlayerPrefs.GetInt("Tutorial" + (intSphereType - 1), 0) == 1)
					{
						// Sets both Tutorial0 and Tutorial1 to 1, whichever level was won.
						for (var i = 0; i < 2; i++)
						{
							PlayerPrefs.SetInt("Tutorial" + i, 1);
						}

						PlayerPrefs.SetInt("Regular" + (intSphereType - 1), 1);
						UIMainMenu.WinLevel(intSphereType - 1);
					}
					else
					{
						// Here the win completes the tutorial: flags 0 through type-1 are set, but
						// no regular win or WinLevel is recorded.
						for(int i = 0; i < intSphereType; i++)
						{
							PlayerPrefs.SetInt("Tutorial" + i, 1);
						}
					}
				}
				else
				{
					// An EightColors win always counts as regular; statistics are updated only on
					// this path.
					PlayerPrefs.SetInt("Regular" + (intSphereType - 1), 1);
                    for (var i = 0; i < intSphereType-1; i++)
                    {
                        PlayerPrefs.SetInt("Tutorial" + i, 1);
                    }

                    UIMainMenu.WinLevel(intSphereType - 1);
                    StatisticsController.I.UpdateStatistics();
				}

                // Clears this type's saved state so a solved sphere is not restored on the next
                // load.
                SphereSwitcher.Instance.SaveLoadController.ResetSave();
                _finishAnimStarted = true;
	            // Pro mode is read once per win and later decides between Retry and Continue.
	            proMode = PlayerPrefs.GetInt("ProModeOn", 0) == 1;

                WinSound.IPlay();
            }

            var currentTime = Time.time - _startRotationTime;
            if (currentTime > AssembledGOsDelay)
            {

                if (rotationSpeed < AssembledSecondRotationSpeed)
                {
                    // Inside FixedUpdate, deltaTime is the fixed step; with a 0.02 s step the
                    // speed rises 0.04 per tick, then is clamped to AssembledSecondRotationSpeed.
                    rotationSpeed += Time.deltaTime * 2.0f;
                    if (rotationSpeed > AssembledSecondRotationSpeed)
                    {
                        rotationSpeed = AssembledSecondRotationSpeed;
                    }
                }

				// Degrees per physics tick with no time scaling, so the spin rate follows the
				// fixed timestep.
				CameraRotationAnchor.Rotate(Vector3.up, rotationSpeed);

				if (!_assembledShown)
				{
					CongratulationsLabel.SetActive(true);
				    var sphereType = SphereSwitcher.Instance.CurrentSphereType;
				    // An EightColors win outside pro mode offers Retry; every other win offers
				    // Continue.
				    if (sphereType == SphereSwitcher.SphereType.EightColors && !proMode)
					{
						RetryButton.SetActive(true);
					}
					else
					{
						ContinueButton.SetActive(true);
					}
					_assembledShown = true;
				}

                // _statisticsShown is set for every type, so this check runs once; statistics,
                // sharing and banner hiding apply only to EightColors.
                if (currentTime > StatisticsDelay && !_statisticsShown)
                {
					if (SphereSwitcher.Instance.CurrentSphereType == SphereSwitcher.SphereType.EightColors)
                    {
                        StatisticsController.I.ShowStatistics();
                        ShareButton.SetActive(true);
                        StatisticsShown = true;
						Ads.I.HideBanner();
                    }
                    _statisticsShown = true;
                }

                // Shows the unlock label for lower levels whose regular flag is still 0, meaning
                // the win counted as a tutorial.
                if (currentTime > UnlockLabelDelay && !_unlockLabelShown)
                {
                    var sphereType = SphereSwitcher.Instance.CurrentSphereType;
                    if (sphereType != SphereSwitcher.SphereType.EightColors 
                        && PlayerPrefs.GetInt("Regular" + ((int)sphereType - 1)) == 0)
                    {
                        UnlockLabel.gameObject.SetActive(true);
                        if (sphereType == SphereSwitcher.SphereType.TwoColors)
                        {
                            UnlockLabel.text = TwoColorSphereUnlockText;
                        }
                        else
                        {
                            UnlockLabel.text = FourColorSphereUnlockText;
                        }
                    }
                }
            }
        }
    }

    void Update()
    {
        if (animating)
        {
            // Raises the public RotationSpeed field itself, so the higher value remains
            // afterwards.
            if(lastRotation && RotationSpeed < LastRotationMinSpeed)
            {
                RotationSpeed = LastRotationMinSpeed;
            }

            CameraRotationAnchor.Rotate(Vector3.up, RotationSpeed * Time.deltaTime);
            // Euler angles fall in 0 to 360, so a y of 359 gives a distance of 359; the spin
            // continues until it wraps to small angles.
            if(lastRotation && Vector3.Distance(CameraRotationAnchor.eulerAngles, Vector3.zero) < LastRotationSnapAngle)
            {
                lastRotation = false;
                animating = false;
				var eightColors = SphereSwitcher.Instance.CurrentSphereType == SphereSwitcher.SphereType.EightColors;
                TimeText.gameObject.SetActive(eightColors);
	            ProMovesText.gameObject.SetActive(eightColors && PlayerPrefs.GetInt("ProModeOn", 0) == 1);

                Sphere.StopAnimation();
                CameraBehaviour.StopAnimation();

                // Removes the small leftover angle that passed the snap test.
                CameraRotationAnchor.rotation = Quaternion.identity;
            }
        }
        else
        {
            // Once the win sequence has started, the displayed time stops changing.
            if (!_finishAnimStarted)
            {
                var time = TimeSpan.FromSeconds(Sphere.TimeElapsed);

	            if (PlayerPrefs.GetInt("ProModeOn", 0) == 0)
	            {
		            // Minutes come from TotalMinutes, so a time past 59 minutes keeps counting;
		            // 75.5 s shows "01:15", and "01:15:500" in pro mode.
		            TimeText.text = string.Format("{0:00}:{1:00}", (int) time.TotalMinutes, time.Seconds);
	            }
	            else
	            {
		            TimeText.text = string.Format("{0:00}:{1:00}:{2:000}", (int) time.TotalMinutes, time.Seconds,
			            time.Milliseconds);
		            ProMovesText.text = "Moves: " + Sphere.Rotations;
	            }
            }
        }
    }

}
