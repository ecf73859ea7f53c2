/*
 * Works on one key prefix across many numeric ids at once. Reads and pattern searches return each
 * hit as an id paired with a key and an r_Expirable value. Writes and removals apply one key or
 * one search pattern to every id given.
 */
using System;
using System.Collections.Generic;
using Dralevio.Common;



namespace Dralevio.Collections.SpecializedT
{



public interface IMultiBlackboard : IDisposable
{

string GetPrefix ();

IEnumerable <KeyValuePair<int,KeyValuePair<string,r_Expirable>>> GetMultiple (
IEnumerable <int> ak_Ids,
string as_Key);

IEnumerable <KeyValuePair<int,KeyValuePair<string,r_Expirable>>> FindAllMultiple (
IEnumerable <int> ak_Ids,
string as_KeySearchPattern);

void SetMultiple (IEnumerable <int> ak_Ids, string as_Key, r_Expirable ar_Item);

int RemoveMultiple (IEnumerable <int> ak_Ids, string as_Key);

int RemoveAllMultiple (IEnumerable <int> ak_Ids, string as_KeySearchPattern);

} // interface IMultiBlackboard



} // namespace Dralevio.Collections.SpecializedT
