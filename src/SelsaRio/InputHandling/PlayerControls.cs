/*
 * Tracks which input schemes the black and white players may choose, held in a ScriptableObject
 * asset. UpdateControls rebuilds the colour lists from PossibleBlackPlayer and
 * PossibleWhitePlayer, with one AvailableControls flag per PossibleBlackPlayer entry, then narrows
 * them by the connected devices. GetAvailableInput, GetAvailablePlayerInput and GetSprite only
 * read this state, so their results reflect the most recent UpdateControls call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelsaRio.InputHandling
{
    public abstract class PlayerControls : ScriptableObject
    {
        public List<PlayerInput> AvailableBlackControls = new List<PlayerInput>();
        public List<PlayerInput> AvailableWhiteControls = new List<PlayerInput>();
        /// <summary>
        /// One flag per PossibleBlackPlayer index; Sprites is read at the same indices, so it needs
        /// at least as many entries.
        /// </summary>
        public List<bool> AvailableControls = new List<bool>();
        public PlayerInput[] PossibleBlackPlayer;
        public PlayerInput[] PossibleWhitePlayer;

        public PlayerInput CurrentBlackInput;
        public PlayerInput CurrentWhiteInput;
        public Sprite[] Sprites;
        public Sprite SwitchIcon;

        /// <summary>
        /// An index at or past the available count returns None; a negative index throws from the
        /// list indexer.
        /// </summary>
        public PlayerInput GetAvailablePlayerInput(bool black, int index)
        {
            List<PlayerInput> availableInput = GetAvailableInput(black);
            if (index < availableInput.Count)
            {
                return availableInput[index];
            }
            return PlayerInput.None;
        }

        /// <summary>
        /// Builds a single log line of the flag list and both colour lists.
        /// </summary>
        private void PrintAvailables()
        {
            string availableText = this.GetType().FullName + " get avail. input ";
            foreach (bool p in AvailableControls)
            {
                availableText += AvailableControls.IndexOf(p) + " " + p + " ";
            }

            string blackText = " get avail. input B ";
            foreach (PlayerInput p in AvailableBlackControls)
            {
                blackText += AvailableBlackControls.IndexOf(p) + " " + p + " ";
            }

            string whiteText = " get avail. input W ";
            foreach (PlayerInput p in AvailableWhiteControls)
            {
                whiteText += AvailableWhiteControls.IndexOf(p) + " " + p + " ";
            }
            Debug.Log(availableText + blackText + whiteText);
        }

        /// <summary>
        /// Get a list of all currently available inputs for possible black or white players.
        /// </summary>
        /// <param name="black">If the method should return the list of possible blackPlayer or white.</param>
        public List<PlayerInput> GetAvailableInput(bool black)
        {
            // Each enabled slot takes the colour's next entry, as the lists keep only the schemes
            // left after UpdateControls removes entries; once a list runs out, later slots add
            // nothing.
            List<PlayerInput> returnList = new List<PlayerInput>(AvailableControls.Count);
            for (int i = 0; i < AvailableControls.Count; i++)
            {
                if (AvailableControls[i])
                {
                    if (black && returnList.Count < AvailableBlackControls.Count)
                    {
                        returnList.Add(AvailableBlackControls[returnList.Count]);
                    }
                    else if (!black && returnList.Count < AvailableWhiteControls.Count)
                    {
                        returnList.Add(AvailableWhiteControls[returnList.Count]);
                    }
                }
            }
            return returnList;
        }

        /// <summary>
        /// Returns a certain input sprite to a certain index that matches the list of Sprites and AvailableControls.
        /// </summary>
        public Sprite GetSprite(int index)
        {
            List<Sprite> availableSprites = GetAvailableSprites();
            // Negative and too-large indices both return null.
            if (index >= 0 && index < availableSprites.Count)
            {
                return availableSprites[index];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a list of matching AvailableInput Sprites. Control
        /// availables/sprite pairs are in sync.
        /// </summary>
        private List<Sprite> GetAvailableSprites()
        {
            // For example, flags true, false, true yield Sprites[0] and Sprites[2], so index 1 of
            // the result is Sprites[2].
            List<Sprite> spriteList = new List<Sprite>(AvailableControls.Count);
            for (int i = 0; i < AvailableControls.Count; i++)
            {
                if (AvailableControls[i])
                {
                    spriteList.Add(Sprites[i]);
                }
            }
            return spriteList;
        }

        public void UpdateControls(List<PlayerDevice> inControlDevices)
        {
            AvailableBlackControls.Clear();
            AvailableWhiteControls.Clear();
            AvailableControls.Clear();

            AvailableBlackControls.AddRange(PossibleBlackPlayer);
            AvailableWhiteControls.AddRange(PossibleWhitePlayer);

            // Every flag starts true, one per PossibleBlackPlayer entry, before any narrowing.
            foreach (var item in PossibleBlackPlayer)
            {
                AvailableControls.Add(true);
            }

            PlayerInput inputToKeep = PlayerInput.None;
            // With no devices the lists stay as copied and every flag stays true.
            if (inControlDevices.Count > 0)
            {
                // A null second device counts as a single device: a keyboard keeps SharedKeyboard
                // and any other device keeps SharedController. Two real devices keep
                // SharedController for SoloControls and Controller otherwise.
                if (inControlDevices.Count == 1 || (inControlDevices.Count > 1 && inControlDevices[1] == null))
                {
                    if (inControlDevices[0].Keyboard)
                    {
                        inputToKeep = PlayerInput.SharedKeyboard;
                    }
                    else
                    {
                        inputToKeep = PlayerInput.SharedController;
                    }
                }
                else
                {
                    if (this is SoloControls)
                    {
                        inputToKeep = PlayerInput.SharedController;
                    }
                    else
                    {
                        inputToKeep = PlayerInput.Controller;
                    }
                }

                bool touchedMixedControls = false;
                //Check for mixed controls
                foreach (PlayerDevice device in inControlDevices)
                {
                    if (device != null && device.Keyboard == true)
                    {
                        touchedMixedControls = true;
                        break;
                    }
                }

                // Example: a keyboard followed by a null entry has a count of 2 and contains a
                // keyboard, so it takes the mixed branch and inputToKeep goes unused. A keyboard
                // alone takes the else branch, so both lists shrink to SharedKeyboard entries and
                // only the flags at SharedKeyboard positions stay true.
                if (inControlDevices.Count > 1 && touchedMixedControls)
                {
                    SetMixedControls();
                }
                else
                {
                    AvailableBlackControls.RemoveAll(item => item != inputToKeep);
                    AvailableWhiteControls.RemoveAll(item => item != inputToKeep);
                    UpdateAvailableControls(false, inputToKeep);
                }
            }
        }

        /// <summary>
        /// Removes every Controller from the black list. From the white list, only a Controller in
        /// the last position is removed. The flag at that same index is then cleared, so the white
        /// list's last index must also lie within AvailableControls.
        /// </summary>
        private void SetMixedControls()
        {
            AvailableBlackControls.RemoveAll(item => item == PlayerInput.Controller);

            int lastIndex = AvailableWhiteControls.Count - 1;
            int controlIndex = -1;
            if (AvailableWhiteControls != null && AvailableWhiteControls.Count > 0)
            {
                controlIndex = AvailableWhiteControls.LastIndexOf(PlayerInput.Controller);
            }

            if (lastIndex != -1 && lastIndex == controlIndex)
            {
                AvailableWhiteControls.RemoveAt(lastIndex);
                AvailableControls[lastIndex] = false;
            }
        }

        /// <summary>
        /// Update AvailableControls.
        /// </summary>
        /// <param name="include">should include content in input array</param>
        private void UpdateAvailableControls(bool include, PlayerInput input)
        {
            PlayerInput currentInput = PlayerInput.None;

            // Each flag becomes true exactly where PossibleBlackPlayer at that index equals input.
            for (int i = 0; i < AvailableControls.Count; i++)
            {
                currentInput = PossibleBlackPlayer[i];
                if (include)
                {
                    AvailableControls[i] = (currentInput == input);
                }
                else
                {
                    AvailableControls[i] = (currentInput == input);
                }
            }
        }
    }

    /// <summary>
    /// Pairs a player number with its InControl device; Keyboard is set after construction and
    /// drives the scheme choice in UpdateControls.
    /// </summary>
    [System.Serializable]
    public class PlayerDevice
    {
        public int PlayerNumber { get; private set; }
        public InControl.InputDevice Device { get; private set; }
        public bool Keyboard { get; set; }

        public PlayerDevice(int playerNumber, InControl.InputDevice device)
        {
            this.PlayerNumber = playerNumber;
            this.Device = device;
        }
    }
}
