/*
 * Reports whether an object has changed and which properties changed, and offers a call to accept
 * changes.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Dralevio.Longinus.Common
{
  public interface IObjectWithChangeTracking
  {
    bool HasChanges { get; }
    IEnumerable<PropertyInfo> ChangedProperties { get; }
    void AcceptChanges();
  }
}
