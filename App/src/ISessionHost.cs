internal interface ISessionHost : ISessionSource
{
    ItemStatistics GetSession();
}
