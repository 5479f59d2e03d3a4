/*
 * Contracts for error reporting: listeners that bracket a reporter session, report sending,
 * asynchronous screenshot capture with a string callback, and named file uploaders.
 */
namespace Carbon.Core
{
  public interface IErrorListener
  {
    void Begin(IErrorReporter reporter);
    void End();
  }

  public interface IErrorReporter
  {
    void PrepareAndSendReport(ErrorReport errorReport);
  }

  public interface IScreenshotProvider
  {
    void CaptureScreenshot(System.Action<string> callback);
  }

  public interface IUploader
  {
    string Name { get; }
    void Upload(Path<HostPathSystem> file);
  }
}
