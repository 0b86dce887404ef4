public interface IPayloadSource
{
    byte[] GetPayload();
}
