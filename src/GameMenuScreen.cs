using Dungeon;
using UnityEngine;

public class GameMenuScreen : MonoBehaviour
{
    public GameObject screen;
    
    public static bool MenuActive { get; private set; }
    
    void OnEnable()
    {
        MenuActive = false;
    }

    public void ShowMenu()
    {
        screen.SetActive(true);
        MenuActive = true;
    }

    public void OnQuitButton()
    {
        #if UNITY_EDITOR
        if (UnityEditor.EditorApplication.isPlaying)
        {
            UnityEditor.EditorApplication.isPlaying = false;
            return;
        }
        #endif
        Application.Quit();
    }

    public void OnRestartButton()
    {
        GameManager.RestartGame();
    }

    public void OnContinueButton()
    {
        screen.SetActive(false);
        MenuActive = false;
    }
}
