/*
 * Tracks whether something has entered and left each of several 2D trigger zones and, when the
 * level finishes, unlocks an achievement if every zone in the scene has seen both. Only the
 * instance with TriggerAchievement set subscribes to OnLevelFinished, so the unlock is attempted
 * once, and every instance clears its flags on level reset.
 */
using SelsaRio.Schlicht.Level;
using SelsaRio.Schlicht.Menu;
using SelsaRio.Schlicht.Settings;
using UnityEngine;

public class TriangleCollision : MonoBehaviour
{
    [Header("Only one needs that checked!")]
    public bool TriggerAchievement = false;
    [Header("Triggers flags")]
    public bool PlayerEntered = false;
    public bool PlayerExited = false;
    LevelControl lvlControl;
    public int TriggersNeeded = 4;
    public Achievement AchievementToTrigger = Achievement.A_15_Proud_Sensei;

    // Use this for initialization
    private void Start()
    {
        lvlControl = FindObjectOfType<LevelControl>();
        if (lvlControl)
        {
            if (TriggerAchievement)
            {
                lvlControl.OnLevelFinished += CheckAchievement;
            }

            lvlControl.onLevelReset += Reset;
        }
    }

    private void OnDestroy()
    {
        if (lvlControl)
        {
            if (TriggerAchievement)
            {
                // Unsubscribes under the same condition as Start, so LevelControl keeps no handler
                // of a destroyed object.
                lvlControl.OnLevelFinished -= CheckAchievement;
            }

            lvlControl.onLevelReset -= Reset;
        }
    }

    /// <summary>
    /// Works only for singleplayer Levels
    /// </summary>
    void CheckAchievement()
    {
        TriangleCollision[] colls = FindObjectsOfType<TriangleCollision>();
        // The scene must hold exactly TriggersNeeded zones, 4 by default; any other count logs a
        // warning and unlocks nothing.
        if (colls == null || colls.Length != TriggersNeeded)
        {
            Debug.LogWarning(this + " CheckAchievement " + AchievementToTrigger + " Tried to find the other colliders but couldn't");
            return;
        }


        bool notComplete = false;
        foreach (var tri in colls)
        {
            if (!tri.PlayerEntered || !tri.PlayerExited)
            {
                notComplete = true;
                break;
            }
        }

        if (!notComplete)
        {
            Bootstraper.Instance.AchievementsManager.UnlockAchievement(AchievementToTrigger);
        }
    }

    void Reset(float resetDelay)
    {
        PlayerEntered = false;
        PlayerExited = false;
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void OnTriggerEnter2D(Collider2D coll)
    {
        // Any collider entering or leaving sets the flag; what entered is not checked.
        PlayerEntered = true;
    }


    private void OnTriggerExit2D(Collider2D coll)
    {
        PlayerExited = true;
    }
}
