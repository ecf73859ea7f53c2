/*
 * Adds, lists and removes Mono.Nat port mappings; a removal is keyed by the private port alone.
 */
using System.Collections.Generic;

using Mono.Nat;

namespace Dralevio.Longinus.Common.Networking
{
  public interface INatHelper
  {
    bool AddMapping(Mapping ak_Mapping);
    IEnumerable<Mapping> Mappings { get; }
    bool RemoveMapping(int ai_PrivatePort);
  }
}
