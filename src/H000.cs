/*
 * Drives the chapter-selection screen of the current content. Start finds the buttons and wires
 * each one to record a chapter and open the K000 player panel with a combined id. It then calls
 * UpdateRights, which shows or hides buttons depending on whether a key is held for the content's
 * chapter 1. The hasRights flag it sets also gates the chapter 1 button.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Lip;

public class H000 : MonoBehaviour
{
    ContentScene scene;
    Button btn_trial, btn_chapter1, btn_chapter2, btn_chapter3, btn_chapter4;
    GameObject btn_qr;

    UIController k000;

    /// <summary>
    /// Set only by UpdateRights and read in the chapter 1 click handler.
    /// </summary>
    bool hasRights;

    void Start()
    {
        scene = GameObject.Find("Canvas").GetComponent<ContentScene>();
        k000 = Util.FindDescendants(scene.gameObject, "k000").GetComponent<UIController>();
        btn_qr = Util.FindDescendants(gameObject, "btn_qr");
        btn_trial = Util.FindDescendants(gameObject, "btn_trial").GetComponent<Button>();
        btn_chapter1 = Util.FindDescendants(gameObject, "btn_chapter1").GetComponent<Button>();
        btn_chapter3 = Util.FindDescendants(gameObject, "btn_chapter3").GetComponent<Button>();
        btn_chapter4 = Util.FindDescendants(gameObject, "btn_chapter4").GetComponent<Button>();

        // Content 1 uses the "btn_chapter2" object, and every other content uses "btn_chapter2b".
        // The unused variant and its "_disable" sibling are hidden.
        if (ContentScene.ContentNumber == 1) {
            btn_chapter2 = Util.FindDescendants(gameObject, "btn_chapter2").GetComponent<Button>();
            LazyLoadUIUtil.SetVisible(Util.FindDescendants(gameObject, "btn_chapter2b"), false);
            LazyLoadUIUtil.SetVisible(Util.FindDescendants(gameObject, "btn_chapter2b_disable"), false);
        }else{
            btn_chapter2 = Util.FindDescendants(gameObject, "btn_chapter2b").GetComponent<Button>();
            LazyLoadUIUtil.SetVisible(Util.FindDescendants(gameObject, "btn_chapter2"), false);
            LazyLoadUIUtil.SetVisible(Util.FindDescendants(gameObject, "btn_chapter2_disable"), false);
        }
        Util.FindDescendants(gameObject, "btn_back").GetComponent<Button>().onClick.AddListener(() => {
            StartCoroutine(SceneUtil.Load(GlobalMenuScene.Scene));
        });
        btn_trial.onClick.AddListener(() => {
            ContentScene.ChapterNumber = 0;
            // The id packs content and chapter as ContentNumber * 10 + ChapterNumber. For example,
            // content 2 with the trial (chapter 0) gives 20, and content 1 chapter 3 gives 13.
            k000.gameObject.GetComponent<K000>().SetContent(ContentScene.ContentNumber * 10 + ContentScene.ChapterNumber);
            k000.Show();
        });
        btn_chapter1.onClick.AddListener(() => {
            // When logged out, the user goes to the login page. When logged in without rights, the
            // I000 panel is shown. Only when both checks pass does chapter 1 open.
            if (!CredentialDataRepository.IsLoggedIn) {
                StartCoroutine(GlobalMenuScene.Load(GlobalMenuScene.PageType.Login));
            }else if (!hasRights) {
                StartCoroutine(Util.FindDescendants(scene.gameObject, "i000").GetComponent<I000>().Show());
            }else {
                ContentScene.ChapterNumber = 1;
                k000.gameObject.GetComponent<K000>().SetContent(ContentScene.ContentNumber * 10 + ContentScene.ChapterNumber);
                k000.Show();
            }
        });
        btn_chapter2.onClick.AddListener(() => {
            ContentScene.ChapterNumber = 2;
            k000.gameObject.GetComponent<K000>().SetContent(ContentScene.ContentNumber * 10 + ContentScene.ChapterNumber);
            k000.Show();
        });
        btn_chapter3.onClick.AddListener(() => {
            ContentScene.ChapterNumber = 3;
            k000.gameObject.GetComponent<K000>().SetContent(ContentScene.ContentNumber * 10 + ContentScene.ChapterNumber);
            k000.Show();
        });
        btn_chapter4.onClick.AddListener(() => {
            ContentScene.ChapterNumber = 4;
            k000.gameObject.GetComponent<K000>().SetContent(ContentScene.ContentNumber * 10 + ContentScene.ChapterNumber);
            k000.Show();
        });

        // Must run after every button field above is assigned, because UpdateRights toggles them
        // all.
        UpdateRights();
    }

    /// <summary>
    /// Rights are decided for the whole content by the key of its chapter 1 id (for example, 21 for
    /// content 2). Without that key, the QR button is shown and only the trial and chapter 1 stay
    /// active. The method is public, so it can be called again to refresh the buttons.
    /// </summary>
    public void UpdateRights()
    {
        var contentId = ContentInfoRepository.GetContentID(ContentScene.ContentNumber * 10 + 1);
        hasRights = ContentKeysDataRepository.HasKey(contentId);
        if (hasRights) {
            LazyLoadUIUtil.SetVisible(btn_qr, false);
            btn_trial.gameObject.SetActive(true);
            btn_chapter1.gameObject.SetActive(true);
            btn_chapter3.gameObject.SetActive(true);
            btn_chapter4.gameObject.SetActive(true);
            btn_chapter2.gameObject.SetActive(true);
        }else {
            LazyLoadUIUtil.SetVisible(btn_qr, true);
            btn_trial.gameObject.SetActive(true);
            btn_chapter1.gameObject.SetActive(true);
            btn_chapter3.gameObject.SetActive(false);
            btn_chapter4.gameObject.SetActive(false);
            btn_chapter2.gameObject.SetActive(false);
        }
    }
}
