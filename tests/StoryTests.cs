/*
 * Covers the story carousel on the global menu, the chapter menu of one content, and the QR camera
 * panel that registers a serial. OpenChapters selects a content number, opens the story page and
 * clicks through to ContentScene. Tests then check which chapter buttons, backgrounds and panels
 * are shown, with and without a logged-in user.
 */
using Lip;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The story carousel, the chapter menu and the QR serial registration.</summary>
public class StoryTests : AppTest
{
    /// <summary>
    /// Reads the world position, so a centred carousel item has x equal to 0.
    /// </summary>
    static float X(string name) => Find(name).transform.position.x;
    /// <summary>
    /// Only the Image component being enabled marks a dot or popup text as current.
    /// </summary>
    static bool Lit(string name) => Find(name).GetComponent<Image>().enabled;

    static void OpenChapters(int content)
    {
        StartApp();
        // Setting the current item before the story page opens makes selectBtn lead to that
        // content.
        G000.CurrentTextNo = content;
        Run("click Btn_Story");
        Frame();
        Frame();
        Run("click selectBtn");
        Until(() => Engine.CurrentScene == "ContentScene", "chapter menu");
        Frame();
    }

    [Fact]
    public void TheCarouselSlidesByArrowAndSwipeAndKeepsTheChoice()
    {
        StartApp();
        Run("click Btn_Story");
        Frame();
        Frame();
        // The first item shows dot 1 and text 1, and only the right arrow.
        Assert.True(Lit("dot1_on") && Lit("popup_text1") && Shown("rightBtn") && !Shown("leftBtn"));
        Run("click rightBtn");
        Until(() => X("G002img") == 0, "item 2 centred");
        Frame();
        Assert.True(Lit("dot2_on") && !Lit("dot1_on") && Lit("popup_text2") && !Lit("popup_text1"));
        Assert.True(Shown("leftBtn") && !Shown("rightBtn"));
        // While item 2 is centred, the first item's text sits at x -10.
        Assert.Equal(-10f, X("G001txt"), 3);
        Run("click leftBtn");
        Until(() => X("G001img") == 0, "item 1 centred");

        // The image is selected first so the test can check that the swipe clears the UI
        // selection. A drag from x 600 to x 300 moves to the next item.
        Run("select G002img");
        Run("touch 600 900");
        Frame();
        Run("touch 300 900");
        Frame();
        Run("release");
        Until(() => X("G002img") == 0, "flicked to item 2");
        Assert.Null(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
        Run("click selectBtn");
        Until(() => Engine.CurrentScene == "ContentScene", "chapter menu");
        Assert.Equal(2, ContentScene.ContentNumber);

        Frame();
        Run("click btn_back");
        Until(() => Engine.CurrentScene == "GlobalMenuScene", "menu");
        Frame();
        Frame();
        // Returning from the chapter menu keeps item 2 centred and its text lit.
        Assert.Equal(0f, X("G002img"));
        Assert.True(Lit("popup_text2"));
    }

    [Fact]
    public void WithoutRightsTheMenuOffersTheTrialAndChapterOneOnly()
    {
        OpenChapters(1);
        Assert.True(Shown("bg1") && !Shown("bg2"));
        Assert.True(Shown("btn_qr") && Shown("btn_trial") && Shown("btn_chapter1"));
        Assert.False(Shown("btn_chapter2") || Shown("btn_chapter3") || Shown("btn_chapter4") || Shown("k000"));
        // Content 1 shows btn_chapter2_disable, while content 2 shows btn_chapter2b_disable
        // instead.
        Assert.True(Shown("btn_chapter2_disable") && !Shown("btn_chapter2b_disable"));
        Run("click btn_trial");
        Frame();
        Assert.True(Shown("k000"));
        Assert.Equal("0.2 MB", Find("2d_size").GetComponent<Text>().text);

        OpenChapters(2);
        Assert.True(Shown("bg2") && !Shown("bg1"));
        Assert.True(Shown("btn_chapter2b_disable") && !Shown("btn_chapter2_disable"));
        Run("click btn_chapter1");
        Until(() => Engine.CurrentScene == "GlobalMenuScene", "menu");
        Frame();
        Assert.True(Shown("c001"));
    }

    [Fact]
    public void TheCameraIsAskedForAndRefusalHidesThePanel()
    {
        LoginNewUser();
        OpenChapters(1);
        // The permission answer is set to refuse, so clicking chapter 1 raises Q-014, and
        // answering it closes the i000 panel.
        UniAndroidPermission.Answer = false;
        Run("click btn_chapter1");
        WaitAlert("Q-014");
        Answer();
        Assert.False(Shown("i000"));
    }

    [Fact]
    public void ASerialIsReadRegisteredAndRefusedSoTheGateStaysShut()
    {
        LoginNewUser();
        OpenChapters(2);
        Run("click btn_chapter1");
        Until(() => Shown("qrPreview"), "camera preview");
        // A code that is not a serial gives Q-004. A serial-shaped code is posted to the register
        // endpoint and gives Q-005, yet no key is stored for content 21 and the later chapter
        // buttons stay hidden.
        Run("qr https://example.com/not-a-serial");
        WaitAlert("Q-004");
        Answer();
        Run("qr LIP_21+ABC123");
        WaitAlert("Q-005");
        Assert.Contains("POST /serial/register -> OK", Log);
        Answer();
        Assert.False(Shown("i000"));
        Assert.False(ContentKeysDataRepository.HasKey(ContentInfoRepository.GetContentID(21)));
        Assert.False(Shown("btn_chapter2b") || Shown("btn_chapter3"));
    }
}
