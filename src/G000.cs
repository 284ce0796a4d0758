/*
 * A two-page horizontal carousel of images and matching text images, moved by arrow buttons or a
 * one-finger drag, with dots, popup text and arrow visibility following the page. The static
 * CurrentTextNo keeps the chosen page across scene loads. Start lays out page 2 if it was chosen,
 * and the select button hands the page number to ContentScene before loading it. Button clicks and
 * drag releases only set isLeftBtnPressed or isRightBtnPressed. Update then slides everything each
 * frame until the target image reaches x = 0 and clears the flag.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class G000 : MonoBehaviour
{
    float width;
    float height;

    public Image G001img;
    public Image G002img;

    public Image G001txt;
    public Image G002txt;

    public Button leftBtn;
    public Button rightBtn;
    public Button selectBtn;

    public Image dot1_on;
    public Image dot2_on;
    public Image dot1_off;
    public Image dot2_off;

    public Image popup_text1;
    public Image popup_text2;

    /// <summary>
    /// Every place that sets one of these flags clears the other, so at most one is true and Update
    /// slides toward a single page.
    /// </summary>
    bool isLeftBtnPressed = false;
    bool isRightBtnPressed = false;

    /// <summary>
    /// The x offset between the two pages, read from G002img's position at Start.
    /// </summary>
    float MaxDistance;
    /// <summary>
    /// The last drag's horizontal delta; it is reset when a touch begins and judged when the touch
    /// ends.
    /// </summary>
    float touchMoveSpeed;

    /// <summary>
    /// Holds 1 or 2; it is static so the chosen page survives scene loads, and showPopupText keeps
    /// it up to date.
    /// </summary>
    public static int CurrentTextNo = 1;

    void Start(){
        leftBtn.onClick.AddListener(() =>{
            isLeftBtnPressed = true;
            isRightBtnPressed = false;
        });

        rightBtn.onClick.AddListener(() =>
        {
            isLeftBtnPressed = false;
            isRightBtnPressed = true;
        });

        // Passes the current page number to the content scene before loading it.
        selectBtn.onClick.AddListener(() =>
        {
            ContentScene.ContentNumber = CurrentTextNo;
            StartCoroutine(SceneUtil.Load(ContentScene.Scene));
        });

        // This assumes the scene starts in the page 1 layout. For example, if G002img starts at x
        // = 800, page 2 puts G001 at -800 and G002 at 0.
        MaxDistance = G002img.transform.position.x;

        if(CurrentTextNo == 2){
            G001img.transform.position = new Vector2(-MaxDistance, G001img.transform.position.y);
            G002img.transform.position = new Vector2(0, G002img.transform.position.y);

            G001txt.transform.position = new Vector2(-MaxDistance, G001txt.transform.position.y);
            G002txt.transform.position = new Vector2(0, G002txt.transform.position.y);
        }

        showPopupText(CurrentTextNo);
        showDot(CurrentTextNo);
        // On page 1 only the right arrow shows; on page 2 only the left arrow shows.
        setArrow(CurrentTextNo == 1 ? ArrowStatus.Right : ArrowStatus.Left);
    }

    void Awake(){
        width = Screen.width;
        height = Screen.height;
    }

    void Update(){
        // A drag counts only with exactly one touch and while the selected UI object has one of
        // the two image names.
        if (Input.touchCount == 1)
        {
            Touch touch = Input.GetTouch(0);

            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null){
                if (EventSystem.current.currentSelectedGameObject.name.Equals(G001img.name)
                || EventSystem.current.currentSelectedGameObject.name.Equals(G002img.name))
                {
                    // Touch Begin
                    if (touch.phase == TouchPhase.Began)
                    {
                        touchMoveSpeed = 0;
                        isLeftBtnPressed = false;
                        isRightBtnPressed = false;
                    }

                    // Touch Move
                    else if (touch.phase == TouchPhase.Moved)
                    {
                        touchMoveSpeed = touch.deltaPosition.x;
                        // Between the pages, dragging moves freely. At an end, only movement
                        // toward the other page is allowed: with G001 at 0, a delta of -10 moves
                        // the items and a delta of +10 is ignored.
                        if (G001img.transform.position.x < 0 && G002img.transform.position.x > 0){
                            // The speed is a quarter of the delta, so the step is |delta| / 4 ×
                            // deltaTime. For example, a delta of 20 at 0.02 s per frame moves 0.1.
                            moveTowards(touch.deltaPosition.x, Mathf.Abs(touchMoveSpeed) / 4);
                            setArrow(ArrowStatus.All);
                        }
                        else if (G001img.transform.position.x >= 0 && touch.deltaPosition.x < 0 || G002img.transform.position.x <= 0 && touch.deltaPosition.x > 0)
                        {
                            moveTowards(touch.deltaPosition.x, Mathf.Abs(touchMoveSpeed) / 4);
                        }
                    }

                    // Touch End
                    else if (touch.phase == TouchPhase.Ended)
                    {
                        // A last delta beyond ±5 counts as a flick: a leftward flick goes to page
                        // 2 and a rightward flick to page 1. Otherwise the nearer page wins. With
                        // MaxDistance 800, G002 at 300 goes to page 2 and at 500 goes to page 1;
                        // exactly 400 goes to page 2.
                        if (touchMoveSpeed < -5)
                        {
                            isLeftBtnPressed = false;
                            isRightBtnPressed = true;
                        }
                        else if (touchMoveSpeed > 5)
                        {
                            isLeftBtnPressed = true;
                            isRightBtnPressed = false;
                        }                        
                        else if (G002img.transform.position.x <= MaxDistance / 2)
                        {
                            isLeftBtnPressed = false;
                            isRightBtnPressed = true;
                        }
                        else if (G002img.transform.position.x >= MaxDistance / 2){
                            isLeftBtnPressed = true;
                            isRightBtnPressed = false;
                        }

                        // Clearing the selection ends the drag check until a new selection is
                        // made.
                        EventSystem.current.SetSelectedGameObject(null);
                    }
                }
            }
        }

        if (isLeftBtnPressed){
            // Asks to move by -G001.x, which brings G001 to 0 at up to 20 units per second.
            moveTowards(-G001img.transform.position.x, 20f);
            setArrow(ArrowStatus.All);
            showPopupText(1);

            // The exact comparison works because Vector2.MoveTowards returns the target itself
            // once it is within one step.
            if (G001img.transform.position.x == 0)
            {
                isLeftBtnPressed = false;
                showDot(1);
                setArrow(ArrowStatus.Right);
            }
        }

        if (isRightBtnPressed){
            moveTowards(-G002img.transform.position.x, 20f);
            setArrow(ArrowStatus.All);
            showPopupText(2);

            if (G002img.transform.position.x == 0)
            {
                isRightBtnPressed = false;
                showDot(2);
                setArrow(ArrowStatus.Left);
            }
        }
    }

    /// <summary>
    /// Numbers other than 1 and 2 leave the dots unchanged.
    /// </summary>
    private void showDot(int dotNo){
        switch(dotNo){
            case 1:
                dot1_on.enabled = true;
                dot1_off.enabled = false;
                dot2_on.enabled = false;
                dot2_off.enabled = true;
                break;
            case 2:
                dot1_on.enabled = false;
                dot1_off.enabled = true;
                dot2_on.enabled = true;
                dot2_off.enabled = false;
                break;
        }
    }

    private void showPopupText(int textNo){
        // Set as soon as a slide starts, so pressing select during a slide opens the page being
        // moved to.
        CurrentTextNo = textNo;

        switch (textNo)
        {
            case 1:
                popup_text1.enabled = true;
                popup_text2.enabled = false;
                break;
            case 2:
                popup_text1.enabled = false;
                popup_text2.enabled = true;
                break;
        }
    }

    private enum ArrowStatus {
        Left,
        Right,
        All
    }
    private void setArrow(ArrowStatus arrow)
    {
        switch (arrow)
        {
            case ArrowStatus.Left:
                leftBtn.gameObject.SetActive(true);
                rightBtn.gameObject.SetActive(false);
                break;
            case ArrowStatus.Right:
                leftBtn.gameObject.SetActive(false);
                rightBtn.gameObject.SetActive(true);
                break;
            case ArrowStatus.All:
                leftBtn.gameObject.SetActive(true);
                rightBtn.gameObject.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Shifts all four items by pos × speed through Translate in their own local space.
    /// </summary>
    private void move(float pos, float speed = 1f)
    {
        G001img.transform.Translate(pos * speed, 0, 0);
        G002img.transform.Translate(pos * speed, 0, 0);
        G001txt.transform.Translate(pos * speed, 0, 0);
        G002txt.transform.Translate(pos * speed, 0, 0);
    }

    /// <summary>
    /// Each item moves toward its own x plus xdistance by at most speed × deltaTime while keeping
    /// its y, so all four items keep their spacing.
    /// </summary>
    private void moveTowards(float xdistance, float speed = 20f){
        float step = speed * Time.deltaTime;

        G001img.transform.position = Vector2.MoveTowards(G001img.transform.position, new Vector2(G001img.transform.position.x + xdistance, G001img.transform.position.y), step);
        G002img.transform.position = Vector2.MoveTowards(G002img.transform.position, new Vector2(G002img.transform.position.x + xdistance, G002img.transform.position.y), step);

        G001txt.transform.position = Vector2.MoveTowards(G001txt.transform.position, new Vector2(G001txt.transform.position.x + xdistance, G001txt.transform.position.y), step);
        G002txt.transform.position = Vector2.MoveTowards(G002txt.transform.position, new Vector2(G002txt.transform.position.x + xdistance, G002txt.transform.position.y), step);
    }
}
