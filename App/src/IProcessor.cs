internal interface IProcessor
{
    ApiResponse Process(CommandRequest request);
}
