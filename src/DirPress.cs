using UnityEngine;
using UnityEngine.EventSystems;
/// <summary>
/// Direction button: one step on press, then repeats while held.
/// </summary>
public class DirPress : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    public bool keepDown;

    private float lastIsDownTime;

    private float delay;

    public DirPress.DirPointer dirPointer;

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
        this.delay = 0.2f;
    }

    private void Update()
    {
        // First repeat comes 0.2 seconds after press, later ones every 0.1 seconds.
        if (this.isDown && Time.time - this.lastIsDownTime > this.delay)
        {
            this.keepDown = true;
            if (this.delay != 0.1f)
            {
                this.delay = 0.1f;
            }
            // Snake mode moves the snake; in block mode a move waits until blockMove is set.
            if (!SnakeManager.instance.switchBlock)
            {
                SnakeManager.instance.SnakeMove(this);
            }
            else if (SnakeManager.instance.blockMove)
            {
                SnakeManager.instance.BlockMove(this);
            }
            // Reset from now so the interval counts from the last step, not from the press.
            this.lastIsDownTime = Time.time;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        this.isDown = true;
        this.lastIsDownTime = Time.time;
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
        this.isDown = false;
        this.keepDown = false;
        this.delay = 0.2f;
    }

    /// <summary>
    /// Dragging off the button counts as release so repeating stops.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        this.isDown = false;
        this.keepDown = false;
        this.delay = 0.2f;
    }

    public SnakeManager.Dir GetDir()
    {
        switch (this.dirPointer)
        {
            case DirPress.DirPointer.Up:
                return SnakeManager.Dir.Up;
            case DirPress.DirPointer.Down:
                return SnakeManager.Dir.Down;
            case DirPress.DirPointer.Left:
                return SnakeManager.Dir.Left;
            case DirPress.DirPointer.Right:
                return SnakeManager.Dir.Right;
            default:
                return SnakeManager.Dir.Null;
        }
    }
}
