using UnityEngine;

namespace UI.Views {
    /// <summary>
    /// The "more games" corner of the menus; the views controller shows and hides it.
    /// </summary>
    public class MoreGame : MonoBehaviour {
    }
}
