/*
 * Builds each named scene's objects in code and registers the builders with Engine under the scene
 * names. Every builder calls Common first, then creates named objects through Make, deactivating
 * some with Inactive and positioning some with At, and wires inspector fields by assignment or
 * reflection. Scripts and the commands find these objects by name, so the names and the
 * parent–child layout are what they depend on. Register must run before any scene is loaded.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The engine's part of each scene: the named objects, their components and inspector fields that
    /// the scripts look up. None of the app's logic lives here.
    /// </summary>
    public static class Scenes
    {
        public static void Register()
        {
            // Program calls Register before it loads InitialScene.
            Engine.RegisterScene("InitialScene", InitialScene);
            Engine.RegisterScene("GlobalMenuScene", GlobalMenuScene);
            Engine.RegisterScene("ContentScene", ContentScene);
            Engine.RegisterScene("PrologueScene", PrologueScene);
            Engine.RegisterScene("PlayerScene", PlayerScene);
            Engine.RegisterScene("TestScene", TestScene);
            Engine.RegisterScene("VideoScene", VideoScene);
        }

        /// <summary>
        /// A null parent makes a root object; components are added in the order given.
        /// </summary>
        static GameObject Make(string name, GameObject parent, params Type[] components)
        {
            var go = new GameObject(name);
            // Passing false keeps the child's local transform instead of its world position.
            if (parent != null) go.transform.SetParent(parent.transform, false);
            foreach (var type in components) go.AddComponent(type);
            return go;
        }

        /// <summary>
        /// The same object is returned, so calls can be chained.
        /// </summary>
        static GameObject Inactive(GameObject go)
        {
            go.SetActive(false);
            return go;
        }

        /// <summary>
        /// Sets the world position with z at 0; Show prints any position other than the origin.
        /// </summary>
        static GameObject At(GameObject go, float x, float y)
        {
            go.transform.position = new Vector3(x, y, 0);
            return go;
        }

        /// <summary>Every scene has an event system and a camera for Camera.main.</summary>
        static void Common()
        {
            // The "select" command uses the first EventSystem it finds, which is this one.
            Make("EventSystem", null, typeof(EventSystem));
            Make("Main Camera", null, typeof(Camera));
        }

        static void InitialScene()
        {
            Common();
            // The Canvas is built first and becomes the parent of the InitialScene object.
            Make("InitialScene", Make("Canvas", null, typeof(Canvas)), typeof(global::InitialScene));
        }

        static void GlobalMenuScene()
        {
            Common();
            var canvas = Make("Canvas", null, typeof(Canvas), typeof(Scene2DPortrait), typeof(SafeAreaBounds));
            foreach (var name in new[] { "Btn_Top", "Btn_Story", "Btn_Login", "Btn_Setting", "Btn_Logined" })
                Make(name, canvas, typeof(Button), typeof(Image));
            var topPage = Make("topPage", canvas, typeof(A000));
            foreach (var name in new[] { "btn_prologue", "btn_story", "btn_howto" }) Make(name, topPage, typeof(Button));
            var bgMask = Make("bgMask", canvas, typeof(Image));
            var globalMenuObject = Make("GlobalMenu", canvas, typeof(global::GlobalMenuScene));
            var pageContainer = Make("pageContainer", globalMenuObject);
            // The menu's fields are assigned by hand, as the inspector would.
            var menu = globalMenuObject.GetComponent<global::GlobalMenuScene>();
            menu.bgMask = bgMask;
            menu.pageContainer = pageContainer;
            menu.topPage = topPage;
            topPage.GetComponent<A000>().globalMenu = menu;

            // The second image and text sit 10 units to the right of the first, and each text sits
            // 5 units below its image.
            const float spacing = 10f;
            // G000 starts inactive under pageContainer.
            var g000 = Inactive(Make("G000", pageContainer, typeof(G000)));
            At(Make("G001img", g000, typeof(Image)), 0, 0);
            At(Make("G002img", g000, typeof(Image)), spacing, 0);
            At(Make("G001txt", g000, typeof(Image)), 0, -5);
            At(Make("G002txt", g000, typeof(Image)), spacing, -5);
            foreach (var name in new[] { "dot1_on", "dot2_on", "dot1_off", "dot2_off", "popup_text1", "popup_text2" }) Make(name, g000, typeof(Image));
            foreach (var name in new[] { "leftBtn", "rightBtn", "selectBtn" }) Make(name, g000, typeof(Button));
            // As the inspector does: each public field takes the component of the child of that name.
            foreach (var field in typeof(G000).GetFields().Where(f => typeof(Component).IsAssignableFrom(f.FieldType)))
                field.SetValue(g000.GetComponent<G000>(), Util.FindDescendants(g000, field.Name).GetComponent(field.FieldType));

            // c001 starts inactive under pageContainer, with its two buttons under HelpPanel.
            var c001 = Inactive(Make("c001", pageContainer, typeof(C001)));
            var helpPanel = Make("HelpPanel", c001);
            Make("Btn_Return", helpPanel, typeof(Button));
            Make("Btn_Help", helpPanel, typeof(Button));
            c001.GetComponent<C001>().globalMenu = menu;

            // x001 also starts inactive and gets the same menu reference.
            Inactive(Make("x001", pageContainer, typeof(X001))).GetComponent<X001>().globalMenu = menu;
        }

        static void ContentScene()
        {
            Common();
            var canvas = Make("Canvas", null, typeof(Canvas), typeof(global::ContentScene), typeof(Scene2DLandscape));
            Make("bg1", canvas, typeof(Image));
            Make("bg2", canvas, typeof(Image));
            var h000 = Make("h000", canvas, typeof(H000));
            foreach (var name in new[] { "btn_qr", "btn_trial", "btn_chapter1", "btn_chapter2", "btn_chapter2_disable", "btn_chapter2b",
                                         "btn_chapter2b_disable", "btn_chapter3", "btn_chapter4", "btn_back" })
                Make(name, h000, typeof(Button));
            var k000 = Make("k000", canvas, typeof(UIController), typeof(K000));
            Make("btn_close", k000, typeof(Button));
            // Four modes with six buttons each give 24 buttons named like "btn_2d_stream", plus a
            // size text and a progress slider per mode.
            foreach (var mode in new[] { "2d", "soundonly", "3d_stereo", "3d_mono" })
            {
                foreach (var button in new[] { "stream", "stream_disable", "play", "dl", "dl_disable", "cancel" })
                    Make($"btn_{mode}_{button}", k000, typeof(Button));
                Make($"{mode}_size", k000, typeof(Text));
                Make($"{mode}_progress", k000, typeof(Slider));
            }
            // i000 starts inactive; its btn_back shares a name with h000's, and "click" takes the
            // first active match in AllObjects order.
            var i000 = Inactive(Make("i000", canvas, typeof(I000)));
            Make("qrPreview", i000, typeof(RawImage));
            Make("btn_back", i000, typeof(Button));
        }

        /// <summary>The control panels of the players, which slide away while a movie plays.</summary>
        static void PlayerControls(GameObject canvas)
        {
            // TopPanel at y 500 and BottomPanel at y -500 both sit on the canvas.
            At(Make("TopPanel", canvas), 0, 500);
            At(Make("BottomPanel", canvas), 0, -500);
            Make("slider", canvas, typeof(Slider));
            Make("txt_duration", canvas, typeof(Text));
            Make("btn_play", canvas, typeof(Button));
            Make("btn_pause", canvas, typeof(Button));
            Make("btn_back", canvas, typeof(Button));
        }

        static void PrologueScene()
        {
            Common();
            Make("movieViewIllust", null, typeof(MediaPlayerCtrl));
            // The movie player is a root object and the controls go under the scene's Canvas.
            PlayerControls(Make("Canvas", null, typeof(Canvas), typeof(global::PrologueScene), typeof(Scene2DLandscape)));
        }

        static GameObject WithMaterial(GameObject go)
        {
            // The renderer's materials are set to a single material named "Default-Material".
            go.AddComponent<MeshRenderer>().materials = new[] { new Material { name = "Default-Material" } };
            return go;
        }

        static void PlayerScene()
        {
            Common();
            Make("Camera2D", null, typeof(Camera));
            Make("CameraVr", null, typeof(Camera));
            // Only CameraVrSingle carries a GyroController.
            Make("CameraVrSingle", null, typeof(Camera), typeof(GyroController));
            Make("movieViewIllust", null, typeof(MediaPlayerCtrl));
            Make("movieViewSound", null, typeof(MediaPlayerCtrl));
            WithMaterial(Make("movieSphere", null, typeof(MediaPlayerCtrl)));
            // movieSphereRight has the material but no MediaPlayerCtrl.
            WithMaterial(Make("movieSphereRight", null));
            foreach (var name in new[] { "Actor1", "Actor2", "other" }) Make(name, null, typeof(AudioSource));
            // Eight directors, director11 to director14 and director21 to director24.
            foreach (var number in new[] { 11, 12, 13, 14, 21, 22, 23, 24 }) Make($"director{number}", null, typeof(PlayableDirector));
            var canvas = Make("Canvas", null, typeof(Canvas), typeof(global::PlayerScene));
            Make("img_vr", canvas);
            Make("img_SoundOnly", canvas);
            Make("txt_movieTitle", canvas, typeof(Text));
            Make("btn_vr", canvas, typeof(Button));
            Make("btn_switch", canvas, typeof(Button));
            PlayerControls(canvas);
        }

        static void TestScene()
        {
            Common();
            // The Canvas carries TestScript and holds btn_3dmovie.
            Make("btn_3dmovie", Make("Canvas", null, typeof(Canvas), typeof(TestScript)), typeof(Button));
        }

        static void VideoScene()
        {
            Common();
            var video = Make("Video", null, typeof(GvrVideoPlayerTexture), typeof(VideoPlayer));
            // The player field is pointed at the GvrVideoPlayerTexture on the same object.
            video.GetComponent<VideoPlayer>().player = video.GetComponent<GvrVideoPlayerTexture>();
        }
    }
}
