/*
 * Game-over panel: each time it is shown, it saves the UI score as the best in PlayerPrefs if it
 * is higher, shows both scores and scales in. The play button reverses the scale and reloads the
 * game scene.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DeathFace : MonoBehaviour
{
    Text bestScoreText;
    Text scoreText;
    Button playBtn;
    UI ui;
    Tweener tweener;

    void OnEnable()
    {
        // The lookups and the click listener run only on the first enable, so the listener is not
        // added twice.
        if (ui == null)
        {
            bestScoreText = transform.Find("bestScore/Text").GetComponent<Text>();
            scoreText = transform.Find("score/Text").GetComponent<Text>();
            playBtn = transform.Find("playBtn").GetComponent<Button>();
            playBtn.onClick.AddListener(OnPlayClick);
            ui = transform.parent.GetComponent<UI>();
        }
        int bestScore = PlayerPrefs.GetInt("bestScore");
        if (ui.Score > bestScore)
        {
            bestScore = ui.Score;
            PlayerPrefs.SetInt("bestScore", bestScore);
        }
        bestScoreText.text = bestScore.ToString();
        scoreText.text = ui.Score.ToString();
        transform.localScale = Vector3.zero;
        // Auto-kill is off so that the same tween can be played backwards on close.
        tweener = transform.DOScale(1f, 0.3f).SetEase(Ease.OutCubic).SetAutoKill(false);
    }

    void OnPlayClick()
    {
        tweener.PlayBackwards();
        StartCoroutine(Close());
    }

    System.Collections.IEnumerator Close()
    {
        yield return new WaitForSeconds(0.3f);
        gameObject.SetActive(false);
        SceneManager.LoadScene("game");
    }
}
