/*
 * Holds the selected content and chapter numbers as statics shared across scripts. On start it
 * hides "k000" and shows the background for content 1 or 2.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContentScene : MonoBehaviour
{
    public static int ContentNumber { get; set; }
    public static int ChapterNumber { get; set; }

    public static SceneInfo Scene = new SceneInfo { Name = "ContentScene", ScreenMode = ScreenMode.Landscape };
    GameObject bg1, bg2;

    void Start()
    {
        LazyLoadUIUtil.SetVisible(Util.FindDescendants(gameObject, "k000"), false);
        bg1 = Util.FindDescendants(gameObject, "bg1");
        bg2 = Util.FindDescendants(gameObject, "bg2");
        // Any ContentNumber other than 1 or 2 leaves both backgrounds hidden.
        bg1.SetActive(ContentNumber == 1);
        bg2.SetActive(ContentNumber == 2);
    }
}
