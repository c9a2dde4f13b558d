// Stand-in for the game's menus: the stats list (StatPanel_Player and its PlayerStatEntry rows) and
// the escape menu (PauseMenuManager, pausing the game while open).
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

public class StatPanel_Player : MonoBehaviour
{
    public Il2CppReferenceArray<PlayerStatEntry> entries;
}

// One row of the stats list: its localised title, its icon and the stat's value, refreshed every frame.
public class PlayerStatEntry : MonoBehaviour
{
    public StatType stat;
    public PlayerStats source;
    public LocalizeStringEvent statTitle;
    public TextMeshProUGUI valueText;
    public Image statIcon;

    private void Update()
    {
        if (source != null && valueText != null) valueText.text = (source.Get(stat)?.GetValue() ?? 0f).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);
    }
}

public class PauseMenuManager : MonoBehaviour
{
    public GameObject menuPanel;

    public bool IsOpen => menuPanel != null && menuPanel.activeSelf;

    public void Open() { menuPanel.SetActive(true); Time.timeScale = 0f; }
    public void Close() { menuPanel.SetActive(false); Time.timeScale = 1f; }
}
