/// <summary>
/// How MultimediaTimer fires; the values are winmm's timeSetEvent event types (TIME_ONESHOT,
/// TIME_PERIODIC), passed to it as they are.
/// </summary>
public enum TimerMode
{
    OneShot = 0,
    Periodic = 1
}
