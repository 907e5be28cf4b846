/*
 * While enabled, adds a dot to the Text every Delay seconds and, once it ends in three dots, goes
 * back to the base text.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;


public class UIStatsLoadingText : MonoBehaviour {

    public float Delay;

    private Text Text;
    private string baseText;

    private void OnEnable() {
        StartCoroutine(onEnable());
    }

    private IEnumerator onEnable() {
        // The base text is captured once, so a later enable keeps the first text, not one with
        // dots added.
        if (Text == null) {
            Text = GetComponent<Text>();
            baseText = Text.text;
        }

        while (true) {
            yield return new WaitForSeconds(Delay);
            if (Text.text.EndsWith("...")) {
                Text.text = baseText;
            } else {
                Text.text += ".";
            }
        }
    }
}
