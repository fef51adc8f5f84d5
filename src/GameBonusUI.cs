/*
 * Drives the in-game level display: a progress bar with a pointer icon, a bonus icon, and a level
 * label with a "level N" popup. Setting Progress clamps the value and marks an animation as
 * pending. FixedUpdate then starts one AnimateProgressImpl coroutine each fixed step, and each
 * coroutine moves the bar one increment toward its target. FixedUpdate also polls the battle
 * scene's player level. A rise above the cached level triggers the sparkle overflow in the
 * progress coroutine, and also updates the label, sound, background and analytics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameBonusUI : MonoBehaviour
{
    private const float kProgressPointerAnimSpeed = 2.0f;
    private const float kMinimumPointerWidth = 0.01f;

    [SerializeField]
    private TweenAlpha _sparcleAlpha = null;

    [SerializeField]
    private TweenAlpha _sparcleAlpha2 = null;

    [SerializeField]
    private TweenScale _sparcleScale = null;

    [SerializeField]
    private UISprite _progressSprite = null;

    /// <summary>
    /// This is the bar width at full progress, fixed in Start. Every target width and pointer
    /// position is derived from it.
    /// </summary>
    private Int32 _progressSpriteMaxWidth;

    [SerializeField]
    private Transform _progressIconTransform = null;

    [SerializeField]
    private UILabel _levelLabel = null;

    [SerializeField]
    public UILabel _newLevelText = null;

    [SerializeField]
    private UISprite _bonusSprite = null;

    [SerializeField]
    private UISprite _gameBackground = null;

    private Store.BonusSettings.BonusTypes _currentBonus;

    /// <summary>
    /// Set by the Progress setter and cleared when the bar reaches its target. While it is false,
    /// each progress coroutine exits at once.
    /// </summary>
    private bool _isProceededProgress;

    private Single _progress;
    private Int32 _playerLevel;

    public Store.BonusSettings.BonusTypes CurrentBonus
    {
        get { return this._currentBonus; }
        set
        {
            _currentBonus = value;
            // Only these three types have an icon. Any other value, None included, hides the
            // sprite and returns before the SetActive(true) below.
            switch (_currentBonus)
            {
                case Store.BonusSettings.BonusTypes.Freeze:
                    this._bonusSprite.spriteName = "ui_lv_ice";
                    break;
                case Store.BonusSettings.BonusTypes.ScoreMultiplier:
                    this._bonusSprite.spriteName = "ui_lv_x2";
                    break;
                case Store.BonusSettings.BonusTypes.StopTime:
                    this._bonusSprite.spriteName = "ui_lv_clock";
                    break;
                default:
                    this._bonusSprite.gameObject.SetActive(false);
                    return;
            }
            this._bonusSprite.gameObject.SetActive(true);
        }
    }

    public Single Progress
    {    
        get { return this._progress; }
        set
        {
            _isProceededProgress = true;
            // Out-of-range values are clamped, so 1.5 draws a full bar and -1 draws the minimum
            // width.
            this._progress = Mathf.Clamp(value, 0f, 1f);
            this.AnimateProgress();
        }
    }

    // Use this for initialization
    void Start()
    {
        // The bar spans 25.5% of the background, so a width of 400 gives 102. The bar is then
        // placed at x = -51, and the pointer formula in AnimateProgressImpl relies on that offset.
        float xProgressWidth = this._gameBackground.width * 0.255f;

        Vector3 xProgressSpriteLocalPos = this._progressSprite.transform.localPosition;
        this._progressSprite.ResetAnchors();
        this._progressSprite.transform.localPosition = new Vector3(-xProgressWidth/2, xProgressSpriteLocalPos.y, xProgressSpriteLocalPos.z);
        this._progressSprite.width = (Int32)xProgressWidth;
        this._progressSpriteMaxWidth = this._progressSprite.width;
        this.CurrentBonus = Store.BonusSettings.BonusTypes.None;
        this._levelLabel.text = "1";
        // Player.Level is zero-based: FixedUpdate displays Player.Level + 1, so level 0 reads "1".
        this._playerLevel = 0;
        this.Progress = 0f;
    }

    private IEnumerator AnimateProgressImpl()
    {
        if (!_isProceededProgress)
        {
            yield break;
        }

        // delta, and width calculation
        Single xDelta = Time.fixedDeltaTime;
        
        // this math will help to calculate the exact position of the progress bar. 
        Single xMinWidth = this._progressSpriteMaxWidth * kMinimumPointerWidth;
        // Example with a full width of 200: the minimum is 2, and progress 0.5 gives a target of
        // (int)(2 + 99) = 101. Progress 1 gives 200.
        Int32 xSetWidth = (Int32)(xMinWidth + this._progress * 0.99f * this._progressSpriteMaxWidth);
        // The bar grows by half the full width per second of fixed time, so a width of 200 and a
        // 0.02 s step add 2 per call. A target below the current width is met at once, so the bar
        // never shrinks gradually.
        Int32 xNewWidth = this._progressSprite.width + (Int32)(this._progressSpriteMaxWidth * xDelta / 2.0f);

        if (xNewWidth >= xSetWidth)
        {
            xNewWidth = xSetWidth;
            this._isProceededProgress = false;

            // if player has gone into the level higher - animating sparkle effect
            if (Game.AppGame.BattleSceneInstance != null &&
                Game.AppGame.BattleSceneInstance.Player.Level > this._playerLevel)
            {
                // If a sparkle from an earlier level-up is still playing, this call stops without
                // changing the bar.
                if (this._sparcleAlpha2.enabled)
                {
                    yield break;
                }

                // overflow animated pointer
                this._progressSprite.ResetAnchors();
                this._progressSprite.width = this._progressSpriteMaxWidth;
                this._progressIconTransform.localPosition = new Vector3(0.5f * this._progressSpriteMaxWidth,
                    this._progressIconTransform.localPosition.y,
                    this._progressIconTransform.localPosition.z
                );

                // scaled sparkle
                this._sparcleAlpha.enabled = false;
                this._sparcleAlpha2.ResetToBeginning();
                this._sparcleAlpha2.enabled = true;

                this._sparcleScale.ResetToBeginning();
                this._sparcleScale.enabled = true;

                // After the wait, the code below sets the bar to the target computed before the
                // sparkle. The bar jumps from full width back to the new level's progress.
                yield return new WaitForSeconds(this._sparcleScale.duration);
                this._progressIconTransform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
            }           
        }
        this._sparcleAlpha.enabled = true;
        this._progressSprite.ResetAnchors();
        this._progressSprite.width = xNewWidth;

        // The pointer runs from -max/2 at width 0 to +max/2 at full width. For example, width 101
        // of 200 puts it at 1.
        Single xCurrentPointerPos = xNewWidth - 0.5f * this._progressSpriteMaxWidth;
        Vector3 xProgressPointerPos = this._progressIconTransform.localPosition;
        
        this._progressIconTransform.localPosition = new Vector3(xCurrentPointerPos,
            xProgressPointerPos.y,
            xProgressPointerPos.z
            );
    }

    private void AnimateProgress()
    {
        // Each call runs a separate coroutine. Because FixedUpdate calls this every step, the bar
        // advances one increment per fixed step.
        StartCoroutine(AnimateProgressImpl());
    }

    private IEnumerator AnimateLevelLabel()
    {
        // After one second the label's colour and scale pulse stops. Three seconds later the popup
        // fades out.
        yield return new WaitForSeconds(1f );

        ResetLevelLabelAnim();

        yield return new WaitForSeconds(3f);


        var alpha = _newLevelText.GetComponent<TweenAlpha>();
        alpha.from = 1f;
        alpha.to = 0f;
        alpha.ResetToBeginning();
        alpha.enabled = true;
    }

    void OnEnable()
    {
        this.ResetLevelLabelAnim();
        this._newLevelText.gameObject.SetActive(false);
    }

    void ResetLevelLabelAnim()
    {
        var scale = this._levelLabel.GetComponent<TweenScale>();
        var color = this._levelLabel.GetComponent<TweenColor>();

        color.enabled = false;
        scale.enabled = false;
        _levelLabel.color = Color.white;
        this._levelLabel.transform.localScale = new Vector3(1, 1, 1);
    }

    void FixedUpdate()
    {
        this.AnimateProgress();
        if (Game.AppGame.BattleSceneInstance != null &&
            this._playerLevel != Game.AppGame.BattleSceneInstance.Player.Level)
        {
            this._playerLevel = Game.AppGame.BattleSceneInstance.Player.Level;
            AudioController.Play("get_level");
            // Levels 5 and above read "5+" and show no popup; the level-up sound above still
            // plays.
            if (this._playerLevel >= 5)
            {
                this._levelLabel.text = "5+";
            }
            else if (this._playerLevel == 0)
            {
                this._levelLabel.text = "1";
            }
            else
            {
                this._newLevelText.text = String.Format("level {0}", (this._playerLevel + 1));
                this._newLevelText.MarkAsChanged();
             
                var alpha = this._newLevelText.GetComponent<TweenAlpha>();
                var scale = this._newLevelText.GetComponent<TweenScale>();

                alpha.from = 0f;
                alpha.to = 1f;
                alpha.ResetToBeginning();
                alpha.enabled = true;

                scale.ResetToBeginning();
                scale.enabled = true;

                this._newLevelText.gameObject.SetActive( true);

                Dictionary<string,string> Level_Reached = new Dictionary<string, string>();

                this._levelLabel.text = (this._playerLevel + 1).ToString();

                // Every third displayed level changes the background. For example, Player.Level 2
                // is shown as 3 and triggers the change.
                if ((this._playerLevel + 1) % 3 == 0)
                {
                    BGChanger.instance.ChangeBG();
                }
                Level_Reached.Add("level", (this._playerLevel + 1).ToString());
                Analytics.WriteLog("Level_Reached",Level_Reached);
                this._levelLabel.MarkAsChanged(); 
                var scale2 = this._levelLabel.GetComponent<TweenScale>();

                var color = this._levelLabel.GetComponent<TweenColor>();

                color.enabled = true;

                scale2.enabled = true;
                StartCoroutine(AnimateLevelLabel());

            }

        }
    }
}
