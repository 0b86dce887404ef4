/*
 * Result states of a batch item, each with a Description attribute holding its display label.
 */
namespace evveTix.Batch.Model;

internal enum BatchItemStatus
{
    [System.ComponentModel.Description("")]
    None = 0,
    [System.ComponentModel.Description("PROCESSED")]
    Done = 1,
    [System.ComponentModel.Description("ERROR")]
    Error = 2,
    [System.ComponentModel.Description("CANCELED")]
    Canceled = 3,
}
