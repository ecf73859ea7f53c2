/*
 * Declares a string-keyed dictionary of r_Expirable items that also has an integer Id, a key
 * prefix, find and remove by key pattern, expiry scanning and versioned batch updates.
 * BlackboardChangeHandler reports one change: the id, the prefix, the change type, the relative
 * key, and the old and new items.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Dralevio.Common;
using Dralevio.Common.Collections.Generic;

namespace Dralevio.Collections.SpecializedT
{
  public delegate void BlackboardChangeHandler(int id, string prefix, e_BlackboardChangeType ae_ChangeType, string relativeKey, r_Expirable? ar_OldItem, r_Expirable? ar_NewItem);

  public interface IBlackboard :
   IDictionary<string, r_Expirable>, IDisposable
  {
    int Id
    {
      get;
    }

    string GetPrefix();

    IEnumerable<KeyValuePair<string, r_Expirable>> FindAll(string as_KeySearchPattern);
    int RemoveAll(string as_KeySearchPattern);

    IEnumerable<KeyValuePair<string, r_Expirable>> FindExpired();
    int RemoveExpired();

    bool TryGetAppliedVersion(out long al_Version);
    void ApplyChanges(long al_Version, IEnumerable<KeyValuePair<string, r_Expirable>> ak_ChangedPairs);
    bool RemoveAppliedVersion();
  }
}
