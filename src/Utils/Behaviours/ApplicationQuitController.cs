/*
 * Quits the application when a configured key or input button is pressed, checked once per frame.
 */
using UnityEngine;


namespace Utils.Behaviours
{
    public class ApplicationQuitController : MonoBehaviour
    {
        [Tooltip("The name of the button that quits the application.\nIf a button name is given the key will be ignored.")]
        public string ButtonName;

        [Tooltip("The key that quits the application.\nIf a button name is given the key will be ignored.")]
        public KeyCode Key = KeyCode.Escape;

        void Update()
        {
            // An empty or null ButtonName means Key is used; a non-empty name uses that Input
            // Manager button and ignores Key.
            if (string.IsNullOrEmpty(this.ButtonName) ? Input.GetKeyDown(this.Key) : Input.GetButtonDown(this.ButtonName))
            {
                Application.Quit();
            }
        }
    }
}
