/*
 * Tests for the cloud-recognition handler, resource-path assets and two scene components, each
 * starting the app through CmsFixture first. The cloud test feeds one search result to
 * CloudRecoBehaviour three times and checks what SimpleCloudService records and reports to its
 * detection callbacks. The asset test loads one prefab path as a GameObject and as a texture. The
 * scene test checks the splash title and the lesson's video sphere after timed waits.
 */
using LitJson;
using UnityEngine;
using Vuforia;
using Xunit;

/// <summary>The cloud-recognition parts, resource assets, and the scene parts.</summary>
[Collection("app")]
public class PartsTests
{
    [Fact]
    public void CloudRecognitionHandsTheTargetMetadataToTheServiceOncePerNewTarget()
    {
        CmsFixture.StartApp();
        // The metadata is the JSON string of the world_china entry, which is the form a cloud
        // search result carries.
        var metadata = JsonMapper.ToJson(Pump.Value(ARImageHandler.getMetadata("world_china")));
        var camera = new GameObject("CloudCamera");
        var cloud = camera.AddComponent<CloudRecoBehaviour>();
        camera.AddComponent<SimpleCloudHandler>();
        var target = new GameObject("ImageTarget");
        target.AddComponent<ImageTargetBehaviour>();
        Engine.Frame();
        Singleton<SimpleCloudService>.Instance.RegisterTrackableEventHandler(target);
        var detections = new System.Collections.Generic.List<bool>();
        // Each detection event appends its bool argument, so the list records both how many events
        // fired and their order.
        Singleton<SimpleCloudService>.Instance.AddTrackerDetectedCallback(detections.Add);
        var result = new TargetFinder.TargetSearchResult { TargetName = "world_china", MetaData = metadata };

        cloud.Recognize(result);
        // The first recognition stores the target data, renames the image target to the result's
        // name and turns cloud recognition off.
        Assert.Equal("world_china", Singleton<SimpleCloudService>.Instance.currentTargetData.id);
        Assert.Equal("world_china", target.GetComponent<ImageTargetBehaviour>().TrackableName);
        Assert.False(cloud.CloudRecoEnabled);

        // Recognizing the same result again adds no second detection, because the list still holds
        // one entry.
        cloud.Recognize(result);
        Assert.Single(detections);
        // Once the trackable state is enabled again, a further recognition reports once more, this
        // time with false, giving [true, false].
        Singleton<SimpleCloudHandler>.Instance.EnabledTrackableState();
        cloud.Recognize(result);
        Assert.Equal(new[] { true, false }, detections);
    }

    [Fact]
    public void ResourceAssetLoadsThePrefabByItsPath()
    {
        CmsFixture.StartApp();
        var asset = new ResourceGameObject { path = AssetPath.Prefabs.AROperation };
        Assert.NotNull(asset.Get().GetComponent<AROperationController>());
        Assert.Same(asset.Get(), asset.LoadAsync().asset);
        // The prefab path holds no texture, so a texture asset at that path returns null.
        Assert.Null(new ResourceTexture { path = AssetPath.Prefabs.AROperation }.Get());
    }

    [Fact]
    public void ScenePartsRunInTheirScenes()
    {
        Screen.sleepTimeout = 0;
        var app = CmsFixture.StartApp();
        // Starting the app sets the sleep timeout to -1, Unity's value for never sleeping, in
        // place of the 0 set just above.
        Assert.Equal(-1, Screen.sleepTimeout);
        app.Run("wait 0.5");
        var title = Object.FindObjectOfType<PlayAnimation>().GetComponent<UnityEngine.UI.Text>();
        // After half a second the title's alpha is below 1, so the PlayAnimation fade has started.
        Assert.True(title.color.a < 1f);

        app = LessonTests.OpenLesson("动物", "animals_cat");
        app.Run("wait 1.5");
        var sphere = Object.FindObjectOfType<SphereMirror>();
        // The second UV of the sphere mesh is (0.75, 1) after SphereMirror has run.
        Assert.Equal(new Vector2(0.75f, 1), sphere.GetComponent<MeshFilter>().mesh.uv[1]);
        Assert.Same(Object.FindObjectOfType<MediaPlayerCtrl>().GetVideoTexture(), sphere.GetComponent<MeshRenderer>().material.mainTexture);
    }
}
