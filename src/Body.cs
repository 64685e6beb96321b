/*
 * One segment of the snake, stored in SnakeManager.instance.bodyList at position BodyIndex, with
 * segment 0 as the head. Setting IndexInGrids or MoveTargetPos on the head ripples down that list:
 * each segment passes its previous value to the next segment before it takes the new one, so the
 * body trails the head. While blockMove is true that ripple is cut, and each segment changes
 * alone. Only the head keeps its face, which runs looping eye and mouth animations. Ecdysis sweeps
 * from a segment to the tail, swapping the skin for the block sprite.
 */
using System.Collections;
using UnityEngine;
public class Body : MonoBehaviour
{
    sbyte bodyIndex;
    int indexInGrids;
    /// <summary>
    /// 移动之前的网格坐标
    /// </summary>
    public int moveBeforeIndexInGrids;
    Transform skin;
    Transform face;
    SpriteRenderer mouthSprite;
    SpriteRenderer eyeSprite;
    Sprite[] eyeSprites;
    Sprite[] mouthSprites;
    /// <summary>
    /// 移动的目标位置
    /// </summary>
    Vector3 moveTargetPos;
    /// <summary>
    /// 蛇身的索引     0: 蛇头
    /// </summary>
    public sbyte BodyIndex
    {
        set
        {
            bodyIndex = value;
            // Any segment other than the head loses its face object; Awake must already have run
            // so that face is found.
            if (value != 0)
            {
                Destroy(face.gameObject);
            }
            else
            {
                // The null check makes the random face pick and its two animation coroutines
                // happen once, even if the head index is set again.
                if (eyeSprites == null)
                {
                    eyeSprites = new Sprite[3];
                    mouthSprites = new Sprite[2];
                    // Integer Random.Range excludes its maximum, so if SelectSnakeType() returns 4
                    // the face set is 0, 1 or 2.
                    int index = UnityEngine.Random.Range(0, SnakeManager.instance.SelectSnakeType() - 1);
                    for (sbyte i = 0; i < eyeSprites.Length; i++)
                    {
                        // The sprite lists are flat, three eyes per set: set 2 reads eyeSprites 6,
                        // 7 and 8, and mouths, two per set, read 4 and 5.
                        eyeSprites[i] = SnakeManager.instance.eyeSprites[index * eyeSprites.Length + i];
                    }
                    for (sbyte i = 0; i < mouthSprites.Length; i++)
                    {
                        mouthSprites[i] = SnakeManager.instance.mouthSprites[index * mouthSprites.Length + i];
                    }
                    eyeSprite.sprite = eyeSprites[0];
                    mouthSprite.sprite = mouthSprites[0];
                    StartCoroutine(FaceAnim(0.15f, eyeSprite, eyeSprites, 0));
                    StartCoroutine(FaceAnim(0.4f, mouthSprite, mouthSprites, 0));
                }
            }
        }
        get
        {
            return bodyIndex;
        }
    }
    /// <summary>
    /// 体块位置
    /// </summary>
    public int IndexInGrids
    {
        set
        {
            if (!SnakeManager.instance.blockMove)
            {
                moveBeforeIndexInGrids = indexInGrids;
                if (BodyIndex < SnakeManager.instance.bodyList.Count - 1)
                {
                    // The next segment takes this one's old cell before it is overwritten; that
                    // call recurses to the tail, so setting the head shifts the whole body one
                    // step.
                    SnakeManager.instance.bodyList[BodyIndex + 1].IndexInGrids = indexInGrids;
                }
                indexInGrids = value;
            }
            else
            {
                // With blockMove set, only this segment changes and nothing is passed on.
                moveBeforeIndexInGrids = indexInGrids;
                indexInGrids = value;
            }
        }
        get
        {
            return indexInGrids;
        }
    }
    /// <summary>
    /// 移动的目标位置
    /// </summary>
    public Vector3 MoveTargetPos
    {
        set
        {
            if (!SnakeManager.instance.blockMove)
            {
                transform.localPosition = value;
                if (BodyIndex < SnakeManager.instance.bodyList.Count - 1)
                {
                    // Passes the old target on, as IndexInGrids does; because Awake seeds
                    // moveTargetPos with bornPos, a segment's first move hands the next segment
                    // bornPos.
                    SnakeManager.instance.bodyList[BodyIndex + 1].MoveTargetPos = moveTargetPos;
                }
                moveTargetPos = value;
            }
            else
            {
                transform.localPosition = value;
                moveTargetPos = value;
            }
        }
        get
        {
            return moveTargetPos;
        }
    }
    void Awake()
    {
        moveTargetPos = SnakeManager.instance.bornPos;
        skin = transform.Find("skin");
        face = skin.Find("face");
        mouthSprite = face.Find("mouth").GetComponent<SpriteRenderer>();
        eyeSprite = face.Find("eye").GetComponent<SpriteRenderer>();
    }
    /// <summary>
    /// 皮肤图片
    /// </summary>
    public Sprite SkinSprite
    {
        set
        {
            transform.Find("skin").GetComponent<SpriteRenderer>().sprite = value;
        }
    }
    /// <summary>
    /// 方块图片
    /// </summary>
    public Sprite BlockSprite
    {
        set
        {
            GetComponent<SpriteRenderer>().sprite = value;
        }
    }
    /// <summary>
    /// 移动方向
    /// </summary>
    public void FaceDir(SnakeManager.Dir dir)
    {
        // Right is 0°, and the other directions rotate the face about Z from there; any other Dir
        // value leaves it unchanged.
        switch (dir)
        {
            case SnakeManager.Dir.Up:
                face.localEulerAngles = new Vector3(0f, 0f, 90f);
                break;
            case SnakeManager.Dir.Down:
                face.localEulerAngles = new Vector3(0f, 0f, -90f);
                break;
            case SnakeManager.Dir.Left:
                face.localEulerAngles = new Vector3(0f, 0f, 180f);
                break;
            case SnakeManager.Dir.Right:
                face.localEulerAngles = Vector3.zero;
                break;
        }
    }
    /// <summary>
    /// 图片动画
    /// </summary>
    IEnumerator FaceAnim(float time, SpriteRenderer spriteRenderer, Sprite[] faceSprite, sbyte index)
    {
        yield return new WaitForSeconds(time);
        // Cycles the frames: with three eye frames the order is 0, 1, 2, 0.
        if (index == faceSprite.Length - 1)
        {
            index = 0;
        }
        else
        {
            index++;
        }
        // Ends the chain once the renderer has been destroyed, which Unity's == reports as null.
        if (spriteRenderer == null) yield break;
        spriteRenderer.sprite = faceSprite[index];
        // Each time the eyes return to frame 0 they hold it for a random 2 to 4 seconds, so the
        // frame sequence plays only between pauses.
        if (spriteRenderer == eyeSprite && index == 0)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 4f));
        }
        // Starts a fresh coroutine for the next frame in place of a loop.
        StartCoroutine(FaceAnim(time, spriteRenderer, faceSprite, index));
    }
    /// <summary>
    /// 蜕皮
    /// </summary>
    public IEnumerator Ecdysis()
    {
        // Each segment waits an equal share of one move: a move time of 0.6 over three segments
        // gives 0.2 s each, so the sweep spans one move.
        yield return new WaitForSeconds(SnakeManager.instance.GetCurMoveTime() / SnakeManager.instance.bodyList.Count);
        Destroy(skin.gameObject);
        GetComponent<SpriteRenderer>().enabled = true;
        if (BodyIndex < SnakeManager.instance.bodyList.Count - 1)
        {
            // Started from this component, so the sweep advances one segment toward the tail per
            // step.
            StartCoroutine(SnakeManager.instance.bodyList[BodyIndex + 1].Ecdysis());
        }
        else
        {
            SnakeManager.instance.DestroyOverlaps(); //删除重叠的方块    三合一消除
            // Set by the tail only, after overlaps are cleared; it cuts the follow chain above and
            // lets DirPress route presses to BlockMove.
            SnakeManager.instance.blockMove = true;
        }
    }
}
