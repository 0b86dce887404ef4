/*
 * Returns a fixed Name string, with no state or other logic.
 */
namespace raltaTra {
  public class TestClass {
    public string Name { get { return "TestClass::Name string"; } }
  }
}
