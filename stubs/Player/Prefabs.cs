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
            DefaultIcon = Builder.Sprite("default_icon");
            PlayIcon = Builder.Sprite("play");
            PauseIcon = Builder.Sprite("pause");
            Font = new Font { name = "Font" };
            LoadingSceneCanvas = Builder.Prefab("LoadingSceneCanvas", Loading);
            LoadingCanvas = Builder.Prefab("LoadingCanvas", Loading);
            SystemDialog = Builder.Prefab("SystemMessageDialog", root =>
            {
                var dialog = Builder.Add<SystemMessageDialogController>(root);
                var primary = Builder.Button(root, "PrimaryButton", dialog, "OnPrimaryButtonClick");
                var secondary = Builder.Button(root, "SecondaryButton", dialog, "OnSecondaryButtonClick");
                Builder.Set(dialog, "m_titleTxt", Builder.Text(root, "Title"));
                Builder.Set(dialog, "m_contentTxt", Builder.Text(root, "Content"));
                Builder.Set(dialog, "m_primaryBtn", primary);
                Builder.Set(dialog, "m_primaryBtnCaption", Builder.Text(primary.gameObject, "Caption"));
                Builder.Set(dialog, "m_secondaryBtn", secondary);
                Builder.Set(dialog, "m_secondaryBtnCaption", Builder.Text(secondary.gameObject, "Caption"));
            });
            SplashStartBtn = Builder.Prefab("SplashStartBtn", root =>
            {
                Builder.Add<CanvasGroup>(root);
                Builder.Add<SplashStartBtn>(root, "m_btn", Builder.Add<Button>(root), "m_btnName", Builder.Text(root, "Name"),
                    "m_notyetDownloadObj", Builder.Text(root, "NotYetDownloaded", "未下载").gameObject);
            });
            ARTarget = Builder.Prefab("AROperation", root =>
            {
                var image = Builder.Go("Image", root);
                var renderer = Builder.Add<SpriteRenderer>(image);
                Builder.Add<BoxCollider>(image);
                Builder.Add<AROperationController>(root, "m_sprRenderer", renderer);
            });
            Resources.Register(AssetPath.Prefabs.AROperation, ARTarget);
            MCTextChoice = Builder.Prefab("MC_TextChoice", root =>
            {
                Builder.Add<MC_TextChoices>(root, "m_choices", Builder.Text(root, "Choice"), "m_image", Builder.Add<Image>(root),
                    "m_button", Builder.Add<Button>(root), "m_answerImage", Builder.Image(root, "AnswerMark", Builder.Sprite("answer_mark"), false));
            });
            MCImageChoice = Builder.Prefab("MC_ImageChoice", root =>
            {
                Builder.Add<MC_ImageChoices>(root, "m_choiceImage", Builder.Image(root, "ChoiceImage"), "m_borderImage", Builder.Add<Image>(root),
                    "m_answerImage", Builder.Image(root, "AnswerMark", Builder.Sprite("answer_mark"), false), "m_button", Builder.Add<Button>(root),
                    "m_ansText", Builder.Text(root, "Letter"));
            });
            PickerOption = Builder.Prefab("Option", root => Builder.Add<Text>(root));
            PickerRow = Builder.Prefab("PickerRow", root =>
            {
                var scroll = Builder.Add<ScrollRect>(root, "content", (RectTransform)Builder.Go("Content", root).transform);
                var row = Builder.Add<PickerRow>(root, "m_prefOptionText", PickerOption);
                scroll.onValueChanged.AddPersistentListener(row, "OnValueChange");
            });
        }

        static void Loading(GameObject root)
        {
            Builder.Add<LoadingHUD>(root, "m_loadingprogress", Builder.Text(root, "Progress"), "m_loadingBar", Builder.Image(root, "Bar"));
        }
    }
}
