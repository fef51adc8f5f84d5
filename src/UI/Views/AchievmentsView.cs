using System;
using System.Collections.Generic;
using Store;
using UnityEngine;

namespace UI.Views {
    /// <summary>
    /// Lists every achievement, completed or not. Showing the list marks it as seen in the
    /// profile; closing it goes back through the views controller.
    /// </summary>
    public class AchievmentsView : View {
        [SerializeField]
        private AchievmentsItem _itemPrefab;

        [SerializeField]
        private Transform _itemsContainer;

        [SerializeField]
        private float _itemHeight = 80f;

        private readonly List<AchievmentsItem> _items = new List<AchievmentsItem>();

        protected void Awake() {
            Init(Options.Modal);
            Showed += OnShowed;
        }

        private void OnShowed() {
            UserProfile profile = Core.App.Instance.CurrentUserProfile;
            Array types = Enum.GetValues(typeof(Achievments.AchievmentTypes));
            for (int i = 0; i < types.Length; i++) {
                if (_items.Count <= i) {
                    GameObject item = NGUITools.AddChild(_itemsContainer.gameObject, _itemPrefab.gameObject);
                    item.transform.localPosition = new Vector3(0f, -i * _itemHeight, 0f);
                    _items.Add(item.GetComponent<AchievmentsItem>());
                }
                var type = (Achievments.AchievmentTypes)types.GetValue(i);
                _items[i].Init(type, profile.Achievments.CompleteAchievments.Contains(type));
            }
            profile.IsAchieveShown = true;
        }

        public void OnCloseClick() {
            AudioController.Play("start");
            Core.App.Instance.ViewsController.SendMessage("HideAchievmentList");
        }
    }
}
