/*
 * Shows a label whose text depends on the current controller setup, and writes it to a UI Text or
 * TextMeshPro on the same object. Awake saves the label's starting text. Device changes and scene
 * loads then rebuild the string from the adaptor's player mode and device mix. With CombineText,
 * the saved text follows the mode-specific prefix.
 */
using SelsaRio.InputHandling;
using SelsaRio.Schlicht.Menu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ControllerModeContextualText : MonoBehaviour
{
    /// <summary>
    /// When true, the mode text is put in front of the text saved in Awake instead of replacing it.
    /// </summary>
    public bool CombineText;
    public string TwoPlayerText;
    public string SharedControllerText;
    public string NoControllerText;

    /// <summary>
    /// This is saved once in Awake, before Start can overwrite the label.
    /// </summary>
    private string StartText = string.Empty;
    private PlayerMode currentMode;
    private bool noController;

    private Text textUI;

    /// <summary>
    /// The getter prefers Text over TextMeshPro, and the setter writes to every one that is
    /// present. With neither component, reads return an empty string and writes do nothing.
    /// </summary>
    string UIText
    {
        get
        {
            Text text = GetComponent<Text>();
            if (text)
                return text.text;
            TextMeshPro pro = GetComponent<TextMeshPro>();
            if (pro)
                return pro.text;
            return string.Empty;;
        }
        set
        {
            Text text = GetComponent<Text>();
            if (text)
                text.text = value;
            TextMeshPro pro = GetComponent<TextMeshPro>();
            if (pro)
                pro.text = value;
        }
    }

    private void Awake()
    {
        StartText = UIText;
    }

    private void Start()
    {
        Bootstraper.Instance.InControlAdaptor.onDevicesChanged += UpdatePlayerModes;
        // Reads the adaptor's state right away rather than waiting for the event to fire.
        UpdatePlayerModes(Bootstraper.Instance.InControlAdaptor);
        UpdateTextString();
    }

    private void OnDestroy()
    {
        Bootstraper.Instance.InControlAdaptor.onDevicesChanged -= UpdatePlayerModes;
    }

    public void OnEnable()
    {
        Bootstraper.Instance.OnIngameSceneLoaded += AnySceneLoaded;
        Bootstraper.Instance.OnMenuSceneLoaded += AnySceneLoaded;
    }

    public void OnDisable()
    {
        Bootstraper.Instance.OnIngameSceneLoaded -= AnySceneLoaded;
        Bootstraper.Instance.OnMenuSceneLoaded -= AnySceneLoaded;
    }

    public void AnySceneLoaded(string sceneName, int buildNumber)
    {
        UpdateTextString();
    }

    private void UpdateTextString()
    {
        string state = string.Empty;

        if (CombineText)
            state = StartText;

        // A mode other than the two listed leaves just the start text, or empty without CombineText.
        if (!noController)
        {
            switch (currentMode)
            {
                case PlayerMode.TwoPlayers:
                    state = TwoPlayerText + state;
                    break;
                case PlayerMode.TwinStickMode:
                    state = SharedControllerText + state;
                    break;
            }
        }
        else
        {
            // A missing controller takes priority over currentMode. For example, with CombineText
            // the result is NoControllerText followed by the start text.
            state = NoControllerText + state;
        }

        UIText = state;
    }

    public void UpdatePlayerModes(InControlAdaptor adapter)
    {
        currentMode = adapter.CurrentMode;
        bool hasKeyboard, hasController;
        adapter.GetDeviceMix(out hasKeyboard, out hasController);
        // This is true only when the adaptor reports no controller, whatever keyboard is present.
        noController = !hasController;
        UpdateTextString();
    }
}
