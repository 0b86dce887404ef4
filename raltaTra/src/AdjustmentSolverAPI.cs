/*
 * SolverNet.CreateSolver hands out a SolverImplementation through ISolverInterface, and
 * SolverSummary carries result counts and a termination type. Disposal goes through Dispose, which
 * runs native teardown once and suppresses finalization.
 */
namespace raltaTra {
  using System;
  using System.Runtime.InteropServices;

  public class SolverSummary {
    public TerminationType TerminationType;
    public String Message;
    public int NumSuccessfulSteps;
    public int NumUnsuccessfulSteps;
    public int InternalDataIndex;

    public SolverSummary() {
      // Counts start at zero and InternalDataIndex at -1.
      this.TerminationType = TerminationType.MAX_ITERATIONS;
      this.Message = null;
      this.NumSuccessfulSteps = 0;
      this.NumUnsuccessfulSteps = 0;
      this.InternalDataIndex = -1;
    }
  }

  public class SolverNet {
    public static ISolverInterface CreateSolver() {
      return new SolverImplementation();
    }
  }

  internal partial class SolverImplementation: ISolverInterface {
    private bool isDisposed = false;
    private unsafe BundleData* bundleData = null;

    private unsafe void PrivateDispose() {
      // The flag is set only after DeinitializeBundle_ returns, so repeated calls tear down once,
      // but a throwing teardown leaves it false.
      if (!this.isDisposed) {
        DeinitializeBundle_();
        this.isDisposed = true;
      }
    }

    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing) {
      if (disposing) {
        this.PrivateDispose();
      } else {
        this.PrivateDispose();
      }
    }

    public void Dispose() {
      this.Dispose(true);
      // Teardown has already run, so the finalizer is skipped.
      GC.SuppressFinalize(this);
    }
  }

}
