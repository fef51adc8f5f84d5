/*
 * Implements a modal tutorial view that shows the Russian tutorial object when the current
 * language is RU and the English one for any other language. The close button plays a sound and
 * raises the view's hidden notification.
 */
using UnityEngine;


namespace UI.Views
{
    public class TutorialView : View 
    {
        [SerializeField] private GameObject _enTutorial;
        [SerializeField] private GameObject _ruTutorial;

        protected void Awake() {
            // Exactly one of the two tutorial objects ends up active, whatever state the scene
            // left them in.
            if (Language.CurrentLanguage() == LanguageCode.RU) {
                _enTutorial.SetActive(false);
                _ruTutorial.SetActive(true);
            } else {
                _enTutorial.SetActive(true);
                _ruTutorial.SetActive(false);
            }
            Init(Options.Modal);
        } 

        public void OnCloseClick() 
        {
            AudioController.Play("start");
            OnHided();
		}
	}
}
