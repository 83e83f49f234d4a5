using UnityEngine;
using SelsaRio.Schlicht.Menu;
using UnityEngine.UI;

/// <summary>
/// Fades the level title texts and the grey circle out after any ingame or menu scene finishes
/// loading.
/// </summary>
public class TextCutscenes : MonoBehaviour {

    public GameObject LevelNumber;
    public GameObject LevelName;
    public GameObject WorldName;
    public GameObject GreyFade;
    private Renderer GreyFadeRenderer;

    public bool startNewLevelCutscene = false;

    private float opacityFade = 0;
    
    void Start()
    {
        //Set References to the TextItens that should fade in/out
        WorldName = GameObject.Find("text_worldname");        
        LevelName = GameObject.Find("text_levelname");
        LevelNumber = GameObject.Find("text_levelnumber");

        GreyFade = GameObject.Find("GrayCircleFader");

        // Start fully opaque so each scene load begins from a visible grey circle.
        opacityFade = 1;
        GreyFadeRenderer = GreyFade.GetComponent<Renderer>();
    }

    public void OnEnable()
    {
        // Subscribing in OnEnable and removing in OnDisable keeps the handlers paired, so a
        // disabled object is not called on later loads.
        Bootstraper.Instance.OnIngameSceneLoaded += AnySceneLoaded;  
        Bootstraper.Instance.OnMenuSceneLoaded += AnySceneLoaded; 
    }

    public void OnDisable()
    {
        Bootstraper.Instance.OnIngameSceneLoaded -= AnySceneLoaded;  
        Bootstraper.Instance.OnMenuSceneLoaded -= AnySceneLoaded;
    }

    void AnySceneLoaded(string sceneName, int buildNumber)
    {
        // Only arms the fade; the work happens in FixedUpdate, one step per physics tick.
        startNewLevelCutscene = true;

    }

    void FixedUpdate()
    {
        //not used in some scenes like the main menu, hence the check.
        if(startNewLevelCutscene)
            NewLevelCutscene();

        // Written every tick, also when no fade runs, so the material always matches opacityFade.
        GreyFadeRenderer.material.SetFloat("_Opacity", opacityFade);
    }

    public void NewLevelCutscene()
    {
        //Fade each of the two level identifier strings (ex: 3 - The Garden Ponds) out
        //NB: these values are each dependent on the current dev machine. Despite the simplicity of
        //these statements, the textfields could be treated as animation curves tied to framerate independent
        //movement if needed. These values were hard coded to remove any amount of variables possibly
        //altering the fade rate.

        //Level number fader
        Text levelID = LevelNumber.GetComponent<Text>();
        // Each text loses a fixed alpha step per tick; at 0.005 per tick the number takes 200
        // ticks to go from 1 to 0.
        levelID.color -= new Color(0, 0, 0, 0.005f);

        //Level name fader            
        Text levelName = LevelName.GetComponent<Text>();
        // The slightly larger steps make the name and world texts reach zero before the number
        // does.
        levelName.color -= new Color(0, 0, 0, 0.0055f);

        //Level world fader            
        Text worldName = WorldName.GetComponent<Text>();
        worldName.color -= new Color(0, 0, 0, 0.006f);

        //When each of those text objects are faded out, stop the logic from running and clean up resources accordingly
        if (LevelNumber.GetComponent<Text>().color.a <= 0)
        {
            // Only the level number's alpha ends the fade, since it is the slowest of the three.
            startNewLevelCutscene = false;
        }

        // Lowered once per running tick and never clamped, so it keeps falling below zero for as
        // long as the fade runs.
        opacityFade -= 0.02f;
    }
}
