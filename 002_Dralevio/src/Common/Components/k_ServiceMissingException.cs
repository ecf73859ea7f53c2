/*
 * An exception that carries the Type of a service that could not be found, so handlers can read
 * which service was missing from ServiceType instead of parsing the message.
 */
using System;

//--------------------------------------------------------------------------------------------------

namespace Dralevio.Common.Components

{
  public class k_ServiceMissingException : Exception
  {
    //------------------------------------------------------------------------------------------------

    public readonly Type ServiceType;

    //------------------------------------------------------------------------------------------------
    // Constructor
    //------------------------------------------------------------------------------------------------

    public k_ServiceMissingException (Type ak_ServiceType, string as_Message)
      : base (as_Message)
    {
      ServiceType = ak_ServiceType;
    }

    //------------------------------------------------------------------------------------------------

    public k_ServiceMissingException (Type ak_ServiceType)
      : base (String.Format ("Required service '{0}' missing", ak_ServiceType))
    {
      ServiceType = ak_ServiceType;
    }

  }

}
