/*
 * Wires three child buttons, found by name under this object, to lobby actions: loading the
 * prologue scene, switching the global menu to its story page, and opening a fixed page in the
 * system browser.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// ロビー
/// </summary>
public class A000 : MonoBehaviour
{
    Button btn_prologue;
    Button btn_story;
    Button btn_howto;

    /// <summary>
    /// Assigned in the Inspector; the story button's listener dereferences it on every click, so it
    /// must be set.
    /// </summary>
    public GlobalMenuScene globalMenu;

    // Use this for initialization
    void Start()
    {
        btn_prologue = Util.FindDescendants(gameObject, "btn_prologue").GetComponent<Button>();
        btn_story = Util.FindDescendants(gameObject, "btn_story").GetComponent<Button>();
        btn_howto = Util.FindDescendants(gameObject, "btn_howto").GetComponent<Button>();

        btn_prologue.onClick.AddListener(() =>
        {
            StartCoroutine(SceneUtil.Load(PrologueScene.Scene));
        });
        btn_story.onClick.AddListener(() =>
        {
            globalMenu.ChangePage(GlobalMenuScene.PageType.Story);
        });
        btn_howto.onClick.AddListener(() =>
        {
            Application.OpenURL("https://vr-guide.example/");
        });
    }
}
