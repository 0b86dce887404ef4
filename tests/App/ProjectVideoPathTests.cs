using System;
using System.IO;
using evveTix.MotionCapture.Persistence;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// Saving a project: its video is kept relative to the project file, so a project
    /// saved elsewhere still finds the video where it was (MotionProject.ProjectPath/VideoFilePath).
    /// </summary>
    public class ProjectVideoPathTests
    {
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "mocap");

        [Fact]
        public void VideoStaysPutWhenTheProjectIsSavedElsewhere()
        {
            string video = Path.Combine(Root, "video", "walk.avi");
            var project = new MotionProject(new ProjectHeader());
            project.ProjectPath = Path.Combine(Root, "takes", "walk.proj");
            project.VideoFilePath = video;

            project.ProjectPath = Path.Combine(Root, "backup", "2026", "walk.proj");

            Assert.Equal(video, Path.GetFullPath(project.VideoFilePath));
            Assert.Equal("walk.avi", project.VideoFileName);
        }

        [Fact]
        public void RelativeProjectPathIsRefused()
        {
            var project = new MotionProject(new ProjectHeader());

            Assert.Throws<ArgumentOutOfRangeException>(() => project.ProjectPath = "walk.proj");
            Assert.False(project.HasProjectPath());
        }
    }
}
