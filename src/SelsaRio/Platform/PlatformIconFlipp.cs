/*
 * Rewrites sprite tags in a text so controller button icons match the platform. Each numeric id
 * after textToReplace is looked up among the Switch ids. When not running on Switch, it is mapped
 * through the same key to the desktop id, and it can also be shifted into the black icon set.
 * ExchangeIcons walks the tags left to right and hands each id to ReplaceTextId, which relies on
 * GetReplacedId.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace SelsaRio.Platform
{
    public class PlatformIconFlipp : MonoBehaviour
    {
        public string textToReplace = "<sprite=";

        [Header("Switch Icons Ids")]
        public Dictionary<string, int> SwitchIds = new Dictionary<string, int>() {
            { "confirm", 14 }, {"back", 15} , { "stickL", 22 }, { "stickR", 22 }, { "triggerL", 10 }, { "triggerR",9}, { "bumperL", 24 }, { "bumperR",25}
        };
        [Header("Desktop Icons Ids")]
        public Dictionary<string, int> DesktopIds = new Dictionary<string, int>() {
            { "confirm", 15 }, { "back", 14 } ,{ "stickL", 22 }, { "stickR", 22 }, { "triggerL", 11 }, { "triggerR" , 12}, { "bumperL", 26 }, { "bumperR",27}
        };
        public bool UseDesktop;
        public bool UseBlackIcon;

        void Awake()
        {
        }
        public string ExchangeIcons(string text)
        {
            // Recomputed on every call, so any inspector value is overwritten.
            UseDesktop = (Application.platform == RuntimePlatform.Switch) == false;
            // Counts tags by splitting: "a<sprite=1>b<sprite=2>" gives three parts, so two tags.
            int replaceCounts = text.Split(new[] { textToReplace }, System.StringSplitOptions.None).Length - 1;
            if (replaceCounts > 0)
            {
                int lastPositionWhereTxt = 0;
                for (int i = 0; i < replaceCounts; i++)
                {
                    // For "Press <sprite=14> go", the tag starts at 6 and start is 6 + 8 - 1 = 13,
                    // the '='; end is 16, replaceSpace is 2 and idString is "14". Each tag needs a
                    // closing '>'.
                    int start = text.IndexOf(textToReplace, lastPositionWhereTxt) + textToReplace.Length - 1;
                    int end = text.IndexOf('>', start);
                    int replaceSpace = end - (start + 1);
                    string idString = text.Substring(start + 1, replaceSpace);
                    string replaced = ReplaceTextId(idString, textToReplace);
                    text = text.Remove(start + 1, replaceSpace).Insert(start + 1, replaced);
                    // Resumes the search after the inserted id, so a shorter or longer replacement
                    // doesn't throw off the next lookup.
                    lastPositionWhereTxt = start + 1 + replaced.Length;
                }
            }
            return text;
        }
        private string ReplaceTextId(string idString, string textToReplace)
        {
            int id = -1;
            if (int.TryParse(idString, out id))
            {
                int replacedId = GetReplacedId(id);
                if (replacedId > -1)
                {
                    if (this.UseBlackIcon)
                    {
                        // Applies to every id that comes back as zero or more, including ids not
                        // found in SwitchIds, since those are returned unchanged.
                        replacedId += 28;
                    }
                    idString = idString.Replace(idString, replacedId.ToString());
                }
            }
            return idString;
        }
        private int GetReplacedId(int id)
        {
            // IndexOf takes the first match, so 22 resolves to stickL. For example, 14 on desktop
            // finds key confirm and returns DesktopIds value 15, or 43 with black icons.
            List<int> ids = SwitchIds.Values.ToList();
            List<string> keys = SwitchIds.Keys.ToList();
            int index = ids.IndexOf(id); //index is also the same for the desktops key 
            if (index == -1) //if not found return
            {
                return id;
            }
            string key = keys[index];
            int switchId = SwitchIds[key];
            if (UseDesktop)
            {
                return DesktopIds[key];
            }
            return switchId;
        }
    }
}
