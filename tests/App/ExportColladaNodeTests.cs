using SharpDX;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// The scene node that the Collada exporter and loader build their hierarchy from.
    /// </summary>
    public class ExportColladaNodeTests
    {
        [Fact]
        public void LocalPositionAndScaleComeFromTheNodesTransform()
        {
            var component = new XmlDataWriter();
            component.SetMatrix(Matrix.Scaling(2) * Matrix.Translation(1, 2, 3));
            var node = new SceneNode2();
            node.AddComponent(component);

            Assert.Equal(new Vector3(1, 2, 3), node.GetLocalPosition());
            Assert.Equal(new Vector3(2, 2, 2), node.GetLocalScale());
        }

        [Fact]
        public void ComponentsAddedAfterClearingMakeTheWholeLocalTransform()
        {
            var old = new XmlDataWriter();
            old.SetMatrix(Matrix.Translation(5, 0, 0));
            var component = new XmlDataWriter();
            component.SetMatrix(Matrix.Translation(1, 2, 3));
            var node = new SceneNode2();
            node.AddComponent(old);

            node.ClearComponents();
            node.AddComponent(component);

            Assert.Equal(new Vector3(1, 2, 3), node.GetLocalPosition());
        }
    }
}
