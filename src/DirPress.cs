/*
 * On-screen direction button that turns touches into moves: a press moves once straight away, and
 * holding it repeats the move, first after 0.2 s and then every 0.1 s, until the pointer lifts or
 * leaves. Each move goes to SnakeMove unless switchBlock is set; in that case it goes to BlockMove
 * only while blockMove is true, and is dropped otherwise.
 */
using UnityEngine;
using UnityEngine.EventSystems;
public class DirPress : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    /// <summary>
    /// True only once a hold has lasted long enough to repeat; it is reset on release or exit.
    /// </summary>
    public bool keepDown;

    private float lastIsDownTime;

    private float delay;

    public DirPointer dirPointer;

    private bool isDown;

    public enum DirPointer
    {
        Up,
        Down,
        Left,
        Right
    }

    private void Start()
    {
        delay = 0.2f;
    }

    private void Update()
    {
        // Example: pressed at t=0, repeats come just after 0.2 s, then 0.3 s and 0.4 s, because
        // lastIsDownTime is reset after each one.
        if (isDown && Time.time - lastIsDownTime > delay)
        {
            keepDown = true;
            if (delay != 0.1f)
            {
                delay = 0.1f;
            }
            if (!SnakeManager.instance.switchBlock)
            {
                SnakeManager.instance.SnakeMove(this);
            }
            else if (SnakeManager.instance.blockMove)
            {
                SnakeManager.instance.BlockMove(this);
            }
            lastIsDownTime = Time.time;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        isDown = true;
        lastIsDownTime = Time.time;
        if (!SnakeManager.instance.switchBlock)
        {
            SnakeManager.instance.SnakeMove(this);
        }
        else if (SnakeManager.instance.blockMove)
        {
            SnakeManager.instance.BlockMove(this);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isDown = false;
        keepDown = false;
        delay = 0.2f;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isDown = false;
        keepDown = false;
        delay = 0.2f;
    }

    /// <summary>
    /// Translates this button's own enum into SnakeManager.Dir for the move calls.
    /// </summary>
    public SnakeManager.Dir GetDir()
    {
        switch (dirPointer)
        {
            case DirPointer.Up:
                return SnakeManager.Dir.Up;
            case DirPointer.Down:
                return SnakeManager.Dir.Down;
            case DirPointer.Left:
                return SnakeManager.Dir.Left;
            case DirPointer.Right:
                return SnakeManager.Dir.Right;
            default:
                return SnakeManager.Dir.Null;
        }
    }
}
