using System;
using System.Collections.Generic;
using zensaNix.ProcessingProgressBar;
using Xunit;

namespace Tests.zensaNix
{
    public class ProcessingProgressBarViewModelTests
    {
        [Fact]
        public void ElapsedTime_ReportsProgressAndRemainingTimeAtMostOncePerSecond()
        {
            var model = new ProcessingProgressBarViewModel();
            var updates = new List<ProcessingProgressBarViewModel.ProgressEventArgs>();
            model.ProgressUpdate += (s, e) => updates.Add(e);

            model.Show();
            model.FramesPerSecond = 25;
            model.Progress = 0.25;
            model.RemainingTime = TimeSpan.FromSeconds(3);
            model.ElapsedTime = TimeSpan.FromSeconds(0.5);
            model.ElapsedTime = TimeSpan.FromSeconds(1.2);
            model.Progress = 0.5;
            model.RemainingTime = TimeSpan.FromSeconds(2);
            model.ElapsedTime = TimeSpan.FromSeconds(2.0);
            model.ElapsedTime = TimeSpan.FromSeconds(2.5);

            Assert.Equal(2, updates.Count);
            Assert.Equal(1.2, updates[0].ElapsedTime, 6);
            Assert.Equal(0.25, updates[0].Progress);
            Assert.Equal(3.0, updates[0].RemainingTime);
            Assert.Equal(25.0, updates[0].FramesPerSecond, 6);
            Assert.Equal(2.5, updates[1].ElapsedTime, 6);
            Assert.Equal(0.5, updates[1].Progress);
            Assert.Equal(2.0, updates[1].RemainingTime);
        }

        [Fact]
        public void Show_StartsAFreshRun()
        {
            var model = new ProcessingProgressBarViewModel();
            var updates = new List<ProcessingProgressBarViewModel.ProgressEventArgs>();
            model.ProgressUpdate += (s, e) => updates.Add(e);
            model.Show();
            model.SecondsPerFrame = 0.04;
            model.Progress = 1.0;
            model.RemainingTime = TimeSpan.Zero;
            model.ElapsedTime = TimeSpan.FromSeconds(30);
            model.Hide();

            model.Show(false, "Step");
            model.ElapsedTime = TimeSpan.FromSeconds(1.5);

            Assert.True(model.InProgress);
            Assert.True(model.HasStepTitle);
            Assert.False(model.HasTimePerFrame);
            Assert.Equal(0.0, model.FramesPerSecond);
            Assert.Equal(2, updates.Count);
            Assert.Equal(0.0, updates[1].Progress);
            Assert.Null(updates[1].RemainingTime);
        }
    }
}
