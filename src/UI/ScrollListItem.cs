/*
 * Provides a base for scroll-list items. Each item keeps its number label, selection highlight and
 * end divider in step with its Index, IsSelected and IsLastItem values. Its size comes from the
 * selection background. A shared pair of label colours sits alongside, along with a label effect
 * that counts a displayed integer up from one value to another over a set duration in Update.
 */
using System;
using UnityEngine;

namespace UI
{
    public static class ScrollListTheme
    {
        /// <summary>
        /// These are static, non-readonly fields. A change to them recolours every item whose
        /// IsSelected is set afterwards.
        /// </summary>
        public static Color DefaultUI = new Color(72/255f, 195/255f, 190/255f);
        public static Color SelectedUI = new Color(255/255f, 255/255f, 255/255f);
    }

    public abstract class ScrollListItem : MonoBehaviour
    {
        public bool isFbItem;

        [SerializeField]
        protected UISprite SelectedBackground;

        [SerializeField]
        protected UISprite EndLineSprite;

        [SerializeField]
        protected UILabel IndexLabel;
        private int _index;
        private bool _isSelected;
        private bool _isLastItem;

        public int Index
        {
            get { return _index; }
            set
            {
                _index = value;
                // The null checks let an item omit the index label or background; the setters
                // still store the value.
                if (IndexLabel != null)
                {
                    IndexLabel.text = _index.ToString();
                }
            }
        }

        public bool IsSelected
        {
            get { return this._isSelected; }
            set
            {
                _isSelected = value;
                if (SelectedBackground != null)
                {
                    SelectedBackground.gameObject.SetActive(_isSelected);
                }
                if (IndexLabel != null)
                {
                    IndexLabel.color = _isSelected ? ScrollListTheme.SelectedUI : ScrollListTheme.DefaultUI;
                }
            }
        }

        public bool IsLastItem
        {
            get { return this._isLastItem; }
            set
            {
                this._isLastItem = value;
                // Unlike the other setters, this one has no null check, so EndLineSprite must be
                // assigned. The divider is hidden only on the last item.
                EndLineSprite.gameObject.SetActive(!_isLastItem);
            }
        }

        public float Width { get; protected set; }

        public float Height { get; protected set; }

        public virtual void Init<T>(T model)
        {
            // An override that skips this base call leaves Width and Height at 0. The model
            // argument is not used here.
            this.Width = SelectedBackground.width;
            this.Height = SelectedBackground.height;
        }
    }

    [RequireComponent(typeof(UILabel))]
    public class UICounterEffect : MonoBehaviour
    {
        [SerializeField]
        private float _counterDuration = 0;

        [SerializeField]
        private string _format = null;

        private UILabel _label;

        private Boolean _isProcess = false;

        private float _toSpeed;
        private float _currentValue;
        private int _to;

        private void Awake()
        {
            this._label = this.GetComponent<UILabel>();
        }

        public void SetValue(Int32 from, Int32 to, Boolean forceSet)
        {
            // Counts up only when rising to a nonzero value. Equal or falling values, a zero target
            // or forceSet write the final number at once.
            if (!forceSet && from < to && to != 0)
            {    
                forceSet = true;
                this._isProcess = true;
                this._to = to;
                this._currentValue = from;
                // Speed is in units per second. For example, counting from 10 to 110 over 2
                // seconds gives 50 per second.
                this._toSpeed = (_to - _currentValue) / _counterDuration;
            }
            else
            {
                this._isProcess = false;
                this._label.text = to.ToString(this._format);
            }
            
        }

        void Update()
        {
            if (!this._isProcess)
                return;

            this._currentValue += Time.deltaTime*this._toSpeed;
            // The clamp keeps the count from overshooting, so the last frame shows exactly _to.
            if (this._currentValue >= this._to)
            {
                this._currentValue = this._to;
                this._isProcess = false;
            }
            // The cast drops the fraction, so 57.8 displays as 57.
            var value = (int)this._currentValue;
            this._label.text = value.ToString(this._format);
        }
    }
}
