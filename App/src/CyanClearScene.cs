using SharpDX;

internal sealed class CyanClearScene : PlaybackStage
{
  protected override void OnStart()
  {
  }

  protected override void Run()
  {
    context.GraphicsDevice.Clear(Color.Cyan);
    context.GraphicsDevice.Present();
    AdvanceFrame();
  }

  protected override void OnStarted()
  {
  }
}
