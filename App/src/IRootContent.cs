/// <summary>
/// The state of the page an item host shows (IItemSource.GetItemInfo); pages that return the
/// default ask for input.
/// </summary>
internal enum IRootContent
{
    Input,
    Processing,
    Completed,
    Accepted,
    About,
    Manual
}
