using System;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// This component plays a sound when the widget's state changes.
    /// </summary>
    public class UIPlaySound : MonoBehaviour
    {
        public enum Trigger
        {
            OnClick,		// Play when the mouse (or touch) hovers over the widget and a click happens
            OnPressOn,		// Play when the mouse (or touch) presses on the widget
            OnPressOff,		// Play when the mouse (or touch) releases from a press
            OnHoverOn,		// Play when mouse hovers over the widget
            OnHoverOff,		// Play when mouse hovers away from the widget
            OnToggleOn,		// Play when the UIToggle is active
            OnToggleOff,	// Play when the UIToggle is deactivated
            OnShow,			// Play when onShow is fired by TweenVisibility/onVisibleChanged
            OnHide,			// Play when onHide is fired by TweenVisibility/onVisibleChanged
            OnChange,		// Play when the UIInput changes its label's text
            OnPressItemOn,	// Play when I click on an item (level, planet, ship)
            OnGameObjectEnable, // Play when this gameObject enable
            OnGameObjectDisable, // Play when this gameObject disable
        };

        [SoundEventInfoCustomType(typeof(Trigger))]
        [SerializeField]
        private SoundEventInfo[] sounds;


        private void Awake()
        {

        }

        private void OnEnable()
        {
            this.Play(Trigger.OnGameObjectEnable);
        }

        private void OnDisable()
        {
            this.Play(Trigger.OnGameObjectDisable);
        }

        void OnVisibleChanged(bool visible)
        {
            if (visible) this.Play(Trigger.OnShow);
            else this.Play(Trigger.OnHide);
        }

        void OnHover(bool isOver)
        {
            if (enabled)
            {
                if (isOver) this.Play(Trigger.OnHoverOn);
                else this.Play(Trigger.OnHoverOff);
            }
        }

        void OnPress(bool isPressed)
        {
            if (enabled)
            {
                if (isPressed) this.Play(Trigger.OnPressOn);
                else this.Play(Trigger.OnPressOff);
            }
        }

        void OnClick()
        {
            if (enabled)
            {
                this.Play(Trigger.OnClick);


                UIToggle toggle = GetComponent<UIToggle>();
                if (toggle != null)
                {
                    if (toggle.value) this.Play(Trigger.OnToggleOn);
                    else this.Play(Trigger.OnToggleOff);
                }
            }
        }

        void OnSelect(bool isSelected)
        {
            // A deselect always counts as hover-off. A select counts as hover-on only with
            // controller input, so touch and mouse do not play it twice.
            if (enabled && (!isSelected || UICamera.currentScheme == UICamera.ControlScheme.Controller))
            {
                OnHover(isSelected);
            }
        }

        void OnChange()
        {
            this.Play(Trigger.OnChange);
        }

        void OnPressItem(Boolean isPressed)
        {
            if (enabled && isPressed)
            {
                this.Play(Trigger.OnPressItemOn);
            }
        }

        /// <summary>
        /// Triggers match by enum name against each event's string. Every entry with that name
        /// plays, so duplicates play together and renaming an enum member stops its sounds.
        /// </summary>
        private void Play(Trigger trigger)
        {
            for (int i = 0; i < this.sounds.Length; ++i)
            {
                if (trigger.ToString() == this.sounds[i].eventName)
                {
                    AudioController.Play(this.sounds[i].sound);
                }
            }
        }
    }
    public class UIScorePanel : MonoBehaviour
    {
        public UILabel[] labels;
        public float fontScale = 1.1f;

        /// <summary>
        /// 42 is used only when no labels are assigned. Otherwise Awake takes the first label's
        /// size.
        /// </summary>
        int originalFontSize = 42;

        void Awake()
        {
            if (labels.Length > 0)
            {
                originalFontSize = labels[0].fontSize;
            }
        }

        /// <summary>
        /// Labels are ordered from the lowest digit up. Extra labels are padded with "0", and
        /// digits beyond the label count are dropped: 123 on 5 labels gives 3,2,1,0,0.
        /// </summary>
        public void SetValue(int value)
        {
            var s = value.ToString();
            var a = s.ToCharArray();
            Array.Reverse(a);
            for (int i = 0; i < labels.Length; ++i)
            {
                labels[i].text = i < a.Length ? a[i].ToString() : "0";

                // The most significant digit is enlarged by fontScale, except for the value 0.
                if (value != 0 && i == a.Length - 1)
                {
                    labels[i].fontSize = (int)(originalFontSize*fontScale);
                }
                else
                {
                    labels[i].fontSize = originalFontSize;
                }
            }
        }
    }
}
