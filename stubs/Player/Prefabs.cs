// Host stand-in (the Unity runtime's part): the prefabs the scripts instantiate, built once as assets.
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    static class Prefabs
    {
        public static GameObject LoadingSceneCanvas, LoadingCanvas, SystemDialog, SplashStartBtn, ARTarget, MCTextChoice, MCImageChoice, PickerRow, PickerOption;
        public static Sprite DefaultIcon, PlayIcon, PauseIcon;
        public static Font Font;

        public static void Build()
        {
            DefaultIcon = B.Sprite("default_icon");
            PlayIcon = B.Sprite("play");
            PauseIcon = B.Sprite("pause");
            Font = new Font { name = "Font" };
            LoadingSceneCanvas = B.Prefab("LoadingSceneCanvas", Loading);
            LoadingCanvas = B.Prefab("LoadingCanvas", Loading);
            SystemDialog = B.Prefab("SystemMessageDialog", root =>
            {
                var dialog = B.Add<SystemMessageDialogController>(root);
                var primary = B.Button(root, "PrimaryButton", dialog, "OnPrimaryButtonClick");
                var secondary = B.Button(root, "SecondaryButton", dialog, "OnSecondaryButtonClick");
                B.Set(dialog, "m_titleTxt", B.Text(root, "Title"));
                B.Set(dialog, "m_contentTxt", B.Text(root, "Content"));
                B.Set(dialog, "m_primaryBtn", primary);
                B.Set(dialog, "m_primaryBtnCaption", B.Text(primary.gameObject, "Caption"));
                B.Set(dialog, "m_secondaryBtn", secondary);
                B.Set(dialog, "m_secondaryBtnCaption", B.Text(secondary.gameObject, "Caption"));
            });
            SplashStartBtn = B.Prefab("SplashStartBtn", root =>
            {
                B.Add<CanvasGroup>(root);
                B.Add<SplashStartBtn>(root, "m_btn", B.Add<Button>(root), "m_btnName", B.Text(root, "Name"),
                    "m_notyetDownloadObj", B.Text(root, "NotYetDownloaded", "未下载").gameObject);
            });
            ARTarget = B.Prefab("AROperation", root =>
            {
                var image = B.Go("Image", root);
                var renderer = B.Add<SpriteRenderer>(image);
                B.Add<BoxCollider>(image);
                B.Add<AROperationController>(root, "m_sprRenderer", renderer);
            });
            Resources.Register(AssetPath.Prefabs.AROperation, ARTarget);
            MCTextChoice = B.Prefab("MC_TextChoice", root =>
            {
                B.Add<MC_TextChoices>(root, "m_choices", B.Text(root, "Choice"), "m_image", B.Add<Image>(root),
                    "m_button", B.Add<Button>(root), "m_answerImage", B.Image(root, "AnswerMark", B.Sprite("answer_mark"), false));
            });
            MCImageChoice = B.Prefab("MC_ImageChoice", root =>
            {
                B.Add<MC_ImageChoices>(root, "m_choiceImage", B.Image(root, "ChoiceImage"), "m_borderImage", B.Add<Image>(root),
                    "m_answerImage", B.Image(root, "AnswerMark", B.Sprite("answer_mark"), false), "m_button", B.Add<Button>(root),
                    "m_ansText", B.Text(root, "Letter"));
            });
            PickerOption = B.Prefab("Option", root => B.Add<Text>(root));
            PickerRow = B.Prefab("PickerRow", root =>
            {
                var scroll = B.Add<ScrollRect>(root, "content", (RectTransform)B.Go("Content", root).transform);
                var row = B.Add<PickerRow>(root, "m_prefOptionText", PickerOption);
                scroll.onValueChanged.AddPersistentListener(row, "OnValueChange");
            });
        }

        static void Loading(GameObject root)
        {
            B.Add<LoadingHUD>(root, "m_loadingprogress", B.Text(root, "Progress"), "m_loadingBar", B.Image(root, "Bar"));
        }
    }
}
