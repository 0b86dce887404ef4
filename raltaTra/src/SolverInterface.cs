// Stand-in for the native bundle-adjustment solver that raltaTra wraps; no registry serves it,
// so it holds no native state and solves nothing.
namespace raltaTra {
  using System;

  public enum TerminationType {
    MAX_ITERATIONS
  }

  public interface ISolverInterface : IDisposable {
  }

  internal struct BundleData {
  }

  internal partial class SolverImplementation {
    private unsafe void DeinitializeBundle_() {
      this.bundleData = null;
    }
  }
}
