/*
 * Job error codes; the first five match the predefined JSON-RPC 2.0 errors, while Timeout lies
 * outside that reserved range.
 */
namespace Dralevio.Longinus.Common.JobSystem
{
  public enum e_ErrorCodes : int
  {
    ParseError = -32700,
    InvalidRequest = -32600,
    MethodNotFound = -32601,
    InvalidParams = -32602,
    InternalError = -32603,
    Timeout = -31099
  }
}
