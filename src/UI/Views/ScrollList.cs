using System;
using System.Collections.Generic;
using UnityEngine;

namespace UI.Views {
    /// <summary>
    /// A vertical list of rows made from ItemPrefab under ItemsContainer, one a model, placed by
    /// their absolute index. When the list is scrolled to its last row, the next rows are asked
    /// for through GetItems.
    /// </summary>
    public abstract class ScrollList : MonoBehaviour {
        [SerializeField]
        protected ScrollListItem ItemPrefab;

        [SerializeField]
        protected UIScrollView ItemsContainer;

        protected readonly List<ScrollListItem> Items = new List<ScrollListItem>();

        protected float InitialScrollOffset;

        protected int CurrentIndex;

        protected int NextIndex;

        protected bool IsLoading;

        private int _askedIndex = -1;

        private readonly Dictionary<ScrollListItem, int> _rows = new Dictionary<ScrollListItem, int>();

        protected void Start() {
            InitialScrollOffset = ItemsContainer.transform.localPosition.y;
        }

        protected virtual void Update() {
            if (IsLoading || Items.Count == 0) {
                return;
            }
            ScrollListItem last = Items[Items.Count - 1];
            float scrolled = ItemsContainer.transform.localPosition.y - InitialScrollOffset;
            float lastRowTop = last.transform.localPosition.y + scrolled;
            int nextIndex = _rows[last] + 1;
            if (lastRowTop >= -ItemsContainer.panel.baseClipRegion.w && _askedIndex != nextIndex) {
                _askedIndex = nextIndex;
                GetItems(nextIndex);
            }
        }

        /// <summary>
        /// Makes or refreshes the rows start, start + 1, ... for the models, then hands the
        /// container's position and the panel's clip offset to onPositioned, which places the
        /// scroll. With resetPosition, the scroll is first set back to its start.
        /// </summary>
        protected void UpdateItems<T>(List<T> models, int start, Action<float, Vector2> onPositioned, bool resetPosition) {
            for (int i = 0; i < models.Count; i++) {
                int index = start + i;
                ScrollListItem item = Items.Find(it => _rows[it] == index);
                if (item == null) {
                    item = NGUITools.AddChild(ItemsContainer.gameObject, ItemPrefab.gameObject).GetComponent<ScrollListItem>();
                    Items.Add(item);
                    _rows[item] = index;
                }
                item.Index = index + 1;
                item.Init(models[i]);
                item.transform.localPosition = new Vector3(0f, -index * item.Height, 0f);
            }
            Items.Sort((a, b) => _rows[a].CompareTo(_rows[b]));
            for (int i = 0; i < Items.Count; i++) {
                Items[i].IsLastItem = i == Items.Count - 1;
            }

            UIPanel panel = ItemsContainer.panel;
            Transform t = ItemsContainer.transform;
            if (resetPosition) {
                panel.clipOffset = new Vector2(panel.clipOffset.x, 0f);
                t.localPosition = new Vector3(t.localPosition.x, InitialScrollOffset, t.localPosition.z);
            }
            onPositioned(t.localPosition.y, panel.clipOffset);
        }

        protected void RemoveItem(int index) {
            ScrollListItem item = Items[index];
            Items.RemoveAt(index);
            _rows.Remove(item);
            Destroy(item.gameObject);
            _askedIndex = -1;
        }

        protected abstract void GetItems(int start, int count = 8, int myPos = -1);

        protected abstract void ResetItems(bool showMe = false);

        public abstract void OnCloseFormClick();
    }
}
