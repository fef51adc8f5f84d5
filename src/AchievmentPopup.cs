/*
 * Shows one achievement name at a time in a label that fades in, holds for 500 ms and fades out,
 * and queues any achievements that complete while a message is still visible. Start subscribes to
 * the store's completion event and OnDestroy removes the handler. When a fade ends,
 * AchieveAnimationEnd checks the fade's starting alpha. After a fade-in it starts the hold
 * countdown that FixedUpdate runs; after a fade-out it shows the next queued type or hides the
 * label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UI.Views;
using UnityEngine;

public class AchievmentPopup : MonoBehaviour 
{
    [SerializeField]
    private UILabel _achieveMessage=null;

    [SerializeField]
    private UISprite _achieveIcon=null;

    /// <summary>
    /// Holds types in arrival order; they are shown one at a time after the current message fades
    /// out.
    /// </summary>
    private readonly Queue<Store.Achievments.AchievmentTypes> _achivementsQueue = new Queue<Store.Achievments.AchievmentTypes>();

    private Single _lastTimeHided = -1;
    private void OnAchievmentCompleted( object sender, Store.Achievments.AchievementEventArgs args)
    {
        // Events that arrive while the popup object is inactive are dropped, not queued.
        if (!this.gameObject.activeSelf)
            return;

        if(this._achieveMessage.gameObject.activeSelf)
        {
            this._achivementsQueue.Enqueue(args.Type);  
        }
        else
            this.ShowAchieveMessage(args.Type);
    }

    void OnDestroy()
    {
        Store.Achievments.AchievmentCompleted -= OnAchievmentCompleted;    
    }

    private void ShowAchieveMessage(Store.Achievments.AchievmentTypes type)
    {
        // Cancels any pending countdown so it cannot start fading the new message early.
        _lastTimeHided = -1;

        this._achieveMessage.text = AchievmentsItem.AchievmentTypeToString(type);

        var alpha = this._achieveMessage.GetComponent<TweenAlpha>();
        var position = this._achieveMessage.GetComponent<TweenPosition>();

        alpha.from = 0f;
        alpha.to = 1f;
        alpha.ResetToBeginning();
        alpha.enabled = true;
        position.ResetToBeginning();
        position.enabled = true;

        this._achieveMessage.gameObject.SetActive(true);
    }

    private void HideAchieveMessage()
    {
        // A positive value starts the hide countdown in FixedUpdate (500 ms), and a value of -1
        // means idle.
        _lastTimeHided = 500;
    }

    void FixedUpdate()
    {
        if (_lastTimeHided <= 0)
            return;

        // Subtracts the step length in milliseconds.
        _lastTimeHided -= Time.fixedDeltaTime * 1000f;

        // With a fixedDeltaTime of 0.02, each step takes 20 ms, so the hold lasts 25 steps.
        if (_lastTimeHided > 0)
            return;

        _lastTimeHided = -1;

        var alpha = this._achieveMessage.GetComponent<TweenAlpha>();
        // A starting alpha of 1 tells AchieveAnimationEnd that this fade was a fade-out.
        alpha.from = 1f;
        alpha.to = 0f;
        alpha.ResetToBeginning();
        alpha.enabled = true;
    }

    public void AchieveAnimationEnd()
    {
        var alpha = this._achieveMessage.GetComponent<TweenAlpha>();

        // A starting alpha of 0 means a fade-in has just finished.
        if (alpha.from < 0.5f)
        {
            this.HideAchieveMessage();
        }
        else
        {
            if (this._achivementsQueue.Any())
            {
                this.ShowAchieveMessage(this._achivementsQueue.Dequeue());
            }
            else
            {
                this._achieveMessage.gameObject.SetActive(false);
            }

        }

    }


    void Start ()
	{
        Store.Achievments.AchievmentCompleted += OnAchievmentCompleted;
	}
	

}
