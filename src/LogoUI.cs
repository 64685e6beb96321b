/*
 * Splash logo: the images fade in and shake every 0.3 s while the target scene loads in the
 * background with activation held back. Once the load is ready and at least 2 s have passed, the
 * shaking stops and the images merge in threes onto images 0, 3 and 6. The end of the last move
 * activates the scene.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
/// <summary>
/// 动态Logo界面
/// </summary>
public class LogoUI : MonoBehaviour
{
    /// <summary>
    /// 跳转场景
    /// </summary>
    public string TargetSceneName = "game";
    /// <summary>
    /// Latest shake tween per image index, killed in ChangeScene before the merge moves start so
    /// the two tweens do not both drive the position.
    /// </summary>
    private Tweener[] tweenerArr = new Tweener[9];
    private AsyncOperation asyncOperation;
    [SerializeField]
    private Image[] img_ShakeArr;
    private float time;

    void Start()
    {
        for (int i = 0; i < img_ShakeArr.Length; i++)
        {
          
            img_ShakeArr[i].DOFade(1f, 0.4f);

        }
        StartCoroutine(Shake());

        asyncOperation = SceneManager.LoadSceneAsync(TargetSceneName);
        // While activation is held back, a Unity async load stops at 0.9 progress, which is the
        // value Update waits for.
        asyncOperation.allowSceneActivation = false;
    }
    private void Update()
    {
        time += Time.deltaTime;
        if (asyncOperation.progress >= 0.9f&&time>=2f)
        {
            ChangeScene();
            // The merge starts once; its last move lets the scene in.
            enabled = false;
        }
    }
    IEnumerator Shake()
    {
        while (true)
        {
            for (int i = 0; i < img_ShakeArr.Length; i++)
            {
                tweenerArr[i] = img_ShakeArr[i].transform.DOShakePosition(0.3f, 1f, 10, 90, false, true);
            }
            yield return new WaitForSeconds(0.3f);
        }
    }
    void ChangeScene()
    {
        StopAllCoroutines();
        for (int i = 0; i < tweenerArr.Length; i++)
        {
            tweenerArr[i].Kill();
        }
        img_ShakeArr[1].transform.DOMove(img_ShakeArr[0].transform.position, 0.5f);
        img_ShakeArr[2].transform.DOMove(img_ShakeArr[0].transform.position, 0.5f);
        img_ShakeArr[4].transform.DOMove(img_ShakeArr[3].transform.position, 0.5f);
        img_ShakeArr[5].transform.DOMove(img_ShakeArr[3].transform.position, 0.5f);
        img_ShakeArr[7].transform.DOMove(img_ShakeArr[6].transform.position, 0.5f);
        img_ShakeArr[8].transform.DOMove(img_ShakeArr[6].transform.position, 0.5f).onComplete = () =>
        {
            asyncOperation.allowSceneActivation = true;
        };
    }

}
