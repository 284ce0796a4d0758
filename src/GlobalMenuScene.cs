/*
 * Drives a tabbed menu scene. The static Load records the requested tab in CurrentPage and then
 * loads the scene, and Start wires four tab buttons to ChangePage before replaying that stored
 * tab. ChangePage switches between the standalone top page and the container of tab pages, and
 * resets the settings page when its tab is tapped again. updateTab then recolours the buttons and
 * activates only the matching page. CurrentPage is static, so the chosen tab outlives any one
 * instance of this component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GlobalMenuScene : MonoBehaviour
{
    /// <summary>
    /// Static scene descriptor handed to SceneUtil.Load, both here and from InitialScene.
    /// </summary>
    public static SceneInfo Scene = new SceneInfo
    {
        Name = "GlobalMenuScene",
        ScreenMode = ScreenMode.Portrait,
    };

    public static IEnumerator Load(PageType page)
    {
        // This must be set before the scene loads, because Start reads CurrentPage to choose the
        // first page shown.
        CurrentPage = page;
        return SceneUtil.Load(Scene);
    }

    public GameObject bgMask, pageContainer, topPage;

    public static PageType CurrentPage { get; private set; } = PageType.Top;
    /// <summary>
    /// Tint for the active tab button (white) and for every other tab button (grey).
    /// </summary>
    private static Color currentColor = new Color(1.0F, 1.0F, 1.0F),
                         normalColor = new Color(0.6117647F, 0.6078432F, 0.6078432F);

    public enum PageType
    {
        Top,
        Story,
        Login,
        Setting,
    }

    private GameObject topBtn, storyBtn, loginBtn, settingBtn, loginedBtn;
    /// <summary>
    /// Maps tabs to their page objects under pageContainer. Top has no entry because it is shown
    /// through topPage, so when Top is current updateTab hides all three pages.
    /// </summary>
    private Dictionary<PageType, GameObject> pages;

    // Start is called before the first frame update
    void Start()
    {
        topBtn = GameObject.Find("Btn_Top");
        storyBtn = GameObject.Find("Btn_Story");
        loginBtn = GameObject.Find("Btn_Login");
        settingBtn = GameObject.Find("Btn_Setting");
        loginedBtn = GameObject.Find("Btn_Logined");

        pages = new Dictionary<PageType, GameObject>
        {
            { PageType.Story, Util.FindDescendants(pageContainer, "G000")},
            { PageType.Login, Util.FindDescendants(pageContainer, "c001")},
            { PageType.Setting, Util.FindDescendants(pageContainer, "x001")},
        };

        topBtn.GetComponent<Button>().onClick.AddListener(
          () =>
          {
              ChangePage(PageType.Top);
          }
        );
        storyBtn.GetComponent<Button>().onClick.AddListener(
          () =>
          {
              ChangePage(PageType.Story);
          }
        );
        loginBtn.GetComponent<Button>().onClick.AddListener(
          () =>
          {
              ChangePage(PageType.Login);
          }
        );
        settingBtn.GetComponent<Button>().onClick.AddListener(
          () =>
          {
              ChangePage(PageType.Setting);
          }
        );

        // Applies the tab stored by Load, so a scene opened with Load(PageType.Login) starts on
        // Login.
        ChangePage(CurrentPage);
    }

    private void Awake()
    {
        Screen.orientation = ScreenOrientation.Portrait;
    }

    private void SetLoginStatus()
    {
        if (loginedBtn != null)
        {
            loginedBtn.SetActive(Lip.CredentialDataRepository.IsLoggedIn);
        }

        if (loginBtn != null)
        {
            loginBtn.SetActive(!Lip.CredentialDataRepository.IsLoggedIn);
        }
    }

    public void ChangePage(PageType pageType)
    {
        var lastPage = CurrentPage;
        CurrentPage = pageType;
        // Only Top passes true, which hides the mask, this object and the page container and shows
        // topPage; any other tab reverses all four.
        appearA001(pageType == PageType.Top);

        // Only a repeat tap on the Setting tab resets its web view to the default page; arriving
        // from another tab leaves the page as it was.
        if (lastPage == PageType.Setting && pageType == PageType.Setting)
        {
            SetX001DefaultPage();
        }
        updateTab();
    }

    /// <summary>
    /// Yields one frame and then resets the login page to its default, but only when CurrentPage is
    /// Login; the delay takes effect only when this runs as a coroutine.
    /// </summary>
    public IEnumerator initPage()
    {
        yield return null;
        if (CurrentPage == PageType.Login)
        {
            SetC001DefaultPage();
        }
    }

    private void updateTab()
    {
        // Shows exactly one of the login and logged-in buttons, based on the login state, before
        // the colours are set.
        SetLoginStatus();
        // ボタンの色を更新
        topBtn.GetComponent<Image>().color = CurrentPage == PageType.Top ? currentColor : normalColor;
        storyBtn.GetComponent<Image>().color = CurrentPage == PageType.Story ? currentColor : normalColor;
        loginBtn.GetComponent<Image>().color = CurrentPage == PageType.Login ? currentColor : normalColor;
        settingBtn.GetComponent<Image>().color = CurrentPage == PageType.Setting ? currentColor : normalColor;
        // The logged-in button always gets the grey tint, whatever tab is current.
        loginedBtn.GetComponent<Image>().color = normalColor;

        // Activates only the page whose key equals CurrentPage; with Top current no key matches,
        // so every tab page is hidden.
        Util.Each(pages, kv => kv.Value.SetActive(kv.Key == CurrentPage));
    }

    public void appearA001(bool needAppear)
    {
        bgMask.SetActive(!needAppear);
        gameObject.SetActive(!needAppear);
        pageContainer.SetActive(!needAppear);
        topPage.SetActive(needAppear);
    }

    public void SetC001DefaultPage()
    {
        // Looks up the component by its type name on the Login page; the as cast gives null if no
        // such component is found.
        C001 c001 = pages[PageType.Login].GetComponent("C001") as C001;
        c001.SetPage(C001.Page.Default);
    }
    public void SetX001DefaultPage()
    {
        X001 x001 = pages[PageType.Setting].GetComponent("X001") as X001;
        x001.SetPage(X001.Page.Default);
    }
    public void SetX001HelpPage()
    {
        X001 x001 = pages[PageType.Setting].GetComponent("X001") as X001;
        x001.SetPage(X001.Page.Help);
    }

    public void SetX001RecieveEmailHelpPage()
    {
        X001 x001 = pages[PageType.Setting].GetComponent("X001") as X001;
        x001.SetPage(X001.Page.RecieveEmailHelp);
    }
}
