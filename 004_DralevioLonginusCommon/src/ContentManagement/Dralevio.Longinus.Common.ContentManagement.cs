/*
 * Declares a disposable source that exposes one database connection.
 */
using System;
using System.Data.Common;

namespace Dralevio.Longinus.Common.ContentManagement
{
    interface IDbConnectionSource : IDisposable
    {
        DbConnection Connection { get; }
    }
}
