/*
 * Builds a message from the stored best result and opens the native share sheet with it. Nothing
 * happens when no BestTime is saved. Pro mode with a saved move count adds milliseconds and moves
 * to the message.
 */
using System;
using UnityEngine;
using VoxelBusters.NativePlugins;

public class Share : MonoBehaviour {

    public void ShareScore() {
        if (PlayerPrefs.HasKey("BestTime")) {
            float time = PlayerPrefs.GetFloat("BestTime");
            TimeSpan tspan = TimeSpan.FromSeconds(time);
            // For 3725.5 seconds the span is 1 h 2 min 5.5 s. That gives 62 minutes and 5 seconds,
            // plus 500 milliseconds in pro mode.
            int minutes = tspan.Minutes;
            // Adds whole hours, days included, as minutes.
            for (int i = 0; i < (int) tspan.TotalHours; i++) {
                minutes += 60;
            }
            int seconds = tspan.Seconds;
            string min = minutes.ToString();
            // Only exactly one takes the singular.
            min += (minutes == 1) ? " minute" : " minutes";
            string sec = seconds.ToString();
            sec += (seconds == 1) ? " second" : " seconds";
            
            string message;
            if (PlayerPrefs.HasKey("BestMoves") && PlayerPrefs.GetInt("ProModeOn", 0) == 1) {
                int moves = PlayerPrefs.GetInt("BestMoves");
                int milli = tspan.Milliseconds;
                string mil = milli.ToString();
                mil += (milli == 1) ? " millisecond" : " milliseconds";
                string mov = moves.ToString();
                mov += (moves == 1) ? " move" : " moves";
                message = "I just solved Lion's Sphere, a unique complicated puzzle, in " + min + " " + sec + " " + mil + " and " + mov + "!";
            }
            else {
                message = "I just solved Lion's Sphere, a unique complicated puzzle, in " + min + " and " + sec + "!";
            }

            Debug.Log("Share: '" + message + "'");
            ShareSheet shareSheet = new VoxelBusters.NativePlugins.ShareSheet();
            // The link constant follows the message on its own line.
            shareSheet.Text = message + "\n" + URL;
            NPBinding.Sharing.ShowView(shareSheet, OnFinishedSharing);
        }
        
    }

    /// <summary>
    /// Only logs the share result.
    /// </summary>
    void OnFinishedSharing(eShareResult _result) {
        Debug.Log(_result);
    }

    private const string URL = "https://play.google.com/store/apps/details?id=com.pelvotro.lionssphere";
}
