/*
 * Gives the device a lasting random user ID, keeps the local best time (and best move count in pro
 * mode) in PlayerPrefs, and joins two asynchronous steps: UpdateStatistics sends this game's
 * results, and ShowStatistics opens the panel with its loading objects. The sent and waiting flags
 * form a handshake, so whichever comes second (the send callback or ShowStatistics) calls
 * requestStatistics, in either order. Every callback captures the request counter, and once
 * CancelDisplay or Reset raises it, replies already on their way change nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sends the 8-colour results to App42 and shows the statistics that come back.
/// </summary>
public class StatisticsController : MonoBehaviour {

    public static StatisticsController I;

    public GameObject Panel;
    public GameObject[] LoadingGOs;
    public Text PlayersText;
    public Text WinnersText;
    public Text WorldBestTimeText;
    public Text TimePlaceText;
    public Text MovesPlaceText;

    /// <summary>
    /// Raised by CancelDisplay, so an answer to an earlier request changes nothing.
    /// </summary>
    private int request;
    private bool sent;
    private bool waiting;

    private void Awake() {
        I = this;
    }

    private void Start() {
        // The ID is made once and stored, so every later run on this device sends the same one.
        if (!PlayerPrefs.HasKey("UserID"))
            PlayerPrefs.SetString("UserID", Guid.NewGuid().ToString());
        App42.I.userID = PlayerPrefs.GetString("UserID");
    }

    public void SendNewPlayer() {
        App42.I.SendNewUser(App42.I.userID);
    }

    /// <summary>
    /// Keeps the best time (and in pro mode the best move count) and sends this game's results.
    /// </summary>
    public void UpdateStatistics() {
        Sphere sphere = SphereSwitcher.Instance.CurrentSphere;
        float time = sphere.TimeElapsed;
        int moves = sphere.Rotations;
        // A missing key counts as no record, so the first finished game always sets the best time;
        // a lower time replaces it.
        if (!PlayerPrefs.HasKey("BestTime") || time < PlayerPrefs.GetFloat("BestTime"))
            PlayerPrefs.SetFloat("BestTime", time);
        // Captured now: if CancelDisplay raises the counter before the send completes, the
        // callback returns without marking sent.
        int r = request;
        // Cleared first, so ShowStatistics waits for this game's send instead of acting on an
        // earlier one.
        sent = false;
        Action onSent = () => {
            if (r != request)
                return;
            sent = true;
            if (waiting)
                requestStatistics();
        };
        if (PlayerPrefs.GetInt("ProModeOn", 0) == 1) {
            if (!PlayerPrefs.HasKey("BestMoves") || moves < PlayerPrefs.GetInt("BestMoves"))
                PlayerPrefs.SetInt("BestMoves", moves);
            App42.I.SendUserTimeAndMoves(App42.I.userID, time, moves, onSent);
        } else {
            App42.I.SendUserTime(App42.I.userID, time, onSent);
        }
    }

    /// <summary>
    /// Shows the panel loading; the statistics are asked for once this game's results are sent.
    /// </summary>
    public void ShowStatistics() {
        Panel.SetActive(true);
        foreach (GameObject go in LoadingGOs)
            go.SetActive(true);
        waiting = true;
        if (sent)
            requestStatistics();
    }

    private void requestStatistics() {
        // Cleared before asking, so the send callback that arrives later does not ask a second
        // time.
        waiting = false;
        int r = request;
        bool proMode = PlayerPrefs.GetInt("ProModeOn", 0) == 1;
        App42.I.RequestStatistics(App42.I.userID, proMode, c => {
            if (r == request)
                display(c, proMode);
        });
    }

    private void display(App42.Statistics.StatisticsContainer c, bool proMode) {
        foreach (GameObject go in LoadingGOs)
            go.SetActive(false);
        PlayersText.text = c.Players.ToString();
        WinnersText.text = c.Winners.ToString();
        // For example, 125.5 seconds shows as 02:05, or 02:05:500 in pro mode; the minutes come
        // from truncated TotalMinutes, so a time over an hour shows 60 or more minutes.
        TimeSpan best = TimeSpan.FromSeconds(c.WorldBestTime);
        WorldBestTimeText.text = proMode
            ? string.Format("{0:00}:{1:00}:{2:000}", (int) best.TotalMinutes, best.Seconds, best.Milliseconds)
            : string.Format("{0:00}:{1:00}", (int) best.TotalMinutes, best.Seconds);
        TimePlaceText.text = c.TimePlace.ToString();
        MovesPlaceText.text = c.MovesPlace.ToString();
        // The moves place is shown only in pro mode, the only mode in which moves are sent.
        MovesPlaceText.gameObject.SetActive(proMode);
    }

    public void CancelDisplay() {
        request++;
        waiting = false;
        Panel.SetActive(false);
    }

    public void Reset() {
        CancelDisplay();
        // Unlike CancelDisplay alone, this also forgets a finished send, so the next
        // ShowStatistics waits for the next game's results.
        sent = false;
    }
}
