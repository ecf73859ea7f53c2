// Stand-in for Mono.Nat (stubs/Mono.Nat): a router refused a mapping request.
using System;

namespace Mono.Nat
{
  public class MappingException : Exception
  {
    public MappingException(int ai_ErrorCode, string as_ErrorText)
      : base("Error " + ai_ErrorCode + ": " + as_ErrorText)
    {
      ErrorCode = ai_ErrorCode;
      ErrorText = as_ErrorText;
    }

    public int ErrorCode { get; private set; }
    public string ErrorText { get; private set; }
  }
}
