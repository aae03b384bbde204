/*
 * Plays a page's lesson in the Main scene through Player.Host commands and reads the printed
 * screen after each move. It covers text with its sound, video, text and image questions, audio
 * pause and resume, restart, back and replay. OpenLesson signs in a new user and walks from the
 * pack list to the chosen page. The waits are in seconds of engine time, and the assertions match
 * text in the screen dump. Two tests edit a pack's config on the server through
 * CmsFixture.Settings for the length of a using block.
 */
using System.Text.RegularExpressions;
using Xunit;

/// <summary>A page's lesson in the Main scene, step by step as the sequence orders it.</summary>
[Collection("app")]
public class LessonTests
{
    /// <summary>
    /// Bumped by each OpenLesson call so no two sign-ins in a run share a number: the first call
    /// uses 13900000001.
    /// </summary>
    static int s_phone;

    const string CatConfig = "packs/animals/config.json";
    /// <summary>
    /// An exact slice of the config JSON, indentation included; if the file's layout differs,
    /// Replace finds nothing and the test runs on the unedited config.
    /// </summary>
    const string CatText = "\"text\": \"The cat says meow.\"\n            },";

    /// <summary>A signed-in user opens a pack, finds a page (tapping it, as a multi-target pack asks) and presses start.</summary>
    internal static Player.Host OpenLesson(string pack, string page)
    {
        var app = CmsFixture.StartApp();
        CmsFixture.SignIn("1390000" + (++s_phone).ToString("0000"));
        app.Run("wait 4");
        app.Run("click " + pack);
        app.Run("wait 3");
        app.Run("see " + page);
        app.Run("wait 0.5");
        app.Run("tap " + page);
        app.Run("wait 0.5");
        app.Run("click 开始");
        app.Run("wait 0.5");
        return app;
    }

    [Fact]
    public void PagePlaysTextWithItsSoundThenTheVideoThenEnds()
    {
        var app = OpenLesson("动物", "animals_cat");
        // The first step shows the page's name, its text and its sound playing.
        var screen = app.Run("show");
        Assert.StartsWith("== Main ==", screen);
        Assert.Contains("NameCn: \"猫\"", screen);
        Assert.Contains("ContentText: \"The cat says meow.\"", screen);
        Assert.Contains("(playing cat", screen);

        // By 1.5 s the sound step has ended and the sequence has moved on to the video.
        app.Run("wait 1.5");
        screen = app.Run("show");
        Assert.DoesNotContain("ContentText", screen);
        Assert.Contains("(video cat.mp4 PLAYING)", screen);

        // Finishing the clip moves the sequence on to the page's image.
        app.Run("video end");
        screen = app.Run("show");
        Assert.DoesNotContain("PLAYING", screen);
        Assert.Contains("Image: <image cat>", screen);
    }

    [Fact]
    public void TextQuestionRefusesAWrongChoiceAndGoesOnAfterTheRightOne()
    {
        var app = OpenLesson("动物", "animals_dog");
        Assert.Contains("Question: \"What does the dog say?\"", app.Run("show"));

        // A wrong choice shows the retry text and disables the choices for about a second; by 1.1
        // s they are enabled again.
        app.Run("click Meow");
        var screen = app.Run("show");
        Assert.Contains("\"再猜一次！\"", screen);
        Assert.Contains("MC_TextChoice(Clone): [button, disabled]", screen);
        app.Run("wait 1.1");
        Assert.DoesNotContain("[button, disabled]", app.Run("show"));

        // The right choice shows the other message, and 1.6 s later the choice buttons are enabled
        // again.
        app.Run("click Woof");
        Assert.Contains("\"猜对了！\"", app.Run("show"));
        app.Run("wait 1.6");
        Assert.Contains("MC_TextChoice(Clone): [button]", app.Run("show"));
    }

    [Fact]
    public void ImageQuestionAnsweredRightShowsTheNextImage()
    {
        var app = OpenLesson("世界", "world_china");
        var screen = app.Run("show");
        Assert.Contains("Question: \"Which animal lives in China?\"", screen);
        Assert.Contains("ChoiceImage: <image panda>", screen);

        // A is the right choice here; 1.6 s later the question is gone and an image step is
        // showing.
        app.Run("click A");
        Assert.Contains("\"猜对了！\"", app.Run("show"));
        app.Run("wait 1.6");
        screen = app.Run("show");
        Assert.DoesNotContain("Question", screen);
        Assert.Contains("Image: <image", screen);
    }

    /// <summary>
    /// Reads the position in seconds from text such as "(playing australia 0.4s)", parsing with the
    /// invariant culture so a comma-decimal locale cannot break it; with no match the empty group
    /// makes float.Parse throw.
    /// </summary>
    static float PlayingAt(string screen)
    {
        return float.Parse(Regex.Match(screen, @"\(playing australia ([0-9.]+)s\)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
    }

    [Fact]
    public void AudioStepPausesAndResumesWhereItStopped()
    {
        var app = OpenLesson("世界", "world_australia");
        app.Run("wait 0.1");
        float playing = PlayingAt(app.Run("show"));
        // The range allows for frames spent opening the lesson on top of the 0.1 s wait.
        Assert.InRange(playing, 0.1f, 0.9f);

        // The first press pauses: two seconds later nothing plays and the button shows its play
        // label.
        app.Run("click AudioPauseButton");
        app.Run("wait 2");
        var screen = app.Run("show");
        Assert.DoesNotContain("(playing", screen);
        Assert.Contains("Text: \"播放\"", screen);

        // The second press resumes within 0.15 s of the paused position instead of starting over;
        // 1.2 s later the step is done and the video plays.
        app.Run("click AudioPauseButton");
        Assert.InRange(PlayingAt(app.Run("show")), playing, playing + 0.15f);
        app.Run("wait 1.2");
        Assert.Contains("(video australia.mp4 PLAYING)", app.Run("show"));
    }

    [Fact]
    public void RestartPlaysTheSequenceAgainAndBackReturnsToTheScan()
    {
        var app = OpenLesson("动物", "animals_cat");
        // At 1.5 s the sequence is past its first step, so the text coming back shows that Restart
        // started it over.
        app.Run("wait 1.5");
        app.Run("click RestartButton");
        Assert.Contains("ContentText: \"The cat says meow.\"", app.Run("show"));

        // Back leaves Main for the LocalAR scan.
        app.Run("click BackButton");
        app.Run("wait 1");
        Assert.StartsWith("== LocalAR ==", app.Run("show"));
    }

    [Fact]
    public void AStepWithSoundAndVideoGoesOnOnlyAfterBothAndItsSoundStartsOverWhenPlayedAgain()
    {
        // Inserts a video entry right after the cat's text entry, so that one step carries sound
        // and video.
        using (CmsFixture.Settings(s => s.Replace(CatText, CatText + " { \"type\": \"video\", \"url\": \"http://cms.example/user/v1/sc/static/media/animals/cat.mp4\" },"), CatConfig))
        {
            var app = OpenLesson("动物", "animals_cat");
            app.Run("wait 0.3");
            // A pause and resume at 0.3 s; by 1.6 s the sound has ended, yet the text stays while
            // the video plays, so the step waits for both.
            app.Run("click AudioPauseButton");
            app.Run("click AudioPauseButton");
            app.Run("wait 1.6");
            var screen = app.Run("show");
            Assert.Contains("ContentText: \"The cat says meow.\"", screen);
            Assert.Contains("(video cat.mp4 PLAYING)", screen);
            Assert.DoesNotContain("(playing", screen);

            // Pressing the audio button after the sound ended plays it from 0.0 s, and only the
            // end of the video moves the lesson on.
            app.Run("click AudioPauseButton");
            Assert.Contains("(playing cat 0.0s)", app.Run("show"));
            app.Run("video end");
            Assert.DoesNotContain("ContentText", app.Run("show"));
        }
    }

    [Fact]
    public void ASoundThatFailsToLoadStillLetsTheStepShowItsPicture()
    {
        const string sound = "world/australia.wav\" },";
        // Points the australia sound at a file that fails to load; half a second in, the step must
        // still show its image.
        using (CmsFixture.Settings(s => s.Replace(sound, "world/gone.wav\" },"), "packs/world/config.json"))
        {
            var app = OpenLesson("世界", "world_australia");
            app.Run("wait 0.5");
            Assert.Contains("Image: <image australia>", app.Run("show"));
        }
    }

    [Fact]
    public void ReplayOnTheFirstQuestionPlaysTheStepBeforeItAndTheQuestionTakesItsAnswerAgain()
    {
        var app = OpenLesson("动物", "animals_dog");
        // Replay on the first question goes back to the step before it; after 1.6 s the question
        // returns and takes the right answer again.
        app.Run("click ReplayButton");
        app.Run("wait 0.2");
        var screen = app.Run("show");
        Assert.Contains("ContentText: \"The dog says woof.\"", screen);
        Assert.Contains("(playing dog", screen);

        app.Run("wait 1.6");
        Assert.Contains("Question: \"What does the dog say?\"", app.Run("show"));
        app.Run("click Woof");
        Assert.Contains("\"猜对了！\"", app.Run("show"));
    }
}
