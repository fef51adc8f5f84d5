using Store;
using UnityEngine;

namespace UI.Views {
    /// <summary>
    /// One row of the achievements list: the achievement's text and whether it is completed.
    /// </summary>
    public class AchievmentsItem : MonoBehaviour {
        [SerializeField]
        private UILabel _label;

        [SerializeField]
        private UISprite _icon;

        public static string AchievmentTypeToString(Achievments.AchievmentTypes type) {
            return Language.Get("achievment_" + type);
        }

        public void Init(Achievments.AchievmentTypes type, bool completed) {
            _label.text = AchievmentTypeToString(type);
            _icon.spriteName = completed ? "achiev_done" : "achiev_locked";
        }
    }
}
