/*
 * Drives the in-game HUD: it wires the pause and joystick-switch buttons, keeps the score and
 * tweens the background, snake and score panel colors as the score rises. Awake looks up children
 * by fixed path and reads SnakeManager.instance, so that singleton must already be set when this
 * object wakes. The joystick layout choice is saved in PlayerPrefs, so it survives restarts.
 * Pausing only flips SnakeManager.instance.pause and swaps the button icon.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
public class UI : MonoBehaviour {
    /// <summary>
    /// These thresholds rise in order, and BgColor moves to the next color band only when the score
    /// lies strictly between two neighbouring values.
    /// </summary>
    public const int spdScore_0 = 5000;
    public const int spdScore_1 = 10000;
    public const int spdScore_2 = 20000;
    public const int spdScore_3 = 30000;
    public const int spdScore_4 = 40000;
    public const int spdScore_5 = 50000;
    public const int spdScore_6 = 65000;
    public const int spdScore_7 = 150000;
    private const int beanScore = 200; // 吃到一个豆子得200分
    /// <summary>
    /// This is a per-row reward, and LinePopGetScore multiplies it by the row count, so clearing 3
    /// rows adds 1500.
    /// </summary>
    private const int linePopScore = 500;
    private int score;
    private Button pauseBtn;
    private Button switchBtn;
    private Image pauseBtnImage;
    private Text scoreText;
    /// <summary>
    /// Index 0 is shown while the game runs and index 1 while it is paused, as OnPauseClick sets
    /// them.
    /// </summary>
    private Sprite[] btnSprites = new Sprite[2];

    private Transform dirBtn;
    private Transform dirBtnCross;

    private SpriteRenderer bgSprite;
    private SpriteRenderer forwardSprite;
    private Image scoreSprite;

    /// <summary>
    /// Every assignment refreshes the label and calls BgColor, so score changes should go through
    /// this property and not the field.
    /// </summary>
    public int Score {
        get {
            return score;
        }
        set {
            score = value;
            scoreText.text = value.ToString();
            BgColor();
        }
    }

    /// <summary>
    /// Holds the color band already applied. Each BgColor branch needs its own index and raises it
    /// by one, so bands are entered in order, each at most once, and at most one per call.
    /// </summary>
    private sbyte colorIndex = 0;

    /// <summary>
    /// PlayerPrefs.GetInt returns 0 for an unset key, so a first run shows dirBtn. The value 1
    /// shows the cross pad and turns the switch button 90 degrees.
    /// </summary>
    private int JoystickType {
        get {
            return PlayerPrefs.GetInt("joystic");
        }
        set {
            PlayerPrefs.SetInt("joystic", value);
        }
    }

    void Awake() {
        pauseBtn = transform.Find("pauseBtn").GetComponent<Button>();
        pauseBtn.onClick.AddListener(OnPauseClick);
        scoreText = transform.Find("score/Text").GetComponent<Text>();
        pauseBtnImage = pauseBtn.GetComponent<Image>();
        switchBtn = transform.Find("switchBtn").GetComponent<Button>();

        btnSprites[0] = Resources.Load("Texture/暂停按钮", typeof(Sprite)) as Sprite;
        btnSprites[1] = Resources.Load("Texture/开始按钮", typeof(Sprite)) as Sprite;

        dirBtn = transform.Find("dirBtn");
        dirBtnCross = transform.Find("dirBtnCross");
        forwardSprite = SnakeManager.instance.GetComponent<SpriteRenderer>();
        // The background renderer is taken from the snake object's parent, so that hierarchy must
        // have a SpriteRenderer there.
        bgSprite = forwardSprite.transform.parent.GetComponent<SpriteRenderer>();

        scoreSprite = transform.Find("score").GetComponent<Image>();

        switchBtn.onClick.AddListener(OnSwitchClick);
    }

    void Start() {
        // This restores the saved layout, and any stored value other than 1 falls back to the
        // dirBtn layout.
        if (JoystickType == 1) {
            switchBtn.transform.localEulerAngles = new Vector3(0, 0, 90);
            dirBtnCross.gameObject.SetActive(true);
            dirBtn.gameObject.SetActive(false);
        }
        else {
            switchBtn.transform.localEulerAngles = Vector3.zero;
            dirBtnCross.gameObject.SetActive(false);
            dirBtn.gameObject.SetActive(true);
        }
    }

    void OnPauseClick() {
        if (!SnakeManager.instance.pause) {
            SnakeManager.instance.pause = true;
            pauseBtnImage.sprite = btnSprites[1];
        }
        else {
            SnakeManager.instance.pause = false;
            pauseBtnImage.sprite = btnSprites[0];
        }
    }

    void OnSwitchClick() {
        // The new choice is written to PlayerPrefs at once, and any value other than 0 switches
        // back to 0.
        if (JoystickType == 0) {
            JoystickType = 1;
            switchBtn.transform.localEulerAngles = new Vector3(0, 0, 90);
            dirBtnCross.gameObject.SetActive(true);
            dirBtn.gameObject.SetActive(false);
        }
        else {
            JoystickType = 0;
            switchBtn.transform.localEulerAngles = Vector3.zero;
            dirBtnCross.gameObject.SetActive(false);
            dirBtn.gameObject.SetActive(true);
        }
    }

    public void EatBeansGetScore() {
        Score += beanScore;
    }

    public void LinePopGetScore(int row) {
        Score += (linePopScore * row);
    }

    /// <summary>
    /// Each band starts a 3-second DOTween color fade on all three graphics. For example, the first
    /// bean sets the score to 200 while colorIndex is 0, so band 1 starts. A score of exactly 5000
    /// matches no branch, so the next bean, at 5200, starts band 2.
    /// </summary>
    void BgColor() {
        float time = 3f;
        if(Score < spdScore_0 && colorIndex == 0) {
            bgSprite.DOColor(new Color(0.086f, 0.015f, 0.141f), time);
            forwardSprite.DOColor(new Color(0.125f, 0f, 0.235f), time);
            scoreSprite.DOColor(new Color(0.125f, 0f, 0.235f), time);
            colorIndex = 1;
        }
        else if(Score > spdScore_0 && Score < spdScore_1 && colorIndex == 1) {
            bgSprite.DOColor(new Color(0.141f, 0.015f, 0.062f), time);
            forwardSprite.DOColor(new Color(0.227f, 0.007f, 0.039f), time);
            scoreSprite.DOColor(new Color(0.227f, 0.007f, 0.039f), time);
            colorIndex = 2;
        }
        else if (Score > spdScore_1 && Score < spdScore_2 && colorIndex == 2) {
            bgSprite.DOColor(new Color(0.141f, 0.047f, 0.015f), time);
            forwardSprite.DOColor(new Color(0.227f, 0.031f, 0f), time);
            scoreSprite.DOColor(new Color(0.227f, 0.031f, 0f), time);
            colorIndex = 3;
        }
        else if (Score > spdScore_2 && Score < spdScore_3 && colorIndex == 3) {
            bgSprite.DOColor(new Color(0.141f, 0.102f, 0.015f), time);
            forwardSprite.DOColor(new Color(0.227f, 0.11f, 0f), time);
            scoreSprite.DOColor(new Color(0.227f, 0.11f, 0f), time);
            colorIndex = 4;
        }
        else if (Score > spdScore_3 && Score < spdScore_4 && colorIndex == 4) {
            bgSprite.DOColor(new Color(0.055f, 0.141f, 0.015f), time);
            forwardSprite.DOColor(new Color(0.117f, 0.227f, 0f), time);
            scoreSprite.DOColor(new Color(0.117f, 0.227f, 0f), time);
            colorIndex = 5;
        }
        else if (Score > spdScore_4 && Score < spdScore_5 && colorIndex == 5) {
            bgSprite.DOColor(new Color(0.015f, 0.141f, 0.062f), time);
            forwardSprite.DOColor(new Color(0f, 0.227f, 0.102f), time);
            scoreSprite.DOColor(new Color(0f, 0.227f, 0.102f), time);
            colorIndex = 6;
        }
        else if (Score > spdScore_5 && Score < spdScore_6 && colorIndex == 6) {
            bgSprite.DOColor(new Color(0.015f, 0.141f, 0.117f), time);
            forwardSprite.DOColor(new Color(0f, 0.227f, 0.211f), time);
            scoreSprite.DOColor(new Color(0f, 0.227f, 0.211f), time);
            colorIndex = 7;
        }
        else if (Score > spdScore_6 && Score < spdScore_7 && colorIndex == 7) {
            bgSprite.DOColor(new Color(0.015f, 0.078f, 0.141f), time);
            forwardSprite.DOColor(new Color(0f, 0.133f, 0.227f), time);
            scoreSprite.DOColor(new Color(0f, 0.133f, 0.227f), time);
            colorIndex = 8;
        }
    }
}
