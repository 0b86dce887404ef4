using Xunit;

namespace Tests.App
{
    /// <summary>
    /// Batch files: a batch whose items read each other's output files (ProjectItemList,
    /// the list a batch document holds and BatchViewModel renames and lists items through).
    /// </summary>
    public class BatchChainTests
    {
        private static ProjectBatchItem Item(string input, string output)
        {
            return new ProjectBatchItem { InputProjectPathname = input, OutputProjectPathname = output };
        }

        [Fact]
        public void RenamingAnOutputMovesTheItemsThatReadIt()
        {
            var list = new ProjectItemList();
            list.Items.Add(Item("/takes/a.x", "/takes/b.x"));
            list.Items.Add(Item("/takes/b.x", null));
            list.Items.Add(Item("/takes/b.x", "/takes/c.x"));

            list.SetOutputPath(0, "/takes/b2.x");

            // The in-place item keeps reading and writing one file, now the renamed one.
            Assert.Equal("/takes/b2.x", list.Items[1].InputProjectPathname);
            Assert.True(list.Items[1].IsInPlace());
            Assert.Equal("/takes/b2.x", list.Items[2].InputProjectPathname);
            Assert.Equal("/takes/c.x", list.Items[2].GetOutputFullPathname());
            Assert.Equal(new[] { "/takes/a.x", "/takes/b2.x" }, list.GetChain(2));
        }

        [Fact]
        public void RelativeOutputLandsBesideTheInput()
        {
            Assert.Equal("/takes/b.x", Item("/takes/a.x", "b.x").GetOutputFullPathname());
        }
    }
}
