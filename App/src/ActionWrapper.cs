/*
 * Modifier that stores a root, an ActionTarget timeline and a completion callback, and forwards
 * each Update to that target.
 */
using System;

public sealed class ActionWrapper : ModifierBase
{
	public ActionWrapper(IFloatBufferProvider options, ActionTarget recorder, Action ycallback)
	{
		SetRoot(options);
		SetTimeline(recorder);
		SetCompleted(ycallback);
	}
	public override void Update()
	{
		((ActionTarget)GetTimeline()).Update();
	}
}
