/*
 * Shows a modal message through a static Show call routed to the currently enabled instance, and
 * runs a callback once OK is pressed.
 */
using System;
using TMPro;
using UnityEngine;

public class Popup : MonoBehaviour
{
    public GameObject popup;
    public TextMeshProUGUI header;
    public TextMeshProUGUI text;

    private Action _action;

    /// <summary>
    /// Show needs an enabled Popup, since _instance is set in OnEnable and cleared in OnDisable.
    /// </summary>
    public static void Show(string header, string message, Action onFinished)
    {
        _instance.ShowInternal(header, message, onFinished);
    }
    
    private void ShowInternal(string h, string m, Action onFinished)
    {
        _action = onFinished;
        
        header.text = h;
        text.text = m;
        popup.gameObject.SetActive(true);
    }

    public void OnOkButton()
    {
        popup.gameObject.SetActive(false);
        // The callback is cleared before it runs, so a callback that opens another popup keeps its
        // own new callback.
        var f = _action;
        _action = null;
        f.Invoke();
    }

    private static Popup _instance;
    private void OnEnable()
    {
        _instance = this;
    }

    private void OnDisable()
    {
        _instance = null;
    }
}
