/*
 * Captures a session's view matrix, editor user data and current frame, and RestoreState writes
 * them back to a session. Both calls reject a null session, and a snapshot of a session without a
 * scene restores nothing.
 */
using System;
using SharpDX;

internal sealed class ViewStateSnapshot
{
    private readonly bool m_valid;
    private readonly Matrix m_cameraView;
    private readonly object m_cameraAspect;
    private readonly int? m_inputIndex;

    public ViewStateSnapshot(MotionCaptureSession _project)
    {
        if (_project == null)
            throw new ArgumentNullException(ResourceStrings4.GetString(-194612978));

        if (_project.Scene != null)
        {
            m_cameraView = _project.Scene.View;
            // Without an editor the user data stays null, and RestoreState then leaves the
            // editor's data alone.
            if (_project.AnimationEditor != null)
                m_cameraAspect = _project.AnimationEditor.GetUserData();

            if (_project.Project != null)
                m_inputIndex = _project.Project.CurrentFrame;

            m_valid = true;
        }
    }

    public void RestoreState(MotionCaptureSession project)
    {
        if (project == null)
            throw new ArgumentNullException(ResourceStrings4.GetString(-194612967));

        if (project.Scene == null || !m_valid)
            return;

        // A stored frame that differs from the current one is passed to SelectCamera.
        if (project.Project != null && m_inputIndex.HasValue)
            if (project.Project.CurrentFrame != m_inputIndex.Value)
                project.SelectCamera(m_inputIndex.Value);

        // User data is written back only together with a changed view matrix.
        if (project.Scene.View != m_cameraView)
        {
            project.Scene.View = m_cameraView;
            if (project.AnimationEditor != null && m_cameraAspect != null)
                project.AnimationEditor.SetUserData(m_cameraAspect);
        }
    }
}
