/// <summary>
/// Builds a Kinect calibration task from a sequence of weighted steps chosen by the session's
/// calibration flags, then publishes marker and skeleton statistics to the session when it ends.
/// The constructor first sets both statistics to their empty values and may reset the project's
/// frames. It then adds either two export jobs or one solver for fine calibration, followed by
/// optional plane detection. NotifyHandlers fills the statistics from the project, or restores the
/// empty values if the task was stopped.
/// </summary>
internal sealed class KinectCalibrationStage : WeightedProgressTask
    {
        private CalibrationSolver solver;

        public KinectCalibrationStage(MotionCaptureSession session,
            string name) : base(session, name + ResourceStrings4.GetString(-194561224))
        {
            // Sets both statistics to empty before any step runs, so no values from an earlier
            // calibration remain visible while this one is in progress.
            session.KinectMarkerCalibrationStatistics = CalibrationResult.Empty;
            session.KinectSkeletonCalibrationStatistics = CalibrationReport.Instance;
            if (session.CalibrationSettings.DebugCalibrationStageReset)
            {
                CalibrationResult.ResetFrames(session.Project);
            }

            if (session.CalibrationSettings.DebugCalibrationStageFine)
            {
                if (session.CalibrationSettings.UseOldCalibrationAlgorithmKinect)
                {
                    // The two export jobs differ only in their second argument, false and then
                    // true.
                    AddStep(new ExportJob(session, false, session.CalibrationSettings.DebugCalibrationStageComputeMarkerCoordinates), 1.0, true);
                    AddStep(new ExportJob(session, true, session.CalibrationSettings.DebugCalibrationStageComputeMarkerCoordinates), 1.0, true);
                }
                else
                {
                    try
                    {
                        // Under the newer algorithm, the solver is the only fine-calibration step.
                        solver = new CalibrationSolver(
                            session.Project,
                            session.Scene,
                            session.CalibrationSettings.DebugCalibrationSolverUseMarkerKinect,
                            session.CalibrationSettings.DebugCalibrationSolverUseSkeletonKinect,
                            session.CalibrationSettings.DebugCalibrationSolverOverrideCalibrationScript,
                            session.CalibrationSettings.DebugCalibrationSolverCalibrationScriptKinect,
                            session.CalibrationSettings.DebugCalibrationSolverExtendedMode,
                            session.CalibrationSettings.DebugCalibrationSolverExtendedParams,
                            session.CalibrationSettings.DebugCalibrationStageComputeMarkerCoordinates);
                        AddStep(solver, 1.0, true);
                    }
                    catch
                    {
                        throw;
                    }
                }
            }

            if (session.CalibrationSettings.DebugCalibrationStageScaleAndSetGround)
            {
                // Added after any fine-calibration steps.
                AddStep(new PlaneDetectionStep(session), 1.0, true);
            }
        }

        protected override void NotifyHandlers()
        {
            // A stopped task publishes the empty statistics instead of values computed from a
            // partial result.
            if (!isStopped)
            {
                host.KinectMarkerCalibrationStatistics = CalibrationResult.CreateFromData(host.Project);
                host.KinectSkeletonCalibrationStatistics = CalibrationReport.FromCalibration(host.Project);
            }
            else
            {
                host.KinectMarkerCalibrationStatistics = CalibrationResult.Empty;
                host.KinectSkeletonCalibrationStatistics = CalibrationReport.Instance;
            }

            // Called last, so that handlers notified by the base see the statistics set just
            // above.
            base.NotifyHandlers();
        }
    }
