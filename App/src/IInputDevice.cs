/// <summary>
/// ISource device reporting connection, availability, name and key states per PlaybackTiming.
/// </summary>
internal interface IInputDevice : ISource
{
    bool IsConnected();
    bool IsAvailable();
    string GetDeviceName();
    bool IsKeyDown(PlaybackTiming timing);
    bool IsKeyUp(PlaybackTiming timing);
    bool WasKeyPressed(PlaybackTiming timing);
}
