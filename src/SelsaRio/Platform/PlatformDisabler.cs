/*
 * Decides once, in Start, whether a GameObject should stay active, given the running platform, the
 * current input mode and the inspector flags. If any matching flag is set, the object deactivates
 * itself. The result is kept in Disabled, so TryEnable can later reactivate the object only when
 * neither the platform nor the input mode ruled it out.
 */
using SelsaRio.InputHandling;
using UnityEngine;
namespace SelsaRio.Platform
{
    public class PlatformDisabler : MonoBehaviour
    {
        public bool DisableOnDesktop;
        public bool DisableOnSwitch;
        public bool DisableWithKeyboard;
        public bool DisableWithControllers;
        public bool DisableSoloControllers;
        public bool DisableKeyAndControllers;
        public bool Disabled;


        void Awake()
        {

        }
        private void Start()
        {
            bool disable = false;
            bool isSwitch = Application.platform == RuntimePlatform.Switch;
            // Desktop here means neither the Switch nor any console platform.
            bool isStandalonePlatform = !isSwitch && !Application.isConsolePlatform;
            if (isStandalonePlatform && DisableOnDesktop)
            {
                disable = true;
            }
            if (isSwitch && DisableOnSwitch)
            {
                disable = true;
            }
            // Needs Bootstraper.Instance and its InControlAdaptor to exist before this Start runs.
            InControlAdaptor adaptor = SelsaRio.Schlicht.Menu.Bootstraper.Instance.InControlAdaptor;
            bool isKeyboard = adaptor.IsSharedKeyboardActive;
            bool isKeyAndController = false;
            bool isSingleController = false;
            bool isTwoController = false;
            if (isKeyboard && DisableWithKeyboard)
            {
                disable = true;
            }

            // The input modes are checked as a chain: shared keyboard, then key-and-controller,
            // then shared controller, then two controllers. Only the first active mode in that
            // order can trigger its flag; for example, with the keyboard shared,
            // DisableSoloControllers is never consulted.
            if (!isKeyboard)
            {
                isKeyAndController = adaptor.IsKeyAndControllerActive;
                if (isKeyAndController && DisableKeyAndControllers)
                {
                    disable = true;
                }
                if (!isKeyAndController)
                {

                    isSingleController = adaptor.IsSharedControllerActive;
                    if (isSingleController && DisableSoloControllers)
                    {
                        disable = true;
                    }
                    if (!isSingleController)
                    {
                        isTwoController = adaptor.IsTwoControllerActive;
                        if (isTwoController && DisableWithControllers)
                        {
                            disable = true;
                        }
                    }
                }
            }
            if (disable)
            {
                this.gameObject.SetActive(false);
            }
            // Written even when false, which overwrites any value given in the inspector.
            this.Disabled = disable;
        }
        public bool TryEnable()
        {
            if (!Disabled)
            {
                this.gameObject.SetActive(true);
                return true;
            }
            return false;
        }
    }
}
