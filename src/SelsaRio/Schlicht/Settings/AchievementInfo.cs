/*
 * A serializable record of one achievement: its Achievement id, display name, description, icon
 * index and whether it has been achieved, all set through the constructor.
 */
namespace SelsaRio.Schlicht.Settings
{
    [System.Serializable]
    public class AchievementInfo
    {
        public bool Achieved;
        public string Desc;
        public Achievement Id;
        public string Name;
        public int IconIndex;

        public AchievementInfo(Achievement id, string name, string desc, int iconIndex, bool achieved)
        {
            Id = id;
            Name = name;
            Desc = desc;
            Achieved = achieved;
            IconIndex = iconIndex;
        }
    }
}
