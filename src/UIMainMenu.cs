/*
 * Runs the main menu: which levels show as unlocked, won and selected, and starting the chosen
 * level. Progress comes from PlayerPrefs, and unlocks are also passed to PauseController so both
 * menus agree. Play and ReturnToMenu swap the menu with the HUD and set the static InMenu flag.
 */
using UnityEngine;
using DG.Tweening;

public class UIMainMenu : MonoBehaviour {

    public static bool InMenu = true;

    public GameObject[] LevelSelectedSprites;
    public GameObject[] LevelUnlockedSprites;
    public GameObject[] LevelWonSprites;
    public UISettings SkipPopUp;
    public EasyTween PlayTween;
    public GameObject[] WelcomeGOs;
    public GameObject HUD;
    public SphereSwitcher SphereSwitcher;
    public PauseController PauseController;

    private int preselectedLevel;
    private int selectedLevel;
    private int unlockedLevel;

    private void Start() {
        int last = PlayerPrefs.GetInt("LastAssembledType", 0);
        // A LastAssembledType of 0 means a first launch, so the welcome objects show. Any higher
        // value is capped at the third level.
        unlockedLevel = Mathf.Min(last, 2);
        if (last == 0) {
            foreach (GameObject go in WelcomeGOs) {
                go.SetActive(true);
            }
        } else {
            Init();
        }
        selectLevel();
        UpdateUnlockedSprites();
        UpdateWonSprites();
    }

    /// <summary>
    /// Picks a level from saved progress. The highest finished tutorial t gives t + 1, except that
    /// the second tutorial maps back to 0. The highest won regular level r then overrides with r +
    /// 1. With only Tutorial0 set the result is 1, the second level. With Regular2 set it is 3, the
    /// third level.
    /// </summary>
    private void selectLevel() {
        int i = 0;
        for (int t = 1; t >= 0; t--) {
            if (PlayerPrefs.GetInt("Tutorial" + t, 0) == 1) {
                i = t + 1;
                break;
            }
        }
        if (i == 2)
            i = 0;
        for (int r = 2; r >= 0; r--) {
            if (PlayerPrefs.GetInt("Regular" + r, 0) == 1) {
                i = r + 1;
                break;
            }
        }
        // Levels 2 and 3 go through the unlock check and may open the skip pop-up.
        if (i == 0)
            SelectLevel1();
        else if (i == 1)
            SelectLevel2();
        else
            SelectLevel3();
    }

    public void Init() {
        foreach (GameObject go in WelcomeGOs) {
            go.SetActive(false);
        }
        PlayTween.OpenCloseObjectAnimation();
    }

    /// <summary>
    /// Only raises the unlock level, never lowers it, then selects the level.
    /// </summary>
    public void UnlockLevel2() {
        if (unlockedLevel < 1) {
            unlockedLevel = 1;
            UpdateUnlockedSprites();
        }
        SelectLevel2();
    }

    public void UnlockLevel3() {
        if (unlockedLevel < 2) {
            unlockedLevel = 2;
            UpdateUnlockedSprites();
        }
        SelectLevel3();
    }

    private void UpdateUnlockedSprites() {
        for (int i = 0; i <= unlockedLevel; i++) {
            LevelUnlockedSprites[i].SetActive(true);
        }
        for (int i = unlockedLevel + 1; i < 3; i++) {
            LevelUnlockedSprites[i].SetActive(false);
        }
        PauseController.UpdateButtonSprites(unlockedLevel);
    }

    public void WinLevel(int level) {
        LevelWonSprites[level].SetActive(true);
    }

    private void UpdateWonSprites() {
        for (int i = 0; i < 3; i++)
            LevelWonSprites[i].SetActive(PlayerPrefs.GetInt("Regular" + i, 0) == 1);
    }

    public void SelectLevel1() {
        preselectedLevel = 0;
        SelectLevel();
    }

    public void SelectLevel2() {
        preselectedLevel = 1;
        TrySelectLevel();
    }

    public void SelectLevel3() {
        preselectedLevel = 2;
        TrySelectLevel();
    }

    private void TrySelectLevel() {
        if (unlockedLevel >= preselectedLevel) {
            SelectLevel();
        } else {
            SkipPopUp.Open();
        }
    }

    public void SelectLevel() {
        SwitchLevelSprite(selectedLevel, false);
        selectedLevel = preselectedLevel;
        SwitchLevelSprite(selectedLevel, true);
    }

    /// <summary>
    /// Uses the preselected level without the unlock check in TrySelectLevel.
    /// </summary>
    public void SelectAndPlay() {
        if (UIMainMenu.InMenu) {
            SelectLevel();
            Play();
        }
    }

    public void Play() {
        // Sphere types are one above level indices.
        SphereSwitcher.SwitchToType((SphereSwitcher.SphereType) selectedLevel + 1);
        HUD.SetActive(true);
        gameObject.SetActive(false);
        InMenu = false;
    }

    /// <summary>
    /// Recomputes the selection from saved progress instead of keeping the last one.
    /// </summary>
    public void ReturnToMenu() {
        selectLevel();
        gameObject.SetActive(true);
        HUD.SetActive(false);
        InMenu = true;
    }

    private void SwitchLevelSprite(int level, bool enable) {
        LevelSelectedSprites[level].SetActive(enable);
    }
}
