namespace EVTARIX.SAA {
  /// <summary>
  /// ProgressIndicator is an object ref passed to Functions by the
  /// calling environment (i.e. GUI) to allow the Function to communicate
  /// progress to the Engine Process, and then to the GUI.
  /// </summary>
  public class ProgressIndicator {

    public string Message;
    public int PercentComplete;

  }
}
