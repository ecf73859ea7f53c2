using System;
using System.Runtime.CompilerServices;

namespace Dralevio.Common.Diagnostics {
  /// <summary>
  /// Each extension passes DateTime.UtcNow to the matching time-parameter overload, so limiter
  /// implementations receive UTC rather than local time.
  /// </summary>
  public static class IWorkLoadLimiterExt {
    /// <summary>
    /// Returns the computed load balance by enforcing the load limit.
    /// </summary>
    /// <remarks>
    /// Extension method of the time parameter version, using the current UTC time.
    /// </remarks>
    public static T GetLoadBalance<T>(this IWorkLoadLimiter<T> meter) {
      return meter.GetLoadBalance(DateTime.UtcNow);
    }
    /// <summary>
    /// Returns the ratio of work done: LoadBalance/LoadLimit
    /// </summary>
    /// <remarks>
    /// Extension method of the time parameter version, using the current UTC time.
    /// </remarks>
    public static float GetLoadRatio<T>(this IWorkLoadLimiter<T> meter) {
      return meter.GetLoadRatio(DateTime.UtcNow);
    }
    /// <summary>
    /// Returns the computed OVERLOAD state by enforcing the load limit.
    /// </summary>
    /// <remarks>
    /// Extension method of the time parameter version, using the current UTC time.
    /// </remarks>
    public static bool GetOverloaded<T>(this IWorkLoadLimiter<T> meter) {
      return meter.GetOverloaded(DateTime.UtcNow);
    }
    /// <summary>
    /// Loads work.
    /// </summary>
    /// <remarks>
    /// Extension method of the time parameter version, using the current UTC time.
    /// </remarks>
    public static void Load<T>(this IWorkLoadLimiter<T> meter, T loadEvent) {
      meter.Load(loadEvent, DateTime.UtcNow);
    }
    /// <summary>
    /// Tries to load work.
    /// </summary>
    public static bool TryLoad<T>(this IWorkLoadLimiter<T> meter, T loadEvent) {
      // Unlike Load, which returns nothing, this returns the limiter's bool result, letting
      // callers branch without catching an exception.
      return meter.TryLoad(loadEvent, DateTime.UtcNow);
    }
  }

  /// <summary>
  /// Carries the limiter and both load values so a handler can inspect the overload; the message
  /// formats Load and MaxLoad using their ToString.
  /// </summary>
  public class k_WorkLoadException<T> : Exception {
    public readonly IWorkLoadLimiter<T> Limiter;
    public readonly T Load;
    public readonly T MaxLoad;
    public k_WorkLoadException(IWorkLoadLimiter<T> ak_Limiter, T ak_Load,
        T ak_MaxLoad) : base(String.Format(
          "Work load {0} exceeds threshold value {1}.", ak_Load, ak_MaxLoad)) {
      // Fields are readonly, so the exception records the values passed to the constructor and
      // cannot be changed afterwards.
      Limiter = ak_Limiter; Load = ak_Load; MaxLoad = ak_MaxLoad;
    }
  }
}
