/*
 * Escape triggers the click of whichever enabled back button was enabled most recently, using a
 * static list that instances join on enable and leave on disable.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using DG.Tweening;


[RequireComponent(typeof(Button))]
public class UIBackButton : MonoBehaviour {
    Button button;
    static List<UIBackButton> buttons = new List<UIBackButton>();

    void Awake()
    {
        this.button = GetComponent<Button>();
    }

    void OnEnable()
    {
        buttons.Add(this);
    }

    void OnDisable()
    {
        buttons.Remove(this);
    }

    void Update()
    {
        // Only the last-enabled button reacts, so stacked panels close one at a time from the top.
        if (Input.GetKeyDown(KeyCode.Escape) && buttons.Last() == this)
        {
            this.button.onClick.Invoke();
        }
    }
}
